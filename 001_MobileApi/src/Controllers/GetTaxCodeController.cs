/*
 * Returns every POS_TaxCode row, unfiltered, as a TaxCode with ID, name and type, for GET
 * api/GetTaxCode.
 */
using Microsoft.AspNetCore.Mvc;
using MobileApi.Model;
using System.Data;

namespace MobileApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class GetTaxCodeController : ControllerBase
    {
        [HttpGet]
        public  List<TaxCode> Get()
        {

            List<TaxCode> ListTax = new List<TaxCode>();

            DataSet dst = @global.getdataset("select * from POS_TaxCode ","tvl");

            foreach (DataRow row in dst.Tables[0].Rows)
            {
                TaxCode tax = new TaxCode();
                // ID is converted straight from the cell, so a NULL ID throws InvalidCastException
                // and fails the request.
                tax.id = Convert.ToInt32(row["ID"]);
                tax.taxname = row["TaxName"].ToString();
                tax.taxtype =row["TaxType"].ToString();
                ListTax.Add(tax);

            }

            return ListTax;
        }
    }
}
