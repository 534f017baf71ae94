/*
 * Builds the item menu for one property and the POS outlets tied to a device, for GET
 * api/GetItem?propertyid=&deviceid=. A single query joins the item master, item rate, category and
 * group tables and filters them. Each row is copied into an ItemMaster, mostly as strings. The
 * rate is formatted to two decimals, and the three sort positions are turned into integers.
 */
using Microsoft.AspNetCore.Mvc;
using MobileApi.Model;

using System.Data;

namespace MobileApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class GetItemController : ControllerBase
    {
        [HttpGet]
        public List<ItemMaster> Get(Int32 propertyid, string deviceid)
        {

            List<ItemMaster> ListItem = new List<ItemMaster>();

            // propertyid is an Int32, so its text holds only digits and a sign; deviceid is
            // null-coalesced and quote-doubled. The item and its rate must both have status 1. The
            // rate's POSID must be set up for the device and must also belong to the same
            // property.
            DataSet dst = @global.getdataset("select a.ID,Item_desc,cat_desc,grp_desc,item_uom,item_open,is_decimal,Veg_NonVeg,a.BACKCOLOR,a.FORECOLOR,c.BACKCOLOR as catbak,c.FORECOLOR as catfor,d.BACKCOLOR as grpbak,d.FORECOLOR as grpfor,b.status,b.item_rate,d.ID as Group_Code,b.taxid,a.Position as itemord,c.Position as catord,d.ord as groupord,b.POSID from POS_item_mst a,POS_item_rate b,POS_CAT_MST c,POS_GROUP_MST d where a.ID =b.ID and a.CATID =c.ID and c.Grpid =d.ID and b.Property_ID='" + propertyid.ToString() + "'  and a.status=1 and b.POSID in(Select POSID from POS_Device_Setup where DeviceID='" + (deviceid ?? "").Replace("'", "''") + "') and b.status=1 and b.POSID in(select ID from POS_POS_MST where Property_ID='" + propertyid.ToString() + "' )", "tvl");

            foreach (DataRow row in dst.Tables[0].Rows)
            {
                ItemMaster Item = new ItemMaster();

                Item.pos = row["POSID"].ToString();
                Item.itemcode = row["ID"].ToString();
                Item.itemname = row["Item_desc"].ToString();
                Item.group = row["grp_desc"].ToString();
                Item.category = row["cat_desc"].ToString();
                Item.uom = row["item_uom"].ToString();
                Item.decimalqty = row["is_decimal"].ToString();
                Item.openitem = row["item_open"].ToString();
                // DataRow lookup by column name is case-insensitive, so veg_nonveg, backcolor and
                // TAXID match the differently cased names in the query.
                Item.vegnonveg = row["veg_nonveg"].ToString();
                Item.backcolor = row["backcolor"].ToString();
                Item.forcolor = row["FORECOLOR"].ToString();
                Item.catbakcolor = row["catbak"].ToString();
                Item.catforcolor = row["catfor"].ToString();
                Item.grpbakcolor = row["grpbak"].ToString();
                Item.grpforcolor = row["grpfor"].ToString();
                Item.status = row["status"].ToString();
                Item.groupcode = row["Group_Code"].ToString();
                Item.taxstru = row["TAXID"].ToString();
                Item.itemrate = Convert.ToDouble(row["item_rate"]).ToString("0.00");
                // An empty position, which is what NULL reads as, maps to 0. Any other value must
                // parse as an integer or the request fails. The same rule applies to the category
                // and group positions below.
                if (row["itemord"].ToString() == "")
                {
                    Item.itmord = 0;
                }
                else
                {
                    Item.itmord = Convert.ToInt32(row["itemord"].ToString());
                }
                if (row["catord"].ToString() == "")
                {
                    Item.catord = 0;
                }
                else
                {
                    Item.catord = Convert.ToInt32(row["catord"].ToString());
                }
                if (row["groupord"].ToString() == "")
                {
                    Item.grpord = 0;
                }
                else
                {
                    Item.grpord = Convert.ToInt32(row["groupord"].ToString());
                }

                ListItem.Add(Item);

            }

            return ListItem;
        }
    }
}
