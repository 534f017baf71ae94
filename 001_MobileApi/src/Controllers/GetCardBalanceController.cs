/*
 * Returns the stored balance of one card, or 0 when no card row matches or its Balance is empty;
 * if several rows match, the last non-empty one wins.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.AspNetCore.Mvc;

namespace MobileApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class GetCardBalanceController : ControllerBase
    {
        [HttpGet]
        public double Get(string cardno)
        {
            double bal = 0;
            DataSet cardds = MobileApi.Model.global.getdataset("select Balance from POS_Card_Master where Card_No=@cardno ", "tvl", new SqlParameter("@cardno", cardno));
            foreach (DataRow dr in cardds.Tables[0].Rows)
            {
                if (dr[0].ToString() != "")
                {
                    bal = System.Convert.ToDouble(dr[0].ToString());
                }
            }
            return bal;
        }

    }
}
