/*
 * Returns every POS_TAXSTRUTRN row as a TaxStrTrn, for GET api/GetTaxStrTrn. The numeric columns
 * are converted to int or double, and the rest are copied as strings.
 */
using Microsoft.AspNetCore.Mvc;
using MobileApi.Model;
using System.Data;
namespace MobileApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class GetTaxStrTrnController : ControllerBase
    {
        [HttpGet]
        public List<TaxStrTrn> Get()
        {

            List<TaxStrTrn> ListTax = new List<TaxStrTrn>();

            DataSet dst = @global.getdataset("select * from POS_TAXSTRUTRN ","tvl");

            foreach (DataRow row in dst.Tables[0].Rows)
            {
                TaxStrTrn tax = new TaxStrTrn();
                tax.TaxStruId = Convert.ToInt32(row["TaxStruId"]);
                tax.TaxSrNo = Convert.ToInt32(row["TaxSrNo"]);
                tax.TaxCodeId = Convert.ToInt32(row["TaxCodeId"]);
                tax.CalcType = row["CalcType"].ToString();
                // Factor is converted to Int32. If the column holds a fraction, it is rounded to
                // the nearest even integer, so 2.5 becomes 2. BASE alone is kept as a double.
                tax.Factor = Convert.ToInt32(row["Factor"]);
                tax.TaxOn = row["TaxOn"].ToString();
                tax.TaxNo = Convert.ToInt32(row["TaxNo"]);
                tax.CalculatedOn = row["CalculatedOn"].ToString();
                tax.TaxOnDisc = row["TaxOnDisc"].ToString();
                // BASE passes through ToString first, so a NULL BASE fails with FormatException. A
                // NULL in the directly converted columns fails with InvalidCastException instead.
                tax.BASE = Convert.ToDouble(row["BASE"].ToString());

                ListTax.Add(tax);

            }

            return ListTax;
        }
    }
}
