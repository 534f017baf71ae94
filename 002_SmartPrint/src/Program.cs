/*
 * Runs as a hidden background tray program that polls a SQL Server print queue and prints each
 * queued order or bill. Main registers the executable to start at logon and allows only one
 * running instance. It then blocks in checkconnection until the shared connection in @global is
 * set up, and only after that starts the polling thread. PrintOrderBill reads the outlet list
 * once, then loops forever: it fetches queued rows for those outlets, prints each one, deletes it
 * from the queue and waits four seconds. All database work goes through the single @global.conn,
 * which checkconnection also reopens after an error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows.Forms;
using System.Configuration;
using System.Reflection;
using System.IO.Ports;
using System.Runtime.InteropServices;
using Microsoft.Win32;
namespace SmartPrint
{
    class Program
    {

        const int SW_HIDE = 0;

        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        static void Main(string[] args)
        {


            // The console window is hidden, so the tray icon is the only visible sign that the
            // program is running.
            IntPtr hWnd = GetConsoleWindow();
            ShowWindow(hWnd, SW_HIDE);

            string thisprocessname = Process.GetCurrentProcess().ProcessName;
          
            string applocation = Assembly.GetExecutingAssembly().Location;
            // The Run value is written before the single-instance check, so a second launch still
            // rewrites it and then exits.
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            rk.SetValue("AutoPrint", applocation);

            // The current process is included in the count, so a result above one means another
            // copy is already running.
            if (Process.GetProcessesByName(thisprocessname).Length > 1)
                return;

            // This call has to finish before the polling thread starts, because that thread uses
            // @global.conn straight away.
            checkconnection();

            Thread t = new Thread(new ThreadStart(PrintOrderBill));
            t.Start();
            NotifyIcon ni = new NotifyIcon
            {
                Icon = MobilePrint.Properties.Resources.icon,
                Visible = true,
                Text = "Auto Print Running"
            };

            // Optional right-click menu
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Open", null, (s, e) =>
            {
                MessageBox.Show("OrderApp is running in the background.", "Info");
            });
            ni.ContextMenuStrip = menu;
            // Application.Run with no form keeps a message loop going, which keeps the tray icon
            // and its menu working for the life of the process.
            Application.Run();
        }
        static void checkconnection()
        {
        retry:
            try
            {
                @global.apppath = Assembly.GetExecutingAssembly().Location;
                // This removes the executable's file name and keeps the trailing separator:
                // "C:\App\MobilePrint.exe" becomes "C:\App\".
                @global.apppath = @global.apppath.Substring(0, @global.apppath.Length - ("MobilePrint.exe").Length);

                ArrayList sy = new ArrayList();
                string lin;

                string ServerIP = "";
                string UserId = "";
                string UserPW = "";
                string Database = "";
                using (System.IO.StreamReader fileRead1 = new System.IO.StreamReader(@global.apppath + "\\startup.sys"))
                {
                    while ((lin = fileRead1.ReadLine()) != null)
                    {
                        sy.Add(lin);
                    }
                }
                Database = sy[1].ToString();
                ServerIP = sy[2].ToString();
                UserId = sy[3].ToString();
                UserPW = sy[4].ToString();
                @global.MachineName = System.Net.Dns.GetHostName();
                @global.connectionstring = "Server= " + ServerIP + " ;Initial Catalog=" + Database + ";user id = " + UserId + " ;password=" + UserPW + ";Connect Timeout=0";
                // The same connection string is logged with the password masked.
                @global.writelog("Server= " + ServerIP + " ;Initial Catalog=" + Database + ";user id = " + UserId + " ;password=****;Connect Timeout=0");
                // The connection is only opened when it is Closed. Any other state leaves it
                // untouched.
                if ((@global.conn.State == System.Data.ConnectionState.Closed))
                {
                    @global.conn.ConnectionString = @global.connectionstring;
                    @global.conn.Open();
                }
                if (@global.conn != null)
                {
                    if (@global.conn.State == System.Data.ConnectionState.Closed)
                    {
                        System.Threading.Thread.Sleep(2000);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Threading.Thread.Sleep(3000);
                @global.writelog(ex.Message);
                // On any failure this waits three seconds and tries again, so it never returns
                // until a connection opens.
                goto retry;
            }
        }

        static void PrintOrderBill()
        {

            try
            {
                string Outlets = ""; 
                List<string> outletValues = new List<string>();
                
                // For "A,B" the loop builds the placeholders "@outlet0,@outlet1" and the values A
                // and B, and the trailing comma is then cut off. A missing setting makes Split
                // throw, which goes to the outer catch.
                string OUT = ConfigurationManager.AppSettings["outlets"];

                string[] items = OUT.Split(',');
             foreach (string myitem in items)
                {
                    Outlets = Outlets + "@outlet" + outletValues.Count + ",";
                    outletValues.Add(myitem);
                }
                if (Outlets != "")
                    Outlets = Outlets.Substring(0, Outlets.Length - 1);
                while (true)
                {
                    try
                    {

                        @global.writelog("OK ");

                        // The outlet codes are bound as parameters, not written into the SQL text.
                        SqlDataAdapter da = new SqlDataAdapter("Select * from POS_Print_Que where POS_CODE in (" + Outlets + ")", @global.conn);
                        for (int i = 0; i < outletValues.Count; i++)
                        {
                            da.SelectCommand.Parameters.AddWithValue("@outlet" + i, outletValues[i]);
                        }
                        DataSet ds = new DataSet();
                        da.Fill(ds);
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            // OB decides the printer path: "O" prints an order and "B" prints a
                            // bill. Rows with any other OB value are still deleted below without
                            // printing.
                            if (dr["OB"].ToString() == "O")
                            {
                                string ch = dr["Flag"].ToString();

                                // A Flag of "O" is sent to PrintOrder as an empty string. Other
                                // Flag values are passed through unchanged.
                                if (ch == "O") ch = "";
                                @global.writelog("KOT Number: " + dr["REF_No"].ToString() + "Printed");
                                OrderPrint op = new OrderPrint();

                                op.PrintOrder(Convert.ToDateTime(dr["DT"]), dr["POS_CODE"].ToString(), dr["REF_No"].ToString(), false, ch);


                            }
                            else if (dr["OB"].ToString() == "B")
                            {

                                string ch = dr["Flag"].ToString();

                                if (ch == "O") ch = "";
                                @global.writelog("Bill Number: " + dr["REF_No"].ToString() + "Printed");
                                BillPrint op = new BillPrint();
                                op.PrintBill(Convert.ToDateTime(dr["DT"]), dr["POS_CODE"].ToString(), dr["REF_No"].ToString(), false,0);


                            }

                            SqlCommand cmd = new SqlCommand();
                            // The row is deleted only after its print call returns. If printing
                            // throws, the row stays in the queue and is tried again on the next
                            // poll.
                            cmd.CommandText = "Delete From POS_Print_Que where POS_CODE=@POS_CODE and Ref_No=@Ref_No and OB=@OB ";
                            cmd.Parameters.AddWithValue("@POS_CODE", dr["POS_CODE"].ToString());
                            cmd.Parameters.AddWithValue("@Ref_No", dr["REF_No"].ToString());
                            cmd.Parameters.AddWithValue("@OB", dr["OB"].ToString());
                            cmd.Connection = @global.conn;
                            cmd.ExecuteNonQuery();


                        }

                    }
                    catch (Exception ex)
                    {
                        // After an error the thread waits five seconds and reconnects, then still
                        // waits the normal four seconds before polling again.
                        @global.writelog("PinrtOrderBill: " + ex.Message);
                        System.Threading.Thread.Sleep(5000);
                        checkconnection();
                    }

                    System.Threading.Thread.Sleep(4000);
                }
            }
            catch (Exception ex)
            {
                // This outer catch only handles failures before the loop starts. After logging it
                // reconnects and the thread ends, so polling does not restart.
                @global.writelog("PrintOrderBill: " + ex.Message);
                checkconnection();
            }
        }


    }
    /// <summary>
    /// These are named character constants. The standard ASCII control codes are listed by their
    /// usual names.
    /// </summary>
    public static class AsciiControlChars
    {
        public const char Nul = '\x00';

        public const char FormFeed = '\x0C';

        public const char Escape = '\x1B';

        public const char Newline = '\x0A';

        public const char GroupSeparator = '\x1d';

        public const char HorizontalTab = '\x09';

        public const char CarriageReturn = '\x0D';

        public const char Cancel = '\x18';


        public const char DataLinkEscape = '\x10';


        public const char Large = '\x14';


        public const char EndOfTransmission = '\x04';


        public const char FileSeparator = '\x1C';

        public const char reverse = '\x40';

        public const char rev = '\x0106';

        public const char e = '\x0101';
    }
}
