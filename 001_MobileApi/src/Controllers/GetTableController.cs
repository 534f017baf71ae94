/*
 * Lists every table of one POS and property with its status and section, for GET
 * api/GetTable?propertyid=&poscode=. Get reads the table master left-joined to the floor master on
 * both floor ID and POS. It then calls findcolor for each table on the shared connection.
 * findcolor reads the TSO flag from POS_Config. When TSO is on it checks only for open orders;
 * when TSO is off it checks open orders and falls back to bills.
 */
using Microsoft.AspNetCore.Mvc;
using MobileApi.Model;
using System.Data.SqlClient;
using System.Data;

namespace MobileApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class GetTableController : ControllerBase
    {

        private string findcolor(string tableNo, SqlConnection conn, string propertyid, string pos)
        {
            string st = "";
            // TSO starts as false. An empty value keeps it false, and with several config rows the
            // last non-empty one wins.
            bool isTSO = false;

            DataSet ds11 = @global.getdataset("select ViewOrders_Popup,TSO from POS_Config", "tbl");
            foreach (DataRow row11 in ds11.Tables[0].Rows)
            {
                if (row11["TSO"].ToString() != "")
                {
                    isTSO = Convert.ToBoolean(row11["TSO"]);
                }

            }

            // With TSO on, billed state is never reported, so a table whose only activity is a
            // bill returns an empty string.
            if (isTSO)
            {
                SqlDataAdapter sda1 = new SqlDataAdapter("select sts from POS_ORDER_TRN where property_id=@propertyid  and POSID=@pos and tbl=@tbl and STS='O'", conn);
                sda1.SelectCommand.Parameters.AddWithValue("@propertyid", propertyid);
                sda1.SelectCommand.Parameters.AddWithValue("@pos", pos);
                sda1.SelectCommand.Parameters.AddWithValue("@tbl", tableNo);
                DataSet dsd1 = new DataSet();
                sda1.Fill(dsd1);
                if (dsd1.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row3 in dsd1.Tables[0].Rows)
                    {
                        st = "O";
                    }
                }

            }
            else
            {
                // With TSO off an open order still takes precedence. The bill query runs only when
                // no open order exists, whereas GetTableBySection always runs both queries.
                SqlDataAdapter sda1 = new SqlDataAdapter("select sts from POS_ORDER_TRN where property_id=@propertyid  and POSID=@pos and tbl=@tbl and STS='O'", conn);
                sda1.SelectCommand.Parameters.AddWithValue("@propertyid", propertyid);
                sda1.SelectCommand.Parameters.AddWithValue("@pos", pos);
                sda1.SelectCommand.Parameters.AddWithValue("@tbl", tableNo);
                DataSet dsd1 = new DataSet();
                sda1.Fill(dsd1);
                if (dsd1.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row3 in dsd1.Tables[0].Rows)
                    {
                        st = "O";
                    }
                }
                else
                {
                    // Any bill row with sts 'B' for this table yields "B".
                    SqlDataAdapter sda2 = new SqlDataAdapter("select sts from POS_BILL_TRN where property_id=@propertyid  and POSid=@pos and  tbl=@tbl  and sts='B'", conn);
                    sda2.SelectCommand.Parameters.AddWithValue("@propertyid", propertyid);
                    sda2.SelectCommand.Parameters.AddWithValue("@pos", pos);
                    sda2.SelectCommand.Parameters.AddWithValue("@tbl", tableNo);
                    DataSet dsd2 = new DataSet();
                    sda2.Fill(dsd2);
                    foreach (DataRow row2 in dsd2.Tables[0].Rows)
                    {
                        st = "B";
                    }
                }

            }


            return st;
        }
        [HttpGet]

        public List<TableMaster> Get(string propertyid, string poscode)
        {
           

            try
            {
                using SqlConnection Connt = new SqlConnection(@global.sampleConnectionString);
                Connt.Open();
                // The join also requires a.POSID=b.posid, so a floor row matches only within the
                // same POS. Tables without a matching floor still appear, with an empty section.
                // Rows are ordered by Ttop, then Table_no.
                SqlDataAdapter sda = new SqlDataAdapter("select a.POSid,Table_No,STS,STW,b.Floor_Desc from POS_Table_MST a left outer join POS_Floor_Mst b on a.Floor=b.ID and a.POSID=b.posid where  a.Property_id=@propertyid and a.POSID=@poscode order  by Ttop,Table_no ", Connt);
                sda.SelectCommand.Parameters.AddWithValue("@propertyid", propertyid);
                sda.SelectCommand.Parameters.AddWithValue("@poscode", poscode);
                DataSet dst = new DataSet();
                sda.Fill(dst);
                List<TableMaster> LT = new List<TableMaster>();

                foreach (DataRow row in dst.Tables[0].Rows)
                {
                    TableMaster T = new TableMaster();
                    
                    T.pos = row["POSid"].ToString();
                    T.table = row["Table_No"].ToString();
                    // Status is computed per row on the still-open Connt, before the row is added.
                    T.status = findcolor(row["Table_No"].ToString(), Connt,propertyid, row["POSid"].ToString());
                    T.stw = row["STW"].ToString();
                    T.section = row["Floor_Desc"].ToString();
                    LT.Add(T);
                }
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
