/*
 * Lists the discount lines that apply today to the POS linked to a device, for GET
 * api/GetHappyHour?deviceid=. One SQL query joins the discount master, discount item and discount
 * POS tables. Each resulting row is converted field by field into a HappyHour and added to the
 * returned list.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using MobileApi.Model;

using System.Data;

namespace MobileApi.Controllers
{ 
    [Route("api/[controller]")]
    [ApiController]
    public class GetHappyHourController : ControllerBase
    {
        [HttpGet]
        public List<HappyHour> Get(string deviceid)
        {

            List<HappyHour> ListHappyhr = new List<HappyHour>();
            // Only discounts with Status 'A', Disc_Type 'A' and Disc_Flag 'P' are selected, and
            // only when the server's current date, formatted yyyy/MM/dd, lies between From_Date
            // and To_Date inclusive. A null deviceid becomes empty, and its single quotes are
            // doubled before it goes into the literal.
            DataSet dst = @global.getdataset("select b.ID,b.ITMID,b.Disc_Per,b.Billed_Qty,b.Free_Qty,b.F_Item_Code,b.H_Rate,a.From_Time,a.To_Time from POS_Disc_mst a,POS_Disc_Item b,POS_DISC_POS c where a.ID =b.ID and a.ID=c.ID and c.Disc_Flag='P'  and c.Disc_Act in(Select POSID from POS_Device_Setup where DeviceID='" + (deviceid ?? "").Replace("'", "''") + "') and a.Status='A' and a.Disc_Type='A' and From_Date<='" + DateTime.Now.ToString("yyyy/MM/dd") + "' and '" + DateTime.Now.ToString("yyyy/MM/dd") + "' <=To_Date","tvl");

            foreach (DataRow row in dst.Tables[0].Rows)
            {
                HappyHour Item = new HappyHour();
                
                // Each column passes through ToString before conversion, so a NULL column yields
                // an empty string, Convert throws FormatException, and the whole request fails.
                Item.ID = Convert.ToInt32(row["ID"].ToString());
                Item.ItemID = Convert.ToInt32(row["ITMID"].ToString());
                Item.Disc_Per = Convert.ToDouble(row["Disc_Per"].ToString());
                Item.Billed_Qty = Convert.ToInt32(row["Billed_Qty"].ToString());
                Item.Free_Qty = Convert.ToInt32(row["Free_Qty"].ToString());
                Item.F_Item_Code = Convert.ToInt32(row["F_Item_Code"].ToString());
                Item.H_rate = Convert.ToDouble(row["H_Rate"].ToString());
                // From_Time and To_Time are parsed from their string form using the server
                // culture.
                Item.fromtime = Convert.ToDateTime(row["From_Time"].ToString());
                Item.totime = Convert.ToDateTime(row["To_Time"].ToString());
                ListHappyhr.Add(Item);

            }
            
            return ListHappyhr;
        }
    }
}
