/*
 * Returns the variants and their rates for one property and the POS outlets set up for a device,
 * for GET api/GetVariant?propertyid=&deviceid=. POS_Variant is joined to POS_Variant_rate on
 * variant code. Each row becomes a Variant carrying its group code, code, name, two flags and
 * rate.
 */
using Microsoft.AspNetCore.Mvc;
using MobileApi.Model;

using System.Data;

namespace MobileApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class GetVariantController : ControllerBase
    {
        [HttpGet]
        public List<Variant> Get(Int32 propertyid,string deviceid)
        {

            List<Variant> ListVariant = new List<Variant>();

            // Rows are not grouped, so a variant rated at several of the device's POS outlets
            // appears once per outlet. deviceid is null-coalesced and quote-doubled.
            DataSet dst = @global.getdataset("select a.GRP_CODE,a.variant_code,a.Variant_Name,a.Qty,a.is_Defa,b.Variant_rate from POS_Variant a,POS_Variant_rate b where a.VARIANT_CODE =b.VARIANT_CODE and  b.Property_ID='" + propertyid.ToString() + "'   and b.POSID in(Select POSID from POS_Device_Setup where DeviceID='" + (deviceid ?? "").Replace("'", "''") + "')","tvl");

            foreach (DataRow row in dst.Tables[0].Rows)
            {
                Variant Item = new Variant();

                Item.Grp_Code = Convert.ToInt32(row["Grp_Code"].ToString());

                Item.Variant_Code = Convert.ToInt32(row["Variant_Code"].ToString());
                Item.Variant_Name = row["Variant_Name"].ToString();
                // Qty and Is_Defa are parsed from text with Convert.ToBoolean(string), which
                // accepts only "True" or "False" in any case, so a bit column works but "1" would
                // throw. An empty value gives false.
                if (row["Qty"].ToString() != "")
                {
                    Item.Qty = Convert.ToBoolean(row["Qty"].ToString());
                }
                else
                {
                    Item.Qty = false;
                }
                if (row["Is_Defa"].ToString() != "")
                {
                    Item.Is_Defa = Convert.ToBoolean(row["Is_Defa"].ToString());
                }
                else
                {
                    Item.Is_Defa=false;
                }
                Item.Rate = Convert.ToDouble(row["Variant_rate"].ToString());
                
                ListVariant.Add(Item);

            }

            return ListVariant;
        }
    }
}
