/*
 * Returns every POS_TaxStru row as a TaxStr holding its ID and TaxStruName, for GET
 * api/GetTaxStru.
 */
using Microsoft.AspNetCore.Mvc;
using MobileApi.Model;
using System.Data;

namespace MobileApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class GetTaxStruController : ControllerBase
    {
        [HttpGet]
        public List<TaxStr> Get()
        {

            List<TaxStr> ListTax = new List<TaxStr>();

            // SELECT * reads all columns, but only ID and TaxStruName are mapped. Those two must
            // exist, or the DataRow indexer throws ArgumentException.
            DataSet dst = @global.getdataset("select * from POS_TaxStru ","tvl");

            foreach (DataRow row in dst.Tables[0].Rows)
            {
                TaxStr tax = new TaxStr();
                tax.id = Convert.ToInt32(row["ID"]);
                tax.taxstruname = row["TaxStruName"].ToString();
                ListTax.Add(tax);

            }

            return ListTax;
        }
    }
}
