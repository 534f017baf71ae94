/*
 * Lists the distinct items on open orders of one table in one POS and property, for GET
 * api/GetItemOrders?pos=&tbl=&propertyid=. Item transactions are joined to their order header on
 * POS, date, property and order number, and to the item master for the description.
 */
using Microsoft.AspNetCore.Mvc;
using MobileApi.Model;
using System.Data;

namespace MobileApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class GetItemOrdersController : ControllerBase
    {

        public class OrdersItems
        {

            public Int32 ID { get; set; }
            public string Name
            { get; set; }
        }
        [HttpGet]
        public List<OrdersItems> Get(string pos, string tbl, string propertyid)
        {

            try
            {
                List<OrdersItems> _listdetails = new List<OrdersItems>();

                // Only order headers with sts 'O' count. DISTINCT collapses repeated lines of the
                // same item into one entry. All three parameters are null-coalesced and
                // quote-doubled before they are placed in the literals.
                DataSet dst = @global.getdataset("Select distinct b.ID,b.Item_Desc from POS_ITEM_TRN a,POS_ITEM_MST b,POS_ORDER_TRN c where a.POSID=c.POSID and a.DT=c.dt and a.Property_ID=c.Property_ID and a.Order_No=c.Order_no and a.ITEMID=b.ID and a.POSID='" + (pos ?? "").Replace("'", "''") + "' and a.Property_ID='" + (propertyid ?? "").Replace("'", "''") + "'  and c.tbl='" + (tbl ?? "").Replace("'", "''") + "' and c.sts='O'", "tbl");

                foreach (DataRow row in dst.Tables[0].Rows)
                {
                    OrdersItems pd = new OrdersItems();

                    pd.ID = Convert.ToInt32(row["ID"].ToString());
                    pd.Name = row["Item_desc"].ToString();
                    _listdetails.Add(pd);

                }

                return _listdetails;
            }
            catch (Exception)
            {

                // The bare throw rethrows the same exception with its original stack trace.
                throw;
            }


        }
    }
}
