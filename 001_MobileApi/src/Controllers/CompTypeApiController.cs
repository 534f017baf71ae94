/*
 * Serves an HTTP GET that reads every Description from POS_Online_MST whose Flag is 'CM' and
 * returns each one, in query order, as a comptype in a list.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;

namespace MobileApi.Controllers
{
    /// <summary>
    /// One element of the response list, holding a single Description value.
    /// </summary>
    public class comptype
    {
        public string description { get; set; }
    }

    [Route("api/[controller]")]
    [ApiController]
    public class CompTypeApiController : ControllerBase
    {
        [HttpGet]
        public List<comptype> Get(int id)
        {
            try
            {
                using SqlConnection conn = new SqlConnection(MobileApi.Model.global.Getconnectionstring());
                conn.Open();
                // The flag is the only filter, so an empty table yields an empty list rather than
                // an error.
                SqlDataAdapter adap = new SqlDataAdapter("select Description from POS_Online_MST where Flag='CM'", conn);
                DataSet ds = new DataSet();
                adap.Fill(ds);
                var orderlist = new List<comptype>();
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    comptype comp = new comptype();
                    comp.description = dr["Description"].ToString();
                    orderlist.Add(comp);
                }
                conn.Close();
                return orderlist;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
