/*
 * Returns the open orders (STS 'O') on one table of one POS and property. All their order numbers
 * are collected, while covers and steward are taken from the last row read. If no order is open,
 * the list is empty and cvr and stw keep their defaults.
 */
using Microsoft.AspNetCore.Mvc;
using MobileApi.Model;
using System.Data.SqlClient;
using System.Data;

namespace MobileApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]

    public class OrderPullApiController : ControllerBase
    {
        [HttpGet]
        public Orders Get(string tbl,string pos, string propertyid)
        {
            try
            {
                Orders order = new Orders();
                using SqlConnection con = new SqlConnection(@global.Getconnectionstring());
                con.Open();
                List<string> strlst = new List<string>();

                // All three filters are bound as strings, and null arguments become empty strings.
                SqlDataAdapter da = new SqlDataAdapter("select *  from POS_ORDER_TRN where Property_ID=@propertyid and POSID=@pos and TBL=@tbl and STS='O'", con);
                da.SelectCommand.Parameters.AddWithValue("@propertyid", propertyid ?? "");
                da.SelectCommand.Parameters.AddWithValue("@pos", pos ?? "");
                da.SelectCommand.Parameters.AddWithValue("@tbl", tbl ?? "");
                DataSet ds = new DataSet();
                da.Fill(ds);

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // A null pax throws here, and the catch rethrows it unchanged.
                    order.cvr = Convert.ToInt32(dr["pax"]);
                    order.stw = dr["stw"].ToString();
                    strlst.Add(dr["Order_No"].ToString());
                }
                order.order = strlst;

                con.Close();

                return order ;
            }
            catch(Exception)
            {

                throw;

            }


        }
    }
}
