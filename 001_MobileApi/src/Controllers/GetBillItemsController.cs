/*
 * Builds the bill for one table's open orders by joining order lines with item master rows and
 * order header rows. It resolves each line's display name and asks the shared tax helper for each
 * line's taxes. Along the way it sums gross amounts, discounts and taxes. The combined sum goes
 * through the database-configured round-off and is returned with the lines as a BillGeneration
 * whose totals are two-decimal strings. Only header rows with status 'O' count, so a table without
 * open orders returns no lines and a subtotal, discount and tax of 0.00.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using MobileApi.Model;

namespace MobileApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class GetBillItemsController : ControllerBase
    {
        [HttpGet]
        public BillGeneration Get(string propertyid,string poscode,string tbl)
        {
            try
            {
                double sub_total = 0;
                double dec_total = 0;
                double tax_total = 0;
                double total = 0;
                BillGeneration getbillitems = new BillGeneration();
                List<OrderItem> itemlist = new List<OrderItem>();
                // A non-numeric propertyid throws here before any query runs; the queries still
                // bind the raw string.
                getbillitems.propertyid = System.Convert.ToInt32(propertyid);
                getbillitems.pos = poscode;
                getbillitems.tbl = tbl;

                // Item_DISC in the result set is the transaction row's percentage; the master's
                // discount is renamed disc, so the two do not collide.
                DataSet ds = MobileApi.Model.global.getdataset("Select S_NO,a.Order_No,a.Itemid,Item_rate,Item_qty,TAXID,Item_Remark,a.Item_DISC,Item_DiscTyp,Item_Typ,Main_Item,b.Item_DISC as disc,GrpID,a.COMP_TYPE,item_typ,b.Item_Desc,b.Item_Open,a.DT,pax,stw,tbl,a.STS from POS_ITEM_TRN a,POS_ITEM_MST b,POS_ORDER_TRN c where a.POSID=c.POSID and a.DT=c.dt and a.Property_ID=c.Property_ID and a.Order_No=c.Order_no and a.ITEMID=b.ID and a.POSID=@pos and a.Property_ID=@propertyid  and c.tbl=@tbl and c.sts='O'", "tbl",
                    new SqlParameter("@pos", poscode),
                    new SqlParameter("@propertyid", propertyid),
                    new SqlParameter("@tbl", tbl));

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // Steward and cover come from the header joined to every line, so after the
                    // loop they hold the last row's values, and they stay null when no rows match.
                    getbillitems.stw = dr["Stw"].ToString();
                    getbillitems.cvr = dr["pax"].ToString();

                    OrderItem item = new OrderItem();
                    item.SN = System.Convert.ToInt32(dr["S_NO"]);
                    item.orderno = dr["Order_No"].ToString();
                    item.itemcode = dr["Itemid"].ToString();
                    item.itemrate = System.Convert.ToDouble(dr["Item_rate"]);
                    item.itemqty = dr["Item_qty"].ToString();
                    item.itemtaxstru = dr["TAXID"].ToString();
                    item.itemremark = dr["Item_Remark"].ToString();

                    item.itemdisc = dr["Item_DISC"].ToString();
                    item.disccode = dr["Item_DiscTyp"].ToString();
                    item.groupcode = dr["GrpID"].ToString();
                    item.itemtype = dr["item_typ"].ToString();
                    // This is the line amount before discount: rate 150 with quantity 2 gives 300.
                    item.itemamount = (System.Convert.ToDouble(dr["Item_rate"]) * System.Convert.ToDouble(dr["Item_qty"].ToString()));
                    // Open items take their name from the deviation row matched by order number,
                    // item, serial and date; if several match, the last wins, and if none match,
                    // the name stays null.
                    if (System.Convert.ToBoolean(dr["Item_Open"]))
                    {
                        System.Data.DataSet df_Item = MobileApi.Model.global.getdataset("Select Item_Desc from POS_Item_Deviation where Property_Id=@propertyid and POSID=@pos and Order_No=@orderno and ItemID=@itemid and S_No=@sno and DT=@dt", "tbl",
                            new SqlParameter("@propertyid", propertyid),
                            new SqlParameter("@pos", poscode),
                            new SqlParameter("@orderno", dr["Order_No"].ToString()),
                            new SqlParameter("@itemid", dr["ItemID"].ToString()),
                            new SqlParameter("@sno", dr["S_No"].ToString()),
                            new SqlParameter("@dt", System.Convert.ToDateTime(dr["DT"]).ToString("yyyy/MM/dd")));

                        foreach (DataRow dr_Item in df_Item.Tables[0].Rows)
                        {
                            item.itemname = dr_Item["Item_desc"].ToString();
                            item.Extra1 = dr_Item["Item_desc"].ToString();
                        }
                    }
                    else
                    {
                        item.itemname = dr["Item_desc"].ToString();
                    }

                    item.Extra2 = dr["Main_Item"].ToString();
                    item.comptype = dr["COMP_TYPE"].ToString();
                    item.sts = dr["STS"].ToString();
                    // The tax helper receives the gross and discount amounts as strings; with rate
                    // 150, quantity 2 and Item_DISC 10 it gets 300 and 30.
                    string StrTax = MobileApi.Model.global.CalculateTax(dr["TAXID"].ToString(), (System.Convert.ToDouble(dr["Item_qty"]) * System.Convert.ToDouble(dr["Item_rate"])).ToString(), (System.Convert.ToDouble(dr["Item_qty"]) * System.Convert.ToDouble(dr["Item_rate"]) * System.Convert.ToDouble(dr["Item_DISC"]) / 100).ToString());
                    // The result holds one record per tax, each closed by character code 2, with
                    // fields split by character code 1: name, tax amount, taxable amount.
                    string[] taxarr = StrTax.Split(System.Convert.ToChar(2));
                    for (int i = 0; i <= taxarr.Length - 1; i++)
                    {
                        string[] taxarr2 = taxarr[i].Split(System.Convert.ToChar(1));
                        // The trailing record separator, and an empty result, each leave a lone
                        // empty field that this length check skips; only the second field, the tax
                        // amount, is summed.
                        if (taxarr2.Length != 1)
                        {
                            if (taxarr2[0] != null)
                            {
                                if (taxarr2[1] != null)
                                {
                                    tax_total = tax_total + System.Convert.ToDouble(taxarr2[1]);
                                }
                            }
                        }
                    }
                    sub_total = sub_total + (System.Convert.ToDouble(dr["Item_qty"]) * System.Convert.ToDouble(dr["Item_rate"]));
                    // The discount is a percentage of the gross line amount: 300 at 10 adds 30.
                    dec_total = dec_total + ((System.Convert.ToDouble(dr["Item_qty"]) * System.Convert.ToDouble(dr["Item_rate"]))) * System.Convert.ToDouble(dr["Item_DISC"]) / 100;
                    itemlist.Add(item);
                }
                getbillitems.item = itemlist;

                // For the sample line with a single 5 percent tax on the discounted value, 300 -
                // 30 + 13.5 = 283.5 is handed to the round-off helper.
                total = MobileApi.Model.global.GetRoundOff((sub_total-dec_total+tax_total));

                getbillitems.SubTotal = sub_total.ToString("0.00");
                getbillitems.Discount = dec_total.ToString("0.00");
                getbillitems.Taxes = tax_total.ToString("0.00");
                getbillitems.Total = total.ToString("0.00");

                return getbillitems;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
