/*
 * Returns the two POS_Config flags, TSO and ViewOrders_Popup, as one Config for GET api/GetConfig.
 * A column that reads as empty becomes false, and any other value goes through Convert.ToBoolean.
 */
using Microsoft.AspNetCore.Mvc;
using MobileApi.Model;
using System.Data;

namespace MobileApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class GetConfigController : ControllerBase
    {
        [HttpGet]
        public Config Get()
        {
            Config con = new Config();
          
            DataSet dst = @global.getdataset("select TSO,ViewOrders_Popup from POS_Config", "tbl");

            // Every row overwrites the same Config, so with several rows the last one wins. With
            // no rows both flags keep whatever Config sets when it is constructed.
            foreach (DataRow row in dst.Tables[0].Rows)
            {
                // A NULL column reads back as DBNull, whose ToString is an empty string, so this
                // branch maps NULL to false.
                if (row[0].ToString() != "")
                {
                    con.TSO = Convert.ToBoolean(row[0]);
                }
                else
                {
                    con.TSO = false;
                }
                if (row[1].ToString() != "")
                {
                    con.ViewOrderPopUp = Convert.ToBoolean(row[1]);

                }
                else
                {
                    con.ViewOrderPopUp = false;
                    
                }
                

            
        }
            return con;
        }


    }
}
