/*
 * Static data-access and tax helpers shared by the controllers; every method opens its own SQL
 * Server connection from one static connection string, which must be set before any call. Reads go
 * through getdataset and writes through ExecuteNon. Line tax flows from CalculateTax, which lists
 * the active tax codes, into dblTaxFirstStep for each code's amount and taxable base.
 * dblTaxFirstStep calls dblRecTaxSecondStep recursively when a tax is levied on another tax.
 * GetRoundOff defers rounding to a database function configured in POS_Config, and the remaining
 * methods return empty DataTable schemas.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using System.Security.Cryptography;

namespace MobileApi.Model
{
    public class global
    {
        public readonly IConfiguration _iconfig;
        public global()
        {

        }
        /// <summary>
        /// Every helper reads this on each call, so a change takes effect for the next connection
        /// opened.
        /// </summary>
        public static string sampleConnectionString = "";

        public static string Getconnectionstring()
        {
              return (sampleConnectionString);
        }

        /// <summary>
        /// Runs a query without parameters and returns its rows in a DataSet whose single table
        /// takes the table argument as its name; callers still reach it as Tables[0].
        /// </summary>
        public static System.Data.DataSet getdataset(string strsql, string table)
        {
            System.Data.DataSet dataset = new System.Data.DataSet();
            using SqlConnection conn = new SqlConnection();
            conn.ConnectionString = sampleConnectionString;
            conn.Open();
            SqlDataAdapter dataadap = new SqlDataAdapter(strsql, conn);
            dataadap.Fill(dataset, table);
            conn.Close();
            return dataset;
        }

        /// <summary>
        /// Parameters are attached to this adapter's command, so each SqlParameter must be a fresh
        /// instance; one already in another command's collection makes Add throw.
        /// </summary>
        public static System.Data.DataSet getdataset(string strsql, string table, params SqlParameter[] parameters)
        {
            System.Data.DataSet dataset = new System.Data.DataSet();
            using SqlConnection conn = new SqlConnection();
            conn.ConnectionString = sampleConnectionString;
            conn.Open();
            SqlDataAdapter dataadap = new SqlDataAdapter(strsql, conn);
            if (parameters != null)
            {
                foreach (SqlParameter p in parameters)
                {
                    // Null values become DBNull, so the parameter is sent as SQL NULL instead of
                    // being rejected as not supplied.
                    if (p.Value == null)
                    {
                        p.Value = DBNull.Value;
                    }
                    dataadap.SelectCommand.Parameters.Add(p);
                }
            }
            dataadap.Fill(dataset, table);
            conn.Close();
            return dataset;
        }

        /// <summary>
        /// Returns one record per active tax code, ordered by PrnORD: name, tax and taxable amount,
        /// with fields split by character code 1 and each record closed by character code 2. The
        /// amount arguments are numeric strings parsed with the current culture. When strtaxes is
        /// null, the codes come from the structure; otherwise only the listed tax code ids are
        /// considered.
        /// </summary>
        public static string CalculateTax(string strTaxStruCode, string dblItemAmount,string dblDiscountAmount,List<string> strtaxes = null)
        {
            string TaxData = "";
            SqlDataAdapter taxa;
            using SqlConnection conn = new SqlConnection();
            conn.ConnectionString = sampleConnectionString;
            conn.Open();
            if (strtaxes == null)
            {
                // Selects the active codes that appear in any step of the given structure.
                taxa = new SqlDataAdapter("select * from POS_taxcode where status='A' and ID in(select TAXCODEID from POS_TAXSTRUTRN where TAXSTRUID=@taxstru)  order by PrnORD", conn);
                taxa.SelectCommand.Parameters.AddWithValue("@taxstru", (object)strTaxStruCode ?? DBNull.Value);
            }
            else
            {
                // Builds one placeholder per listed id: three ids give @tax0,@tax1,@tax2 once the
                // trailing comma is cut.
                string taxes = "";
                int taxno = 0;
                foreach (string s in strtaxes)
                {
                    taxes += "@tax" + taxno.ToString() + ",";
                    taxno++;
                }
                if (taxes != "")
                {
                    taxes = taxes.Substring(0, taxes.Length - 1);
                }
                if(taxes == "")
                {
                    // An empty list selects nothing, so the method returns an empty string.
                    taxa = new SqlDataAdapter("select * from POS_taxcode where 1=2  order by PrnORD", conn);
                }
                else
                {
                    taxa = new SqlDataAdapter("select * from POS_taxcode where status='A' and ID in(" + taxes + ")    order by PrnORD", conn);
                    for (int t = 0; t < strtaxes.Count; t++)
                    {
                        taxa.SelectCommand.Parameters.AddWithValue("@tax" + t.ToString(), (object)strtaxes[t] ?? DBNull.Value);
                    }
                }
                
            }
            DataSet dstaxcal = new DataSet();
            taxa.Fill(dstaxcal);
            // Columns: 0 running position, 1 tax code id, 2 tax type, 3 name, 4 tax amount, 5
            // taxable amount; only 3, 4 and 5 reach the output.
            string[,] Arr_Tax = new string[dstaxcal.Tables[0].Rows.Count, 6];
            int pos = 0;
            foreach (DataRow ddr in dstaxcal.Tables[0].Rows)
            {
                Arr_Tax[pos, 0] = (pos + 1).ToString();
                Arr_Tax[pos, 1] = ddr["ID"].ToString();
                Arr_Tax[pos, 2] = ddr["Taxtype"].ToString();
                Arr_Tax[pos, 3] = ddr["taxname"].ToString();
                double taxable = 0;
                // Each code's amount comes from dblTaxFirstStep, which opens a further connection
                // while this one stays open; when a list is given, it also narrows which
                // referenced taxes count.
                if(strtaxes == null)
                {
                    if (System.Convert.ToBoolean(ddr["Is_Manual"].ToString()))
                    {
                        Arr_Tax[pos, 4] = dblTaxFirstStep_Calculation(strTaxStruCode, System.Convert.ToDouble(dblItemAmount), System.Convert.ToDouble(dblDiscountAmount), ddr["ID"].ToString(), out taxable).ToString("0.00");
                    }
                    else
                    {
                        Arr_Tax[pos, 4] = dblTaxFirstStep_Calculation(strTaxStruCode, System.Convert.ToDouble(dblItemAmount), System.Convert.ToDouble(dblDiscountAmount), ddr["ID"].ToString(), out taxable).ToString("0.00");
                    }
                }
                else
                {
                    if (System.Convert.ToBoolean(ddr["Is_Manual"].ToString()))
                    {
                        Arr_Tax[pos, 4] = dblTaxFirstStep_Calculation(strTaxStruCode, System.Convert.ToDouble(dblItemAmount), System.Convert.ToDouble(dblDiscountAmount), ddr["ID"].ToString(), out taxable, strtaxes).ToString("0.00");
                    }
                    else
                    {
                        Arr_Tax[pos, 4] = dblTaxFirstStep_Calculation(strTaxStruCode, System.Convert.ToDouble(dblItemAmount), System.Convert.ToDouble(dblDiscountAmount), ddr["ID"].ToString(), out taxable, strtaxes).ToString("0.00");
                    }
                }  
                Arr_Tax[pos, 5] = taxable.ToString("0.00");
                pos++;
            }
            for (int i = 0; i <= pos - 1; i++)
            {
                // Example: one code named A with tax 13.5 on 270 yields A, 13.50 and 270.00 joined
                // by code 1 and followed by code 2.
                TaxData = TaxData + Arr_Tax[i, 3] + System.Convert.ToChar(1) + Arr_Tax[i, 4] + System.Convert.ToChar(1) + Arr_Tax[i, 5] + System.Convert.ToChar(2);
            }
            conn.Close();
            return TaxData;
        }

        /// <summary>
        /// Computes one tax code's amount within a structure, returns it and sets taxable to the
        /// base it was levied on. The structure step for that code is read; if several rows match,
        /// each row's result replaces the previous one, and with no row both values are 0.
        /// </summary>
        public static double dblTaxFirstStep_Calculation(string StrtaxStru, double dblItemamt, double dbldisc, string strtaxcode,out double taxable, List<string> strtaxes = null)
        {
            double dbl_tax = 0;
            taxable = 0;
            using SqlConnection conn = new SqlConnection();
            conn.ConnectionString = sampleConnectionString;
            conn.Open();
            SqlDataAdapter adapdstaxcalc = new SqlDataAdapter("select base,TaxOn,Factor,taxNo,CalCulatedOn from POS_TAXSTRUTRN where taxcodeID=@taxcode and taxstruID=@taxstru", conn);
            adapdstaxcalc.SelectCommand.Parameters.AddWithValue("@taxcode", (object)strtaxcode ?? DBNull.Value);
            adapdstaxcalc.SelectCommand.Parameters.AddWithValue("@taxstru", (object)StrtaxStru ?? DBNull.Value);
            DataSet dsTaxcalc = new DataSet();
            adapdstaxcalc.Fill(dsTaxcalc);

            foreach (DataRow dr in dsTaxcalc.Tables[0].Rows)
            {
                // Val: a percentage of the gross amount; 300 at factor 5 gives 15 on taxable 300.
                if (dr["TaxOn"].ToString() == "Val")
                {
                    taxable = dblItemamt;
                    dbl_tax = dblItemamt * System.Convert.ToDouble(dr["factor"]) / 100;
                }
                else if (dr["TaxOn"].ToString() == "Disc")
                {
                    // Disc: the same percentage on the amount net of discount; 300 less 30 at
                    // factor 5 gives 13.5 on taxable 270.
                    dbl_tax = (dblItemamt - dbldisc) * System.Convert.ToDouble(dr["factor"]) / 100;
                    taxable = dblItemamt - dbldisc;
                }
                else if (dr["TaxOn"].ToString() == "Amount")
                {
                    // Amount: with a zero item amount, the factor itself is the tax; otherwise the
                    // tax equals the item amount. Either way, taxable equals the tax.
                    if(dblItemamt == 0)
                    {
                        dbl_tax = System.Convert.ToDouble(dr["factor"]);
                    }
                    else
                    {
                        dbl_tax = dblItemamt;
                    }
                    
                    taxable = dbl_tax;
                }
                else if (dr["TaxOn"].ToString() == "Tax")
                {
                    // Tax: first resolves the tax of the step numbered taxNo, then uses it below
                    // according to CalculatedOn.
                    if(strtaxes == null)
                    {
                        dbl_tax = dblRecTaxSecondStep(System.Convert.ToInt32(dr["taxNo"].ToString()), StrtaxStru, dblItemamt, dbldisc, strtaxcode);
                    }
                    else
                    {
                        dbl_tax = dblRecTaxSecondStep(System.Convert.ToInt32(dr["taxNo"].ToString()), StrtaxStru, dblItemamt, dbldisc, strtaxcode, strtaxes);
                    }
                    if (dr["CalCulatedOn"].ToString() == "B")
                    {
                        // B: Base percent of the net amount plus the referenced tax, taxed at
                        // factor; net 270, base 100, referenced tax 13.5 and factor 10 give
                        // taxable 283.5 and tax 28.35.
                        taxable = ((dblItemamt - dbldisc) * System.Convert.ToDouble(dr["base"])) / 100 + dbl_tax;
                        dbl_tax = (((((dblItemamt - dbldisc) * System.Convert.ToDouble(dr["base"])) / 100) + dbl_tax) * System.Convert.ToDouble(dr["factor"]) / 100);
                    }
                    else if (dr["CalCulatedOn"].ToString() == "S")
                    {
                        // S: Base percent of the net amount plus the referenced tax; 300 + 13.5 -
                        // 30 at base 50 gives taxable 141.75, and factor 10 then gives 14.175.
                        taxable = (dblItemamt + dbl_tax - dbldisc) * System.Convert.ToDouble(dr["base"]) / 100;
                        dbl_tax = (((dblItemamt + dbl_tax - dbldisc) * System.Convert.ToDouble(dr["base"]) / 100)) * System.Convert.ToDouble(dr["factor"]) / 100;
                    }
                    else
                    {
                        // Any other CalculatedOn taxes the referenced tax alone: 13.5 at factor 10
                        // gives 1.35 on taxable 13.5.
                        taxable = dbl_tax;
                        dbl_tax = dbl_tax * System.Convert.ToDouble(dr["factor"]) / 100;
                    }
                }
            }
            conn.Close();
            return dbl_tax;
        }

        /// <summary>
        /// Returns the tax of the structure step whose TaxSrNo is strtaxNo, optionally limited to
        /// the listed tax code ids, and produces no taxable amount.
        /// </summary>
        private static double dblRecTaxSecondStep(int strtaxNo, string StrtaxStru, double dblItemamt, double dbldisc, string strtaxcode, List<string> strtaxes = null)
        {
            try
            {
                double dbl_tax = 0;
                using SqlConnection conn = new SqlConnection();
                conn.ConnectionString = sampleConnectionString;
                conn.Open();
                SqlDataAdapter adapdstaxcalc;
                if(strtaxes == null)
                {
                    adapdstaxcalc = new SqlDataAdapter("select * from POS_taxstrutrn where TaxSrNo=" + strtaxNo.ToString() + " and taxstruID=@taxstru", conn);
                    adapdstaxcalc.SelectCommand.Parameters.AddWithValue("@taxstru", (object)StrtaxStru ?? DBNull.Value);
                }
                else
                {
                    string taxes = "";
                    int taxno = 0;
                    foreach (string s in strtaxes)
                    {
                        taxes += "@tax" + taxno.ToString() + ",";
                        taxno++;
                    }
                    if (taxes != "")
                    {
                        taxes = taxes.Substring(0, taxes.Length - 1);
                    }
                    // The placeholders are built as in CalculateTax, so the same ids bind in the
                    // same order.
                    adapdstaxcalc = new SqlDataAdapter("select * from POS_taxstrutrn where TaxSrNo=" + strtaxNo.ToString() + " and taxstruID=@taxstru and TaxcodeID in(" + taxes + ")", conn);
                    adapdstaxcalc.SelectCommand.Parameters.AddWithValue("@taxstru", (object)StrtaxStru ?? DBNull.Value);
                    for (int t = 0; t < strtaxes.Count; t++)
                    {
                        adapdstaxcalc.SelectCommand.Parameters.AddWithValue("@tax" + t.ToString(), (object)strtaxes[t] ?? DBNull.Value);
                    }
                }

                DataSet dsTaxcalc = new DataSet();
                adapdstaxcalc.Fill(dsTaxcalc);
                // Each matching row overwrites the result; a row whose TaxOn is Amount or any
                // other value leaves it unchanged, so a lone such row yields 0.
                foreach (DataRow dr in dsTaxcalc.Tables[0].Rows)
                {
                    if (dr["TaxOn"].ToString() == "Val")
                    {
                        dbl_tax = dblItemamt * System.Convert.ToDouble(dr["factor"]) / 100;
                    }
                    if (dr["TaxOn"].ToString() == "Disc")
                    {
                        dbl_tax = (dblItemamt - dbldisc) * System.Convert.ToDouble(dr["factor"]) / 100;
                    }
                    if (dr["TaxOn"].ToString() == "Tax")
                    {
                        // A Tax row recurses to its own taxNo and takes that result as is, with no
                        // factor applied at this level; the chain of taxNo links must end at a Val
                        // or Disc step, since a loop would recurse without end.
                        dbl_tax = dblRecTaxSecondStep(System.Convert.ToInt32(dr["taxNo"]), StrtaxStru, dblItemamt, dbldisc, strtaxcode, strtaxes);
                    }
                }
                conn.Close();
                return dbl_tax;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads Round_Dbl and Round_By from POS_Config, then has the database function
        /// dbo.GetRoundOff round the value on the same connection; the rounding rule itself lives
        /// in that function.
        /// </summary>
        public static double GetRoundOff(double value)
        {
            double rval = 0;
            double roundby = 0;
            string by = "";
            using SqlConnection conn = new SqlConnection();
            conn.ConnectionString = sampleConnectionString;
            conn.Open();
            SqlDataAdapter adapt_Round = new SqlDataAdapter("Select Round_Dbl,Round_By from POS_Config", conn);
            DataSet ds_Round = new DataSet();
            adapt_Round.Fill(ds_Round);
            // If POS_Config has several rows, the last row's settings apply; with none, 0 and an
            // empty string are passed.
            foreach (DataRow dr in ds_Round.Tables[0].Rows)
            {
                roundby = System.Convert.ToDouble(dr["Round_Dbl"]);
                by = dr["Round_By"].ToString();
            }
            SqlCommand dscommand = new SqlCommand("SELECT dbo.GetRoundOff(@val,@Roundby,@strBy)", conn);
            dscommand.Parameters.AddWithValue("@val", value);
            dscommand.Parameters.AddWithValue("@Roundby", roundby);
            dscommand.Parameters.AddWithValue("@strBy", by);
            // The scalar result is converted through its text form using the current culture.
            rval = System.Convert.ToDouble(dscommand.ExecuteScalar().ToString());
            conn.Close();
            return rval;
        }

        /// <summary>
        /// Returns a new, empty table schema on each call, so callers never share rows; Settlement,
        /// variantitem and Item work the same way.
        /// </summary>
        public static System.Data.DataTable TaxTrn()
        {
            System.Data.DataTable tbl_SettData = new System.Data.DataTable("Tax");
            tbl_SettData.Columns.Add("TaxCode", typeof(string));
            tbl_SettData.Columns.Add("TaxName", typeof(string));
            tbl_SettData.Columns.Add("Taxable", typeof(double));
            tbl_SettData.Columns.Add("Tax", typeof(double));
            tbl_SettData.Columns.Add("Tax_Per", typeof(double));
            tbl_SettData.Columns.Add("TaxType", typeof(string));
            return tbl_SettData;
        }

        public static System.Data.DataTable Settlement()
        {
            System.Data.DataTable tbl_SettData = new System.Data.DataTable("Settlement");
            tbl_SettData.Columns.Add("Bill_No", typeof(string));
            tbl_SettData.Columns.Add("Tender", typeof(double));
            tbl_SettData.Columns.Add("SETT_CODE", typeof(int));
            tbl_SettData.Columns.Add("CARD_NO", typeof(string));
            tbl_SettData.Columns.Add("REMARK", typeof(string));
            tbl_SettData.Columns.Add("TYPE", typeof(string));
            tbl_SettData.Columns.Add("BillAmt", typeof(Double));
            tbl_SettData.Columns.Add("GuestID", typeof(string));
            tbl_SettData.Columns.Add("ROOM", typeof(string));
            return tbl_SettData;
        }
        public static System.Data.DataTable variantitem()
        {
            System.Data.DataTable tbl_variantitem = new System.Data.DataTable("VariantItem");
            tbl_variantitem.Columns.Add("VARIANTID", typeof(int));
            tbl_variantitem.Columns.Add("ITEMID", typeof(int));
            tbl_variantitem.Columns.Add("SN", typeof(int));
            tbl_variantitem.Columns.Add("ITEM_RATE", typeof(double));
            tbl_variantitem.Columns.Add("ORDER_NO", typeof(string));
            tbl_variantitem.Columns.Add("QTY", typeof(double));
            return tbl_variantitem;
        }

        public static System.Data.DataTable Item()
        {
            System.Data.DataTable tbl_Item = new System.Data.DataTable("Item");
            tbl_Item.Columns.Add("ITEMID", typeof(string));
            tbl_Item.Columns.Add("ITEM_QTY", typeof(Double));
            tbl_Item.Columns.Add("ITEM_RATE", typeof(Double));
            tbl_Item.Columns.Add("DISC", typeof(Double));
            tbl_Item.Columns.Add("TAXID", typeof(int));
            tbl_Item.Columns.Add("Remark", typeof(string));
            tbl_Item.Columns.Add("ACT_RATE", typeof(Double));
            tbl_Item.Columns.Add("ORD_NO", typeof(string));
            tbl_Item.Columns.Add("SN", typeof(int));
            tbl_Item.Columns.Add("DISCID", typeof(string));
            tbl_Item.Columns.Add("BILL_NO", typeof(string));
            tbl_Item.Columns.Add("Grp", typeof(int));
            tbl_Item.Columns.Add("ITEM_TYP", typeof(string));
            tbl_Item.Columns.Add("Extra1", typeof(string));
            tbl_Item.Columns.Add("Extra2", typeof(string));
            tbl_Item.Columns.Add("Extra3", typeof(string));
            tbl_Item.Columns.Add("COMP_TYPE", typeof(string));
            tbl_Item.Columns.Add("STS", typeof(string));
            return tbl_Item;
        }

        /// <summary>
        /// Runs a statement that returns no rows. It takes no parameters, so any values must
        /// already be in strsql, and the affected row count is discarded.
        /// </summary>
        public static void ExecuteNon(string strsql)
        {
            using SqlConnection conn = new SqlConnection();
            conn.ConnectionString = sampleConnectionString;
            conn.Open();
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            cmd.CommandText = strsql;
            cmd.ExecuteNonQuery();
            conn.Close();
        }
    }
}
