using Microsoft.AspNetCore.Mvc;
using MobileApi.Model;
using System.Data.SqlClient;
using System.Data;
namespace MobileApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class SaveBillController : ControllerBase
    {


        [HttpPost]
        public trnstatus Post(BillGeneration ordstr)
        {
            try
            {
                DataTable dt1 = @global.Item();
                DataTable dt2 = @global.variantitem();
                DataTable dttax1 = @global.TaxTrn();
                DataTable dtset = @global.Settlement();

                using SqlConnection con = new SqlConnection();
                con.ConnectionString = @global.Getconnectionstring();
                con.Open();
                // Get System Date
                DateTime systemdt = DateTime.Now;
                SqlCommand cmd1;
                SqlDataReader dr;
                cmd1 = new SqlCommand();
                // DateTime.Now is used only when POS_config has no row.
                cmd1.CommandText = "Select sys_date from POS_config";
                cmd1.Connection = con;
                dr = cmd1.ExecuteReader();
                if (dr.Read())
                {
                    systemdt = Convert.ToDateTime(dr[0]);
                }
                dr.Dispose();
                cmd1.Dispose();

                //for Tax Code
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

                // For Salesitem Table
                foreach (OrderItem item in ordstr.item)
                {

                    if (item.itemtype == "C" || item.itemtype == "I")
                    {
                        if (item.itemname != "")
                        {
                            DataRow dr2 = dt1.NewRow();
                            dr2["ORD_NO"] = item.orderno;
                            dr2["ITEMID"] = item.itemcode;
                            dr2["ITEM_QTY"] = item.itemqty;
                            dr2["ITEM_RATE"] = item.itemrate;
                            dr2["DISC"] = item.itemdisc;
                            dr2["TAXID"] = item.itemtaxstru;
                            dr2["Remark"] = "";
                            dr2["Grp"] = item.groupcode;
                            dr2["ITEM_TYP"] = item.itemtype;
                            dr2["SN"] = item.SN;
                            dr2["Extra2"] = item.Extra2;
                            dr2["ACT_RATE"] = item.itemrate;
                            dr2["COMP_TYPE"] = item.comptype;
                            dr2["STS"] = item.sts;
                            DataSet dsstk = new DataSet();
                            // Extra1 is copied only when POS_ITEM_MST marks the item as open
                            // (Item_Open true); an unknown item code leaves it unset. This query
                            // runs once for each line.
                            SqlDataAdapter dastk = new SqlDataAdapter("select Item_Open from POS_ITEM_MST where ID=@itemcode", con);
                            dastk.SelectCommand.Parameters.AddWithValue("@itemcode", item.itemcode ?? "");
                            dastk.Fill(dsstk, "tbl");
                            foreach (DataRow dstk in dsstk.Tables[0].Rows)
                            {
                                if (Convert.ToBoolean(dstk[0]))
                                {
                                    dr2["Extra1"] = item.Extra1;
                                }
                            }
                            dt1.Rows.Add(dr2);

                        }

                    }
                    if (item.itemtype == "D")
                    {
                        if (item.itemname != "")
                        {

                            DataRow dr2 = dt1.NewRow();
                            dr2["ORD_NO"] = item.orderno;
                            dr2["ITEMID"] = item.itemcode;
                            dr2["ITEM_QTY"] = item.itemqty;
                            dr2["ITEM_RATE"] = item.itemrate;
                            dr2["DISC"] = item.itemdisc;
                            dr2["TAXID"] = item.itemtaxstru;
                            dr2["Remark"] = "";
                            dr2["Grp"] = item.groupcode;
                            dr2["ITEM_TYP"] = item.itemtype;
                            dr2["SN"] = item.SN;

                            dr2["Extra2"] = item.Extra2;
                            dr2["ACT_RATE"] = item.itemrate;
                            dr2["COMP_TYPE"] = item.comptype;
                            dr2["STS"] = item.sts;
                            DataSet dsstk = new DataSet();
                            SqlDataAdapter dastk = new SqlDataAdapter("select Item_Open from POS_ITEM_MST where ID=@itemcode", con);
                            dastk.SelectCommand.Parameters.AddWithValue("@itemcode", item.itemcode ?? "");
                            dastk.Fill(dsstk, "tbl");
                            foreach (DataRow dstk in dsstk.Tables[0].Rows)
                            {
                                if (Convert.ToBoolean(dstk[0]))
                                {
                                    dr2["Extra1"] = item.Extra1;
                                }
                            }
                            dt1.Rows.Add(dr2);



                        }
                    }

                    else if (item.itemtype == "V")
                    {
                        // For V lines, itemcode is the variant and Extra2 is the parent item. The
                        // posted quantity is kept here, while order saving always uses 1.
                        DataRow dr1 = dt2.NewRow();
                        dr1["VariantID"] = item.itemcode;
                        dr1["Itemid"] = item.Extra2;
                        dr1["SN"] = item.SN;
                        dr1["Item_Rate"] = item.itemrate;
                        dr1["QTY"] = item.itemqty;
                        dt2.Rows.Add(dr1);

                    }

                }

                //Write Stored Procedure 
                SqlCommand cmd = new SqlCommand("BillSaveNew", con);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@Remark", SqlDbType.NVarChar).Value = "";


                cmd.Parameters.Add("@tbl", SqlDbType.NVarChar).Value = ordstr.tbl;
                cmd.Parameters.Add("@uid", SqlDbType.NVarChar).Value = ordstr.uid;
                cmd.Parameters.Add("@GUEST", SqlDbType.NVarChar).Value = "";
                cmd.Parameters.Add("@cardNo", SqlDbType.NVarChar).Value = "";

                cmd.Parameters.Add("@propertyid", SqlDbType.Int).Value = ordstr.propertyid;
                cmd.Parameters.Add("@pos", SqlDbType.Int).Value = ordstr.pos;
                // The date is sent as 'yyyy/MM/dd' text, so the time part of sys_date is dropped.
                cmd.Parameters.Add("@dt", SqlDbType.DateTime).Value = systemdt.ToString("yyyy/MM/dd");
                cmd.Parameters.Add("@GFlag", SqlDbType.NVarChar).Value = "N";
                cmd.Parameters.Add("@redeempoint", SqlDbType.Float).Value = 0;
                cmd.Parameters.Add("@stw", SqlDbType.NVarChar).Value = ordstr.stw;
                cmd.Parameters.Add("@pax", SqlDbType.Int).Value = ordstr.cvr;
                cmd.Parameters.Add("@printflag", SqlDbType.NVarChar).Value = "R";
                cmd.Parameters.Add("@comptype", SqlDbType.NVarChar).Value = "";

                // AddWithValue infers a structured parameter from a DataTable. No TypeName is set,
                // so the table type comes from the procedure's own declaration.
                cmd.Parameters.AddWithValue("@tmpitem", dt1);

                cmd.Parameters.AddWithValue("@tmpvariant", dt2);

                cmd.Parameters.AddWithValue("@tmptax", dttax1);
                cmd.Parameters.AddWithValue("@tmpsett", dtset);
                cmd.Parameters.AddWithValue("@packingcharge", 0);
                cmd.Parameters.AddWithValue("@deliverycharge", 0);
                cmd.Parameters.Add("@IPADD", SqlDbType.NVarChar).Value = "TABLET";

                cmd.Parameters.Add("@SHIFT", SqlDbType.NVarChar).Value = "SHIFT1";
                // @bl is an output parameter of up to 100 characters, and it receives the
                // '^'-separated bill numbers.
                SqlParameter outputIdParam = new SqlParameter("@bl", SqlDbType.NVarChar);
                outputIdParam.Size = 100;
                outputIdParam.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(outputIdParam);

                cmd.ExecuteNonQuery();
                // If the procedure leaves @bl null, the value is DBNull, whose text is empty, so
                // the message shows only ','.
                string[] billnos = outputIdParam.Value.ToString().Split('^');
                string strbill = "";
                // Each number gets a trailing comma, so 'B1^B2' becomes 'B1,B2,'.
                foreach (string s in billnos)
                {
                    strbill = strbill + s + ",";
                }
                con.Close();
                con.Dispose();

                trnstatus tr = new trnstatus();
                tr.status = "OK";
                tr.message = "Bill Saved With Bill No.: "+strbill;
                return tr;

            }
            catch (Exception ex)
            {
                trnstatus tr = new trnstatus();
                tr.status = "Error";
                tr.message = ex.Message;
                return tr;


            }
           



        }
    }
   
}
