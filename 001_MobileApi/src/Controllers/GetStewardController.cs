/*
 * Returns the employees of a property as steward code and name pairs, for GET api/GetSteward?id=.
 * It opens its own SqlConnection from @global.Getconnectionstring and fills a DataSet with UserID
 * and Name from POS_EMP_MST. Each row is then mapped to a steward.
 */
using Microsoft.AspNetCore.Mvc;
using MobileApi.Model;
using System.Data.SqlClient;
using System.Data;
namespace MobileApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class GetStewardController : ControllerBase
    {


        
        [HttpGet]
        public List<steward> Get(int id)
        {
            try
            {
                using SqlConnection Connt = new SqlConnection(@global.Getconnectionstring());
                Connt.Open();
                // id is an int, so only a number can reach the query text. It is still compared as
                // a quoted string against Property_ID.
                SqlDataAdapter sda = new SqlDataAdapter("select UserID,Name from POS_EMP_MST where Property_ID='" + id.ToString() + "'", Connt);
                DataSet dst = new DataSet();
                sda.Fill(dst);
                List<steward> LT = new List<steward>();

                foreach (DataRow row in dst.Tables[0].Rows)
                {
                    steward T = new steward();
                    T.code = row["UserID"].ToString();
                    T.name = row["Name"].ToString();
                    LT.Add(T);

                }
                // The using declaration disposes the connection on every exit, including when Fill
                // throws, so this Close affects only the success path.
                Connt.Close();
                return LT;
            }
            catch (Exception)
            {
                throw;
            }


        }
    }
}
