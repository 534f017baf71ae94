/*
 * Accepts an order from a tablet, saves it through the OrderBillSaveNew stored procedure and
 * prints what the procedure returns. Post reads the business date from POS_config and converts the
 * posted items and their variant choices into tables built by @global. It adds a zero row for
 * every active tax code and an empty settlement table, then calls the procedure on one open
 * connection. The second column of each result row holds '^'-separated identifiers, which are
 * passed one by one to BillPrint.PrintBill. Any exception is caught and returned as a 'false'
 * status with its message.
 */
using Microsoft.AspNetCore.Mvc;
using MobileApi.Model;
using System.Data.SqlClient;
using System.Data;
namespace MobileApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class OrderBillController : ControllerBase
    {
        

        [HttpPost]
        public trnstatus Post(OrderGeneration ordstr)
        {
            try
            {
                string strmsg="";
                using SqlConnection con = new SqlConnection();               
                con.ConnectionString = @global.Getconnectionstring();
                con.Open();
                // Get System Date
                DateTime systemdt=DateTime.Now;
                SqlCommand cmd;
                SqlDataReader dr;
                cmd = new SqlCommand();
                // The configured system date is used as the order date; DateTime.Now is used only
                // when POS_config has no row.
                cmd.CommandText = "Select sys_date from POS_config";
                cmd.Connection = con;
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    systemdt = Convert.ToDateTime(dr[0]);
                }
                dr.Dispose();
                cmd.Dispose(); 
                // Item rows go to dt and variant rows to dt1. Their columns must match, by
                // position, the table types named on the structured parameters below.
                DataTable dt = @global.Item();
                DataTable dt1 = @global.variantitem();
                foreach (OrderItem odr in ordstr.item) 
                {
                    DataRow row = dt.NewRow();
                    row["ITEMID"] = odr.itemcode;
                    row["ITEM_QTY"] = odr.itemqty;
                    row["ITEM_RATE"] = odr.itemrate;
                    // ACT_RATE starts equal to the posted rate.
                    row["ACT_RATE"] = odr.itemrate;
                    // A missing discount is stored as 0 rather than left null.
                    if (odr.itemdisc == null)
                        row["DISC"] = 0;
                    else
                    row["DISC"] = odr.itemdisc;
                    row["TAXID"] = odr.itemtaxstru;
                    row["Remark"] = odr.itemremark;
                    row["Grp"] = odr.groupcode;
                    row["SN"] = odr.SN;
                    row["Item_Typ"] ="I";
                    row["COMP_TYPE"] = "";
                    row["STS"] = "";
                    // Extra1 is left unset when it is absent from the post.
                    if (odr.Extra1 != null)
                    {
                        row["Extra1"] = odr.Extra1;

                    }
                   
                    
                    dt.Rows.Add(row);
                    // Each chosen variant becomes its own row with quantity 1. It is linked to its
                    // parent line by the item code and that line's SN.
                    if (odr.itemgroups != null)
                    {
                        foreach (ItemGroups groups in odr.itemgroups)
                        {
                            foreach (Variants vt in groups.variants)
                            {
                                DataRow row1 = dt1.NewRow();
                                row1["VARIANTID"] = vt.variantcode;
                                row1["ITEMID"] = odr.itemcode;
                                row1["SN"] = odr.SN;
                                row1["ITEM_RATE"] = vt.rate;
                                row1["QTY"] = 1;
                                dt1.Rows.Add(row1);
                            }
                        }

                    }

                    
                }

                DataTable dttax1 = @global.TaxTrn();
                // Adds one row per active tax code with its code, name and type. Taxable and Tax
                // are set to 0, and this code sets no amounts.
                DataSet dstax1 = @global.getdataset("Select * from POS_TaxCode where Status='A'", "tbl");
                foreach (DataRow dr1 in dstax1.Tables[0].Rows)
                {
                    DataRow dr2 = dttax1.NewRow();
                    dr2["TaxCode"] = dr1["ID"].ToString();
                    dr2["TaxName"] = dr1["TaxName"].ToString();
                    dr2["Taxable"] = 0;
                    dr2["Tax"] = 0;
                    dr2["TaxType"] = dr1["TaxType"].ToString();
                    dttax1.Rows.Add(dr2); 
                } 

                // The settlement table is passed exactly as @global.Settlement() returns it;
                // nothing is added to it here.
                DataTable dtset=@global.Settlement();
                // Null optional fields get defaults before binding: covers become '0' and the rest
                // become empty strings.
                if (ordstr.cvr == null)
                {
                    ordstr.cvr = "0";


                }
                if (ordstr.orderremark == null)
                {
                    ordstr.orderremark = "";


                }
                if (ordstr.guestid == null)
                {
                    ordstr.guestid = "";


                }
                if (ordstr.stw == null)
                {
                    ordstr.stw = "";


                }
                // cmd is reused from the sys_date query. It has no parameters yet, so only the
                // ones added below are sent.
                cmd.CommandText = "OrderBillSaveNew";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Connection = con;
                
                cmd.Parameters.Add("@Propertyid", SqlDbType.Int).Value = ordstr.propertyid;
                cmd.Parameters.Add("@pos", SqlDbType.Int).Value = ordstr.pos;
                cmd.Parameters.Add("@dt", SqlDbType.DateTime).Value = systemdt ;

                cmd.Parameters.Add("@Remark", SqlDbType.NVarChar).Value = ordstr.orderremark;
                cmd.Parameters.Add("@Steward", SqlDbType.NVarChar).Value = ordstr.stw;
                cmd.Parameters.Add("@tbl", SqlDbType.NVarChar).Value =  ordstr.tbl;
                cmd.Parameters.Add("@ROOM", SqlDbType.NVarChar).Value = "";
                // cvr is a string bound to an Int parameter, so it must hold a whole number.
                // Otherwise execution throws and the catch returns 'false'.
                cmd.Parameters.Add("@PAX", SqlDbType.Int).Value = ordstr.cvr;
                cmd.Parameters.Add("@GUEST", SqlDbType.NVarChar).Value = ordstr.guestid;
                cmd.Parameters.Add("@SHIFT", SqlDbType.NVarChar).Value = "SHIFT1";
                cmd.Parameters.Add("@COMPGUEST", SqlDbType.NVarChar).Value = "";
                cmd.Parameters.Add("@C_NO", SqlDbType.NVarChar).Value = ordstr.cardNo;
                cmd.Parameters.Add("@uid", SqlDbType.NVarChar).Value = ordstr.uid;

                cmd.Parameters.Add("@couponType", SqlDbType.NVarChar).Value = ""; 
                cmd.Parameters.Add("@couponno", SqlDbType.Int).Value = 0;
                cmd.Parameters.Add("@ORDERN",SqlDbType.NVarChar).Value=""; 
                 
                // Structured parameters send whole DataTables. TypeName must name the matching
                // user-defined table type on the server.
                SqlParameter param1 = new SqlParameter("@tmpitem", SqlDbType.Structured) 
                { TypeName = "POS_TMP_ITEM_Type", Value = dt }; 
                cmd.Parameters.Add(param1);
                
                SqlParameter param2 = new SqlParameter("@tmpVariant", SqlDbType.Structured) 
                { TypeName = "POS_TMP_SUBITEM_Type", Value = dt1 }; 
                cmd.Parameters.Add(param2);

                cmd.Parameters.Add("@printflag", SqlDbType.NVarChar).Value = "N";
                cmd.Parameters.Add("@KOTRemark", SqlDbType.NVarChar).Value = "";
                cmd.Parameters.Add("@GFlag", SqlDbType.NVarChar).Value = "N";

                SqlParameter param3 = new SqlParameter("@tmptax", SqlDbType.Structured) 
                { TypeName = "POS_TMP_TAX_TYPE", Value = dttax1 }; 
                cmd.Parameters.Add(param3);

                SqlParameter param4 = new SqlParameter("@tmpsett", SqlDbType.Structured) 
                { TypeName = "POS_TMP_SETT_TYPE", Value = dtset };
                cmd.Parameters.Add(param4); 
                cmd.Parameters.AddWithValue("@packingcharge",0);
                cmd.Parameters.AddWithValue("@deliverycharge",0);
                cmd.Parameters.Add("@IPADD", SqlDbType.NVarChar).Value = "TABLET";
                cmd.Parameters.Add("@redeempoint",SqlDbType.Float).Value=0;
                // The procedure's result set is loaded into a DataTable so the reader is closed
                // before printing starts.
                dr = cmd.ExecuteReader();
                DataSet ds = new DataSet();
                ds.Tables.Add("OrderBills");
                ds.Tables[0].Load(dr);
                dr.Dispose();
                cmd.Dispose();  

               foreach (DataRow dr1 in ds.Tables[0].Rows)
                {
                    // The second column holds identifiers separated by '^'. Empty pieces are
                    // skipped, so 'A^B^' prints A, then B.
                    string ordstr1 = dr1[1].ToString();
                    string[] arrSplit = ordstr1.Split('^');
                    foreach (string s in arrSplit)
                    {
                        
                        if (s != "")
                        {
                            strmsg = s;
                            BillPrint pr = new BillPrint();
                            // Each print overwrites strmsg, so only the last print result is
                            // returned.
                            strmsg =pr.PrintBill(systemdt, ordstr.pos, s,true);
                            
                        }
                    }

                }

                con.Close(); 
                con.Dispose();

                trnstatus tr = new trnstatus();
                tr.status = "true";
                tr.message = strmsg;
                return tr;

            }
            catch (Exception ex)
            {
                trnstatus tr = new trnstatus();
                tr.status = "false";
                tr.message = ex.Message;
                return tr;

                
            }

        }






    }

}
