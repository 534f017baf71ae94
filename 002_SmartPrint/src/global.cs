/*
 * Holds process-wide database and path state, and works out itemised taxes for a tax structure
 * from the POS_TAXSTRUTRN and POS_taxcode tables. CalculateTax picks the active tax codes: either
 * every code in the structure or only a supplied list. For each code it calls
 * dblTaxFirstStep_Calculation to get the tax amount and the taxable base, then packs the results
 * into a delimited string. Tax-on-tax rows recurse through dblRecTaxSecondStep by tax serial
 * number. Every query runs on the shared static conn, and writelog appends timestamped lines to a
 * daily file beside the executable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
 

namespace SmartPrint
{
    public class global
    {
        /// <summary>
        /// Shared connection for every query here. SqlDataAdapter.Fill opens it if it is closed and
        /// closes it again afterwards, so it only needs a valid ConnectionString set before use.
        /// </summary>
        public static SqlConnection conn = new SqlConnection();
        public static String connectionstring = "";
        public static string connString = "";
        public static string MachineName = "";
        public static string CompName = "";
        
        /// <summary>
        /// Full path of the entry assembly; writelog takes its directory to place the Doc log
        /// folder.
        /// </summary>
        public static string apppath = Assembly.GetEntryAssembly().Location;

        /// <summary>
        /// Fills a DataSet with one table named tbl from strsql on conn. Any failure, such as bad
        /// SQL or an unusable connection, returns null instead of throwing, so callers must check
        /// for null.
        /// </summary>
        public static DataSet GetDataset(String strsql, String tbl)
        {
            try
            {

                SqlDataAdapter da = new SqlDataAdapter(strsql, conn);
                DataSet ds = new DataSet();
                da.Fill(ds, tbl);
                return ds;

            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void writelog(string msg)
        {
            try
            {
                // Logs go to a Doc folder beside the executable, which is created on first use.
                string logdir = Path.GetDirectoryName(apppath) + "/Doc";
                if (! Directory.Exists(logdir))
                    Directory.CreateDirectory(logdir);
                // One file per day is named with the ddMMyyyy date and opened in append mode, so
                // later calls add to it; the using block closes the file after each line.
                using (StreamWriter w = new StreamWriter(logdir + "/SmartPrint" + DateTime.Now.ToString("ddMMyyyy") + ".txt", true))
                {
                    w.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + msg);
                }
            }
            catch (Exception)
            {

            }
        }

        private static string TaxCodeParameterList(SqlCommand cmd, List<string> strtaxes)
        {
            string strstr = "";
            int n = 0;
            foreach (string i in strtaxes)
            {
                string name = "@taxcode" + n.ToString();
                strstr = strstr + name + ",";
                cmd.Parameters.AddWithValue(name, i ?? "");
                n++;
            }
            // Drops the trailing comma left by the loop.
            if (strstr != "")
                strstr = strstr.Substring(0, strstr.Length - 1);
            return strstr;
        }

        //Tax Calculation
        public static double dblTaxFirstStep_Calculation(string StrtaxStru, double dblItemamt, double dbldisc, string strtaxcode, out double taxable, List<string> strtaxes = null)
        {
            // Returns the tax for one tax code in a structure and, through taxable, the base it
            // was charged on. Each matching row overwrites both values, so the last row read
            // decides the result; with no rows both stay 0.
            double dblTaxamount = 0;
            taxable = 0;
            SqlDataAdapter da = new SqlDataAdapter("select base,TaxOn,Factor,taxNo,CalCulatedOn from POS_TAXSTRUTRN where taxcodeID=@taxcodeID and taxstruID=@taxstruID", conn);
            da.SelectCommand.Parameters.AddWithValue("@taxcodeID", strtaxcode ?? "");
            da.SelectCommand.Parameters.AddWithValue("@taxstruID", StrtaxStru ?? "");
            DataSet dstax = new DataSet();
            da.Fill(dstax);
            foreach (DataRow dr in dstax.Tables[0].Rows)
            {
                // 'Val' taxes the gross item amount: 1000 at factor 5 gives tax 50 on a taxable
                // 1000.
                if (dr["TaxOn"].ToString() == "Val")
                {
                    taxable = dblItemamt;
                    dblTaxamount = dblItemamt * Convert.ToDouble(dr["factor"]) / 100;
                }
                else if (dr["TaxOn"].ToString() == "Disc")
                {
                    // 'Disc' taxes the amount after discount: 1000 less 100 at factor 5 gives tax
                    // 45 on a taxable 900.
                    dblTaxamount = (dblItemamt - dbldisc) * Convert.ToDouble(dr["factor"]) / 100;
                    taxable = dblItemamt - dbldisc;
                }
                else if (dr["TaxOn"].ToString() == "Amount")
                {
                    // 'Amount' is a fixed amount. The factor itself is used when the item amount
                    // is 0; otherwise the item amount is returned as the tax. The taxable base
                    // equals that tax.
                    if (dblItemamt == 0)
                        dblTaxamount = Convert.ToDouble(dr["factor"]);
                    else
                        dblTaxamount = dblItemamt;
                    taxable = dblTaxamount;
                }
                else if (dr["TaxOn"].ToString() == "Tax")
                {
                    // 'Tax' is a tax on another tax. The tax number the row refers to is evaluated
                    // first, then this row's base and factor are applied according to
                    // CalCulatedOn.
                    if (strtaxes == null)
                        dblTaxamount = dblRecTaxSecondStep(Convert.ToInt32(dr["taxNo"].ToString()), StrtaxStru, dblItemamt, dbldisc, strtaxcode, null);
                    else
                        dblTaxamount = dblRecTaxSecondStep(Convert.ToInt32(dr["taxNo"].ToString()), StrtaxStru, dblItemamt, dbldisc, strtaxcode, strtaxes);
                    if (dr["CalCulatedOn"].ToString() == "B")
                    {
                        // 'B' adds base percent of the net amount to the inner tax. With net 900,
                        // base 50, inner tax 45 and factor 10, taxable is 450 + 45 = 495 and tax
                        // is 49.5.
                        taxable = (dblItemamt - dbldisc) * Convert.ToDouble(dr["base"]) / 100 + dblTaxamount;
                        dblTaxamount = ((dblItemamt - dbldisc) * Convert.ToDouble(dr["base"]) / 100 + dblTaxamount) * Convert.ToDouble(dr["factor"]) / 100;
                    }
                    else
                        if (dr["CalCulatedOn"].ToString() == "S")
                        {
                            // 'S' takes base percent of net plus inner tax. With 1000 + 45 - 100 =
                            // 945, base 50 and factor 10, taxable is 472.5 and tax is 47.25.
                            taxable = (dblItemamt + dblTaxamount - dbldisc) * Convert.ToDouble(dr["base"]) / 100;
                            dblTaxamount = (dblItemamt + dblTaxamount - dbldisc) * Convert.ToDouble(dr["base"]) / 100 * Convert.ToDouble(dr["factor"]) / 100;
                        }
                        else
                        {
                            // Any other CalCulatedOn applies the factor to the inner tax alone:
                            // inner tax 45 at factor 10 gives 4.5, with taxable 45.
                            taxable = dblTaxamount;
                            dblTaxamount = dblTaxamount * Convert.ToDouble(dr["factor"]) / 100;
                        }
                }
            }
            return dblTaxamount;
        }

        /// <summary>
        /// Evaluates the tax that a tax-on-tax row refers to. It reads the rows whose TaxSrNo
        /// equals strtaxNo, limited to the supplied codes when a list is given, and returns only an
        /// amount. 'Val' and 'Disc' use the same percentages as the first step, 'Tax' recurses
        /// again, and other TaxOn values leave the result as it was. The last row read wins, and no
        /// rows gives 0.
        /// </summary>
        private static double dblRecTaxSecondStep(int strtaxNo, string StrtaxStru, double dblItemamt, double dbldisc, string strtaxcode, List<string> strtaxes = null)
        {
            double dblTax1;
            dblTax1 = 0;
            SqlDataAdapter da;
            DataSet dstax;
            if (strtaxes == null)
            {
                da = new SqlDataAdapter("select * from POS_taxstrutrn where TaxSrNo=" + strtaxNo.ToString() + " and taxstruID=@taxstruID", conn);
                da.SelectCommand.Parameters.AddWithValue("@taxstruID", StrtaxStru ?? "");
            }
            else
            {
                da = new SqlDataAdapter();
                da.SelectCommand = new SqlCommand("", conn);
                string strstr = TaxCodeParameterList(da.SelectCommand, strtaxes);
                // Limits the referenced tax to the codes in strtaxes through the parameters just
                // added to this command.
                da.SelectCommand.CommandText = "select * from POS_taxstrutrn where TaxSrNo=" + strtaxNo.ToString() + " and taxstruID=@taxstruID and TaxcodeID in(" + strstr + ")";
                da.SelectCommand.Parameters.AddWithValue("@taxstruID", StrtaxStru ?? "");
            }

            dstax = new DataSet();
            da.Fill(dstax);
            foreach (DataRow dr in dstax.Tables[0].Rows)
            {
                if (dr["TaxOn"].ToString() == "Val")
                {
                    dblTax1 = dblItemamt * Convert.ToDouble(dr["factor"]) / 100;
                }
                if (dr["TaxOn"].ToString() == "Disc")
                {
                    dblTax1 = (dblItemamt - dbldisc) * Convert.ToDouble(dr["factor"]) / 100;
                }
                if (dr["TaxOn"].ToString() == "Tax")
                {
                    dblTax1 = dblRecTaxSecondStep(Convert.ToInt32(dr["taxNo"]), StrtaxStru, dblItemamt, dbldisc, strtaxcode, strtaxes);
                }
            }

            return dblTax1;
        }

        public static string CalculateTax(string strTaxStruCode, string dblItemAmount, string dblDiscountAmount, List<string> strtaxes = null)
        {
            string strtaxstr = "";

            SqlDataAdapter da;
            DataSet ds;

            if (strtaxes == null)
            {
                da = new SqlDataAdapter("select * from POS_taxcode where status='A' and ID in(select TAXCODEID from POS_TAXSTRUTRN where TAXSTRUID=@taxstruID)  order by PrnORD", conn);
                da.SelectCommand.Parameters.AddWithValue("@taxstruID", strTaxStruCode ?? "");
            }
            else
            {
                da = new SqlDataAdapter();
                da.SelectCommand = new SqlCommand("", conn);
                string strstr = TaxCodeParameterList(da.SelectCommand, strtaxes);
                // An empty list gets an always-false filter, so no rows come back and the result
                // is an empty string.
                if (strstr == "")
                    da.SelectCommand.CommandText = "select * from POS_taxcode where 1=2  order by PrnORD";
                else
                    da.SelectCommand.CommandText = "select * from POS_taxcode where status='A' and ID in(" + strstr + ")    order by PrnORD";
            }
            ds = new DataSet();
            da.Fill(ds);

            // Each row holds sequence number, ID, type, name, tax and taxable; only name, tax and
            // taxable are emitted.
            string[,] sTax = new string[ds.Tables[0].Rows.Count, 6];
            int k = 0;

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                sTax[k, 0] = (k + 1).ToString();
                sTax[k, 1] = dr["ID"].ToString();
                sTax[k, 2] = dr["Taxtype"].ToString();
                sTax[k, 3] = dr["taxname"].ToString();
                double taxable = 0;
                if (strtaxes == null)
                {
                    if (Convert.ToBoolean(dr["Is_Manual"].ToString()))
                    {
                        sTax[k, 4] = (global.dblTaxFirstStep_Calculation(strTaxStruCode, Convert.ToDouble(dblItemAmount), Convert.ToDouble(dblDiscountAmount), dr["ID"].ToString(), out taxable, null)).ToString("0.00");
                    }
                    else
                        sTax[k, 4] = (global.dblTaxFirstStep_Calculation(strTaxStruCode, Convert.ToDouble(dblItemAmount), Convert.ToDouble(dblDiscountAmount), dr["ID"].ToString(), out taxable, null)).ToString("0.00");
                }
                else
                {
                    if (Convert.ToBoolean(dr["Is_Manual"].ToString()))
                    {
                        sTax[k, 4] = (global.dblTaxFirstStep_Calculation(strTaxStruCode, Convert.ToDouble(dblItemAmount), Convert.ToDouble(dblDiscountAmount), dr["ID"].ToString(), out taxable, strtaxes)).ToString("0.00");
                    }
                    else
                        sTax[k, 4] = (global.dblTaxFirstStep_Calculation(strTaxStruCode, Convert.ToDouble(dblItemAmount), Convert.ToDouble(dblDiscountAmount), dr["ID"].ToString(), out taxable, strtaxes)).ToString("0.00");
                }
                sTax[k, 5] = taxable.ToString("0.00");
                k++;

            }

            for (int o = 0; o <= k - 1; o++)
            {
                // Fields are separated by character code 1 and each record ends with character
                // code 2. For example, one tax named A gives A, code 1, 50.00, code 1, 1000.00,
                // code 2.
                strtaxstr = strtaxstr + sTax[o, 3] + Convert.ToChar(1).ToString() + sTax[o, 4] + Convert.ToChar(1).ToString() + sTax[o, 5] + Convert.ToChar(2).ToString();
            }
            return strtaxstr;
        }

    }
}
