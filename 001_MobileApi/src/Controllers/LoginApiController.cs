/*
 * Authenticates a user on a mobile device and returns a status plus a rights token. Get first
 * looks up the device in POS_Device_Setup and adds unknown devices with an empty POSID. It
 * continues only when a device row has a non-empty second column. It then reads the active user's
 * stored password, decrypts it with Dcr_Pass and compares it to the supplied one. On a match it
 * reads the user's type, that type's AdminRights flag and two POS_USER_Right entries to build the
 * token. Enc_Pass is the inverse of Dcr_Pass and uses the same key bytes.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using MobileApi.Model;
using System.Data.SqlClient;
using System.Data;
using System.IO;

namespace MobileApi.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class LoginApiController : ControllerBase
    {
        /// <summary>
        /// ASCII bytes of a fixed string. Both Dcr_Pass and Enc_Pass use them as the DES key and
        /// also as the IV, so stored values decrypt only while this value stays the same. DES
        /// requires this to be exactly 8 bytes.
        /// </summary>
        byte[] bytes = Encoding.ASCII.GetBytes("CHANGEME");

        [NonAction]
        public string Dcr_Pass(string strPass)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            MemoryStream memoryStream =  new MemoryStream(Convert.FromBase64String(strPass));
            des.Mode = CipherMode.CBC;
            CryptoStream cryptoStream= new CryptoStream(memoryStream, des.CreateDecryptor(bytes, bytes),CryptoStreamMode.Read);
            StreamReader streamReader=new StreamReader(cryptoStream);
            return streamReader.ReadToEnd(); 
        }
        [NonAction]
        public string Enc_Pass(string strPass)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, des.CreateEncryptor(bytes, bytes), CryptoStreamMode.Write);
            des.Mode = CipherMode.CBC;
            StreamWriter streamWriter = new StreamWriter(cryptoStream);
            streamWriter.Write(strPass);
            streamWriter.Flush(); 
            // FlushFinalBlock writes the padded last block; without it the trailing bytes are
            // missing and decryption fails.
            cryptoStream.FlushFinalBlock();
            streamWriter.Flush();
            // GetBuffer returns the whole internal buffer, which can be longer than the data, so
            // only Length bytes are encoded.
            return Convert.ToBase64String(memoryStream.GetBuffer(), 0 , (int)memoryStream.Length);
        }

        /// <summary>
        /// Returns the status 'Device Not Found', 'Incorrect User ID', 'Incorrect Password' or
        /// 'OK'. The token is empty unless the status is OK. Null string arguments are bound as
        /// empty strings.
        /// </summary>
        [HttpGet]
        public loginresult Get(string propertyid, string uid ,string pwd,string deviceid)
        {
            loginresult lst = new loginresult();
            string userpwd="";
            using SqlConnection con = new SqlConnection(@global.Getconnectionstring());
            con.Open();
            string statustoken = "";
            SqlDataAdapter da = new SqlDataAdapter("select * from POS_Device_Setup where Deviceid=@deviceid", con);
            da.SelectCommand.Parameters.AddWithValue("@deviceid", deviceid ?? "");
            DataSet ds = new DataSet();
            da.Fill(ds);
            if (ds != null)
            {
                bool is_exist=false;
                // Any row marks the device as known. statustoken becomes OK only if some row has a
                // non-empty second column, so a device added below with an empty POSID still gets
                // 'Device Not Found' until that column is filled.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    is_exist = true;
                    if (dr[1].ToString() != "")
                    {
                        statustoken = "OK";
                    }
                   
                }
                // On a device's first contact it is added to POS_Device_Setup with an empty POSID,
                // so this call still ends in 'Device Not Found'.
                if (is_exist == false)
                {
                    SqlCommand cmd = new SqlCommand();
                    cmd.CommandText = "Insert Into POS_Device_Setup(DeviceID,POSID) values(@deviceid,'')";
                    cmd.Parameters.AddWithValue("@deviceid", deviceid ?? "");
                    cmd.Connection = con;
                    cmd.ExecuteNonQuery();
                }

            }
            else
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "Insert Into POS_Device_Setup(DeviceID,POSID) values(@deviceid,'')";
                cmd.Parameters.AddWithValue("@deviceid", deviceid ?? "");
                cmd.Connection = con;
                cmd.ExecuteNonQuery();
            }

            if (statustoken == "OK")
            {
                // Only active users (status 'A') of the given property are found. A missing user
                // and a user with an empty stored password both leave userpwd empty and give
                // 'Incorrect User ID'.
                SqlCommand cmd = new SqlCommand("select pwd,userTyp from POS_emp_Mst where userid=@uid and property_id=@propertyid and status='A'", con);
                cmd.Parameters.AddWithValue("@uid", uid ?? "");
                cmd.Parameters.AddWithValue("@propertyid", propertyid ?? "");
                SqlDataReader dr;
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    userpwd = dr[0].ToString();
                   
                }
                dr.Dispose();
                cmd.Dispose();
                if (userpwd == "")
                {
                    lst.status = "Incorrect User ID";
                    lst.token = "";
                }
                else
                {
                    // The stored value is decrypted and compared exactly (ordinal, case-sensitive)
                    // with the supplied password.
                    if(Dcr_Pass(userpwd)==pwd)
                    {
                        string usertyp = "";
                        // The command still holds the @uid and @propertyid parameters added above,
                        // and that is how @uid is bound here. This lookup does not filter by
                        // property.
                        cmd.CommandText = "Select usertyp from POS_emp_mst where userid=@uid and status='A'";

                        cmd.Connection = con;

                        dr = cmd.ExecuteReader();
                        bool adminright = false;
                        if (dr.Read())
                        {
                            usertyp = dr["usertyp"].ToString();
                            dr.Dispose();
                            cmd.Dispose();
                            // @usertyp is added to the same parameter collection, which now holds
                            // three parameters.
                            cmd.CommandText = "select AdminRights from POS_user_typ where ID=@usertyp";
                            cmd.Parameters.AddWithValue("@usertyp", usertyp);
                            cmd.Connection= con;
                            dr = cmd.ExecuteReader();
                            if (dr.Read())
                            {
                                adminright =Convert.ToBoolean(dr["AdminRights"]);

                            }
                            dr.Dispose();
                            cmd.Dispose();

                        }
                        dr.Dispose();
                        cmd.Dispose();
                        string tbl_license = "0";
                        DataSet ds_tbl = new DataSet();
                        // Reads the AD value for module S, operation AP. If several rows exist the
                        // last one wins; with no rows the value stays '0'.
                        SqlDataAdapter da_tbl = new SqlDataAdapter("select AD from POS_USER_Right where UserId=@uid and MODule='S' and OP='AP'", con);
                        da_tbl.SelectCommand.Parameters.AddWithValue("@uid", uid ?? "");
                        da_tbl.Fill(ds_tbl, "tbl");
                        foreach (DataRow dr1 in ds_tbl.Tables[0].Rows)
                        {
                            tbl_license = dr1[0].ToString();
                        } 
                        string lock_license = "0";
                        ds_tbl = new DataSet();
                        // Same lookup for module S, operation BG.
                        da_tbl = new SqlDataAdapter("select AD from POS_USER_Right where UserId=@uid and MODule='S' and OP='BG'", con);
                        da_tbl.SelectCommand.Parameters.AddWithValue("@uid", uid ?? "");
                        da_tbl.Fill(ds_tbl, "tbl");
                        foreach (DataRow dr1 in ds_tbl.Tables[0].Rows)
                        {
                            lock_license = dr1[0].ToString();
                        } 

                        lst.status = "OK";
                        // Admins always get the fixed token 'False#True'. Other users get the two
                        // AD values joined by '#', so AD values 1 and 0 give '1#0'.
                        if (adminright == true)
                        {
                            lst.token = "False#True";

                        }
                        else
                        {
                            lst.token = tbl_license+"#"+lock_license;

                        }



                    }
                    else
                    {
                        lst.status = "Incorrect Password";
                        lst.token = "";
                    }
                }
            }
            else
            {
                lst.status = "Device Not Found";
                lst.token = "";


            }

            con.Close();
       
            return lst;


        }
        /// <summary>
        /// Response body holding the status text and the '#'-separated rights token.
        /// </summary>
        public class loginresult
        {
            public string status { get; set; }
            public string token { get; set; }
        }
    }

}
