/*
 * Looks up the company name for a property id in POS_Comp and returns it, or an empty string when
 * nothing matches.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.AspNetCore.Mvc;

namespace MobileApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class GetCompNameController : ControllerBase
    {
        [HttpGet]
        public string Get(string propertyid)
        {
            try
            {
                string compName = "";
                using SqlConnection conn = new SqlConnection(MobileApi.Model.global.Getconnectionstring());
                conn.Open();
                SqlDataAdapter adap = new SqlDataAdapter("select comp_Name from POS_Comp where property_ID=@propertyid", conn);
                // A null id is bound as DBNull, and an equality test against NULL matches no rows,
                // so the result is then empty.
                adap.SelectCommand.Parameters.AddWithValue("@propertyid", (object)propertyid ?? DBNull.Value);
                DataSet dsl = new DataSet();
                adap.Fill(dsl);
                // When several rows match, the last one read is returned.
                foreach(DataRow dr in dsl.Tables[0].Rows)
                {
                    compName = dr[0].ToString();
                }
                conn.Close();
                return compName;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
