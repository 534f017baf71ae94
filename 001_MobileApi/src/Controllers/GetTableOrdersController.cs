/*
 * Returns the lines of every open order on one table, for GET
 * api/GetTableOrders?pos=&tbl=&propertyid=. Each line carries the item name, quantity and amount,
 * plus the order's pax and steward. Item transactions are joined to their order header and to the
 * item master. For open items the display name comes from POS_Item_Deviation instead of the master
 * description, at one extra query per such line.
 */
using Microsoft.AspNetCore.Mvc;
using MobileApi.Model;
using System.Data;

namespace MobileApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class GetTableOrdersController : ControllerBase
    {
        /// <summary>
        /// Response element. Every field is a string, including quantity and amount, which arrive
        /// preformatted.
        /// </summary>
        public class tableview
        {
            public string tableno { get; set; }

            public string pax { get; set; }

            public string stw { get; set; }

            public string itemname { get; set; }

            public string itemqty { get; set; }

            public string itemamt { get; set; }

            public string orderno { get; set; }
        }

        [HttpGet]

        public List<tableview> Get(string pos, string tbl, string propertyid)
        {
            try
            {
                List<tableview> _listview = new List<tableview>();

                // Only order headers with sts 'O' are included, and pos, propertyid and tbl are
                // null-coalesced and quote-doubled. There is no DISTINCT, so every line appears,
                // and the same item shows twice if it was ordered twice.
                DataSet dst = @global.getdataset("Select S_NO,a.Order_No,a.Itemid,Item_rate,Item_qty,TAXID,Item_Remark,a.Item_DISC,Item_DiscTyp,Item_Typ,Main_Item,b.Item_DISC as disc,GrpID,COMP_TYPE,item_typ,b.Item_Desc,b.Item_Open,a.DT,pax,stw,tbl from POS_ITEM_TRN a,POS_ITEM_MST b,POS_ORDER_TRN c where a.POSID=c.POSID and a.DT=c.dt and a.Property_ID=c.Property_ID and a.Order_No=c.Order_no and a.ITEMID=b.ID and a.POSID='" + (pos ?? "").Replace("'", "''") + "' and a.Property_ID='" + (propertyid ?? "").Replace("'", "''") + "'  and c.tbl='" + (tbl ?? "").Replace("'", "''") + "' and c.sts='O'","tbl");

                foreach (DataRow row in dst.Tables[0].Rows)
                {
                    tableview tv = new tableview();
                    tv.orderno = row["Order_No"].ToString();
                    // Item_Open must be non-NULL here: Convert.ToBoolean on DBNull throws and
                    // fails the request.
                    if (Convert.ToBoolean(row["Item_Open"]))
                    {
                        // The deviation row is keyed by property, POS, order number, item, serial
                        // number and date. The date is reformatted to yyyy/MM/dd for the string
                        // comparison.
                        DataSet dst2 = @global.getdataset("Select Item_Desc from POS_Item_Deviation where Property_Id='" + (propertyid ?? "").Replace("'", "''") + "' and POSID='" + (pos ?? "").Replace("'", "''") + "' and Order_No='" + row["Order_No"].ToString().Replace("'", "''") + "' and ItemID='" + row["ItemID"].ToString().Replace("'", "''") + "' and S_No='"+ row["S_No"].ToString().Replace("'", "''") + "' and DT='" + Convert.ToDateTime(row["DT"]).ToString("yyyy/MM/dd") + "'", "tbl");
                        // When several deviation rows match, the last one's description is kept.
                        // When none match, itemname stays null.
                        foreach (DataRow row2 in dst2.Tables[0].Rows)
                        {
                            tv.itemname = row2["Item_desc"].ToString();
                        }
                    }
                    else
                    {
                        tv.itemname = row["Item_desc"].ToString();
                    }
                    tv.itemqty = row["Item_Qty"].ToString();
                    tv.pax = row["pax"].ToString();
                    tv.stw = row["stw"].ToString();
                    tv.tableno = row["Tbl"].ToString();
                    // Amount is quantity times rate, formatted to two places: 3 × 45.5 = 136.5
                    // becomes "136.50". Only quantity and rate enter this figure.
                    tv.itemamt = (Convert.ToDouble(row["item_qty"]) * Convert.ToDouble(row["item_rate"])).ToString("0.00");
                    _listview.Add(tv);

                }

                return _listview;
            }
            catch (Exception)
            {

                throw;
            }


        }
    }
}
