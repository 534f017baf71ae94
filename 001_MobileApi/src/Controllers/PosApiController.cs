/*
 * Lists the POS terminals of a property that are assigned to the calling device through
 * POS_Device_Setup, giving each one's code, description and type. A device with no assignment gets
 * an empty list; this includes a device added at login with an empty POSID. Exceptions are
 * rethrown.
 */
using Microsoft.AspNetCore.Mvc;
using MobileApi.Model;
using System.Data.SqlClient;
using System.Data;

namespace MobileApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class PosApiController : ControllerBase
    {
        [HttpGet]
        public List<PosMaster> Get(int id, string deviceid)
        {
			try
			{
                List<PosMaster> lst = new List<PosMaster>();
                using SqlConnection con = new SqlConnection(@global.Getconnectionstring());
                con.Open();
                SqlDataAdapter da = new SqlDataAdapter("select ID,POS_DESC,POS_TYP from POS_POS_MST where  Property_ID=@id and ID in(Select POSID from POS_Device_Setup where DeviceID=@deviceid)", con);
                // The int id is bound as a string parameter.
                da.SelectCommand.Parameters.AddWithValue("@id", id.ToString());
                da.SelectCommand.Parameters.AddWithValue("@deviceid", deviceid ?? "");
                DataSet ds = new DataSet();
                da.Fill(ds);

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    PosMaster pos = new PosMaster();
                    pos.poscode = dr["ID"].ToString();
                    pos.posdesc = dr["POS_DESC"].ToString();
                    pos.postype = dr["POS_TYP"].ToString();
                    lst.Add(pos);
                }
                con.Close();
                return lst;
            }
			catch(Exception)
			{
                throw;

            }
        }
    }
}
