/*
 * Accepts a posted order, flattens its lines and their variant selections into two in-memory
 * tables, and hands everything to the OrdTrn stored procedure in one call over a single SQL
 * connection. The transaction date is read from the first row of POS_config before any row is
 * built, so the procedure receives that configured date rather than the server clock whenever the
 * row exists. The order numbers returned through @ORDNN are changed from caret-separated to
 * comma-separated text and sent back in a trnstatus. Any exception anywhere in the method instead
 * becomes a trnstatus with status "false" and the exception message.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using MobileApi.Model;

namespace MobileApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class SaveOrderController : ControllerBase
    {

        /// <summary>
        /// Failure is reported in the body, not through the HTTP status. Any exception inside the
        /// method still produces an ordinary 200 response whose status field is "false", so callers
        /// must inspect status.
        /// </summary>
        [HttpPost]
        public trnstatus Post(OrderGeneration ordstr)
        {
            try
            {

                using System.Data.SqlClient.SqlConnection CON = new System.Data.SqlClient.SqlConnection();
                CON.ConnectionString = global.Getconnectionstring();
                // The one connection serves both the date query and the procedure call. The using
                // declaration disposes it when control leaves the try block, including when an
                // exception is thrown.
                CON.Open();
                // This is the fallback date if POS_config returns no row. If it returns several
                // rows, only the first is read.
                System.DateTime trndt = System.DateTime.Now;
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
                cmd.CommandText = "Select sys_date from POS_config";
                cmd.Connection = CON;
                System.Data.SqlClient.SqlDataReader dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    // A NULL sys_date cannot be converted and throws, which ends in the catch
                    // below.
                    trndt = System.Convert.ToDateTime(dr[0]);
                }
                // The reader must be closed here. OrdTrn runs on the same connection below, and an
                // open reader would make that call fail unless multiple active result sets are
                // enabled.
                dr.Dispose();
                cmd.Dispose();
          

                // The returned tables must contain every column name written below, or the row
                // indexer throws. They are also passed whole to OrdTrn, so their shape must match
                // what the procedure accepts.
                System.Data.DataTable dttmp = global.Item();
                System.Data.DataTable dtvariant = global.variantitem();
                 

                System.Data.DataRow dr1;
                System.Data.DataRow dr2;

                // Each posted line adds one item row. A null item array throws here and is
                // reported through the catch.
                foreach (OrderItem tmpitem in ordstr.item)
                {
                    dr1 = dttmp.NewRow();
                    // Values go in as the posted strings and the DataTable converts them to each
                    // column's type, so non-numeric quantity or rate text throws at assignment.
                    // ACT_RATE receives the same posted rate as ITEM_RATE.
                    dr1["ITEMID"] = tmpitem.itemcode;
                    dr1["ITEM_QTY"] = tmpitem.itemqty;
                    dr1["ITEM_RATE"] = tmpitem.itemrate;
                    dr1["ACT_RATE"] = tmpitem.itemrate;
                    // A discount sent explicitly as null is stored as 0. An omitted discount
                    // already arrives as "0" from the model's field default.
                    if (tmpitem.itemdisc == null)
                    {
                        dr1["DISC"] = 0;
                    }
                    else
                    {
                        dr1["DISC"] = tmpitem.itemdisc;
                    }

                    dr1["TAXID"] = tmpitem.itemtaxstru;
                    dr1["Remark"] = tmpitem.itemremark;
                    dr1["Grp"] = tmpitem.groupcode;
                    dr1["SN"] = tmpitem.SN;
                    // Every posted line is marked with item type "I" and empty COMP_TYPE and STS.
                    dr1["Item_Typ"] = "I";
                    dr1["COMP_TYPE"] = "";
                    dr1["STS"] = "";
                    // A null Extra1 is skipped, so the column keeps whatever default the table
                    // defines.
                    if (tmpitem.Extra1 != null)
                    {
                        dr1["Extra1"] = tmpitem.Extra1;
                    }
                    dttmp.Rows.Add(dr1);
                    // Variant rows carry the parent line's ITEMID and SN, which ties them to it.
                    // For example, item 101 with SN 2 and two variants yields two variant rows,
                    // both keyed 101/2. A group whose variants array is null throws inside the
                    // inner loop.
                    if (tmpitem.itemgroups != null)
                    {
                        foreach (ItemGroups tmpitem3 in tmpitem.itemgroups)
                        {
                            foreach (Variants tmpvar in tmpitem3.variants)
                            {
                                dr2 = dtvariant.NewRow();
                                dr2["VARIANTID"] = tmpvar.variantcode;
                                dr2["ITEMID"] = tmpitem.itemcode;
                                dr2["SN"] = tmpitem.SN;
                                dr2["ITEM_RATE"] = tmpvar.rate;
                                dr2["QTY"] = tmpvar.Qty;
                                dtvariant.Rows.Add(dr2);
                            }

                        }
                    }


                }
                System.Data.DataTable dttaxtrn;
                dttaxtrn = global.TaxTrn();



                // These four fields get defaults so they are never sent as null: cvr becomes "0"
                // and the other three become empty. A SqlParameter whose Value is null is not sent
                // at all, and propertyid, pos, tbl, compguest, uid and printflag get no such
                // default.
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
                if (ordstr.stw== null)
                {
                    ordstr.stw= "";
                }
                
                System.Data.SqlClient.SqlCommand cmd1 = new System.Data.SqlClient.SqlCommand("OrdTrn", CON);
                cmd1.CommandType = System.Data.CommandType.StoredProcedure;
                cmd1.Parameters.Add("@propertyid", System.Data.SqlDbType.NVarChar).Value = ordstr.propertyid;
                cmd1.Parameters.Add("@pos", System.Data.SqlDbType.NVarChar).Value = ordstr.pos;
                cmd1.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = trndt;
                cmd1.Parameters.Add("@Remark", System.Data.SqlDbType.NVarChar).Value = ordstr.orderremark;
                cmd1.Parameters.Add("@Steward", System.Data.SqlDbType.NVarChar).Value = ordstr.stw;
                cmd1.Parameters.Add("@tbl", System.Data.SqlDbType.NVarChar).Value = ordstr.tbl;
                // Room, shift and @IPADD are fixed values for every order that comes through this
                // endpoint.
                cmd1.Parameters.Add("@ROOM", System.Data.SqlDbType.NVarChar).Value = "";
                // @PAX is an int parameter fed from a string, so cvr must be whole-number text
                // such as "4". Other text fails when the command executes.
                cmd1.Parameters.Add("@PAX", System.Data.SqlDbType.Int).Value = ordstr.cvr;
                cmd1.Parameters.Add("@GUEST", System.Data.SqlDbType.NVarChar).Value = ordstr.guestid;
                cmd1.Parameters.Add("@SHIFT", System.Data.SqlDbType.NVarChar).Value = "SHIFT1";
                cmd1.Parameters.Add("@COMPGUEST", System.Data.SqlDbType.NVarChar).Value = ordstr.compguest;
                cmd1.Parameters.Add("@uid", System.Data.SqlDbType.NVarChar).Value = ordstr.uid;
                cmd1.Parameters.Add("@printflag", System.Data.SqlDbType.NVarChar).Value = ordstr.printflag;
                // AddWithValue with a DataTable produces a table-valued parameter, so both tables
                // reach the procedure in this single call.
                cmd1.Parameters.AddWithValue("@tmpitem", dttmp);
                cmd1.Parameters.AddWithValue("@tmpvariant", dtvariant);
               
                cmd1.Parameters.Add("@IPADD", System.Data.SqlDbType.NVarChar).Value = "TABLET";
                // The output parameter is declared 100 characters wide, so longer text from the
                // procedure does not come back whole.
                var Outputparameter = new System.Data.SqlClient.SqlParameter("@ORDNN", System.Data.SqlDbType.NVarChar);
                Outputparameter.Size = 100;
                Outputparameter.Direction = System.Data.ParameterDirection.Output;
                cmd1.Parameters.Add(Outputparameter);
                cmd1.ExecuteNonQuery();

                string[] tmpordnn;

                // Several order numbers may come back joined by '^'. Empty pieces are dropped and
                // the rest are joined with commas, so "A12^A13^" becomes "A12,A13". A DBNull
                // output turns into an empty string, which gives an empty message.
                tmpordnn = Outputparameter.Value.ToString().Split('^');
                string tporderno="";
                foreach (string str in tmpordnn)
                {
                    if (str != "")
                    {
                        tporderno = tporderno + str + ",";
                    }
                }

                    if (tporderno != "")
                    {
                        // Removes the trailing comma that the loop leaves.
                        tporderno = tporderno.Substring(0, tporderno.Length - 1);
                    }
                    CON.Close();
                    CON.Dispose();

              return new trnstatus { status = "true", message = tporderno };

            }
            catch (System.Exception ex)
            {
                // Only the exception message is returned; the exception type and stack trace are
                // discarded.
                return new trnstatus { status = "false", message = ex.Message };

            }


        }
    }
}
