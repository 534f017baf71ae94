/*
 * Builds order slips and kitchen tickets for a POS order from SQL Server rows and sends them as
 * raw bytes to Windows printers. PrintOrder reads the outlet's settings, POS_Config and the active
 * tax codes. It loads the order's lines into seven parallel ArrayLists, can rewrite them into a
 * change list for modified orders, and then calls the layout methods chosen by order_Format. Each
 * layout renders text with escape sequences into a MemoryStream and looks up the POS_Printer rows
 * for this machine. It hands the bytes to Print, which writes them through the spooler.
 * PrintOrderconsol merges several orders into one complimentary slip. All queries share
 * global.conn, and the lists must stay index-aligned from filling to printing.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.IO;

namespace SmartPrint
{
    /// <summary>
    /// Keeps two fields between calls, taxcount and m_strTax; PrintOrder overwrites both before it
    /// dispatches, and only KitchenFormat12 reads the tax table afterwards, so calls that overlap
    /// on one instance would share them.
    /// </summary>
    public class OrderPrint
    {
        /// <summary>
        /// Count of active tax codes from the last PrintOrder call. It sizes m_strTax, the
        /// per-kitchen totals arrays and the tax loop in KitchenFormat12, so it must equal the
        /// number of rows loaded into m_strTax; it is 0 before PrintOrder first runs.
        /// </summary>
        int taxcount = 0;
        /// <summary>
        /// One row per active tax code, in ID order. Columns: 0 tax name, 3 tax type, 4 tax ID, 5
        /// manual flag; 1 and 2 are not used.
        /// </summary>
        private string[,] m_strTax;

        /// <summary>
        /// Maps an item ID to its kitchen description through the item's KITID. The result is the
        /// grouping key for kitchen tickets and for kitchenTotals, and findkitcode later maps it
        /// back to a kitchen ID for the printer lookup.
        /// </summary>
        private string findItemKitchen(string stritemcode)
        {
            string strKit = "";
            SqlDataAdapter kitAdap = new SqlDataAdapter("select KIT_DESC from POS_KIT_MST where ID=(select KITID from POS_ITEM_MST where ID=@itemcode)", global.conn);
            // A null item code is sent as an empty string, so the parameter always carries a
            // value.
            kitAdap.SelectCommand.Parameters.AddWithValue("@itemcode", stritemcode ?? "");
            DataSet kitSet = new DataSet();
            kitAdap.Fill(kitSet, "tbl");
            // With no matching item or kitchen the loop does not run and the empty default is
            // returned; the line then forms its own kitchen group with an empty description.
            foreach (DataRow oRow in kitSet.Tables[0].Rows)
            {
                strKit = oRow["KIT_DESC"].ToString();
            }
            return strKit;
        }

        /// <summary>
        /// Prints one complimentary slip for several orders of one POS and date. OrderNo is a
        /// comma-separated list, and each entry becomes its own SQL parameter. Lines from all
        /// orders are merged by item code, and the header fields come from the last order row read.
        /// The slip always goes through OrderFormatComp, whatever the outlet's order_Format.
        /// </summary>
        public bool PrintOrderconsol(DateTime dt, string poscode, string OrderNo, bool ShowFlag)
        {
            try
            {
                string STW = "";
                string tbl = "";
                DataSet pDataset = new DataSet();
                DataSet itemDataset = new DataSet();
                DataSet ds = new DataSet();
                // Only itemname, itemcode and itemqty are filled below; itemrate and Guesttyp stay
                // empty and are passed on as they are.
                ArrayList itemname = new ArrayList();
                ArrayList itemcode = new ArrayList();
                ArrayList itemqty = new ArrayList();
                ArrayList itemrate = new ArrayList();
                ArrayList itemCost = new ArrayList();
                ArrayList itemCost2 = new ArrayList();
                ArrayList itemRemarks = new ArrayList();
                ArrayList itemtyp = new ArrayList();
                ArrayList orderremark = new ArrayList();
                ArrayList Guesttyp = new ArrayList();
                ArrayList itemvariants = new ArrayList();
                ArrayList itemmodifier = new ArrayList();
                ArrayList itemmodifierqty = new ArrayList();
                ArrayList itemmodifierrate = new ArrayList();
                ArrayList datatax = new ArrayList();
                ArrayList taxcode = new ArrayList();
                int format = 0;
                string posName = "";
                string header = "";
                string footer = "";
                string posType = "";
                string time = "";
                string orderDate = "";
                // POS_POS_MST is matched on POS_CODE here, while PrintOrder matches the same table
                // on ID.
                SqlDataAdapter posAdap = new SqlDataAdapter("Select * from POS_POS_MST where POS_CODE=@poscode", global.conn);
                posAdap.SelectCommand.Parameters.AddWithValue("@poscode", poscode ?? "");
                DataSet posnameDataset = new DataSet();
                posAdap.Fill(posnameDataset, "tbl");
                // If several rows match, the last one's values remain; if none match, the name,
                // header and footer stay empty and format stays 0, which this method does not
                // consult because it always prints the complimentary layout.
                foreach (DataRow oRow in posnameDataset.Tables[0].Rows)
                {
                    posName = oRow["POS_DESC"].ToString();
                    header = oRow["Header"].ToString();
                    footer = oRow["Footer"].ToString();
                    format = Convert.ToInt32(oRow["order_Format"]);
                    posType = oRow["POS_TYP"].ToString();
                }
                // DateTime.Now is only a default; a POS_Config row replaces it with Sys_Date, and
                // the value then decides whether the live or the _HIS tables are read.
                DateTime sysdate = DateTime.Now;
                bool MODDEL_ORD = false;
                DataSet dscon = global.GetDataset("select MODDEL_ORD,Sys_Date from POS_Config", "tbl");
                foreach (DataRow oRow in dscon.Tables[0].Rows)
                {
                    // Sys_Date goes through ToString, so a NULL becomes an empty string and
                    // Convert.ToDateTime throws, which ends in the catch below with nothing
                    // printed.
                    sysdate = Convert.ToDateTime(oRow["Sys_Date"].ToString());
                    // MODDEL_ORD is converted only when non-empty, so a NULL leaves it false.
                    if (oRow["MODDEL_ORD"].ToString() != "")
                        MODDEL_ORD = Convert.ToBoolean(oRow["MODDEL_ORD"]);
                }
                // Example: OrderNo "12,'13', 14" splits into three entries that become @orderno0,
                // @orderno1 and @orderno2; after trimming spaces and single quotes their values
                // are 12, 13 and 14. A null OrderNo yields one empty entry and so one empty
                // parameter.
                string[] orderNos = (OrderNo ?? "").Split(',');
                string[] orderParams = new string[orderNos.Length];
                for (int i = 0; i < orderNos.Length; i++)
                {
                    orderParams[i] = "@orderno" + i;
                }
                // orderList holds only parameter names, such as "@orderno0,@orderno1", so no order
                // value is written into the SQL text itself.
                string orderList = string.Join(",", orderParams);
                SqlDataAdapter orderAdap;
                // DateTime equality compares ticks, so only a dt exactly equal to Sys_Date reads
                // POS_Order_TRN; any other value, including a dt that differs only in its time
                // part, reads POS_Order_TRN_HIS.
                if (sysdate == dt)
                {
                    orderAdap = new SqlDataAdapter("select * from POS_Order_TRN where dt=@dt and POS_CODE=@poscode and Order_NO in(" + orderList + ")", global.conn);
                }
                else
                {
                    orderAdap = new SqlDataAdapter("select * from POS_Order_TRN_HIS where dt=@dt and POS_CODE=@poscode and Order_NO in(" + orderList + ")", global.conn);
                }
                // The date goes as a yyyy/MM/dd string, and SQL Server converts it for the
                // comparison with the dt column.
                orderAdap.SelectCommand.Parameters.AddWithValue("@dt", dt.ToString("yyyy/MM/dd"));
                orderAdap.SelectCommand.Parameters.AddWithValue("@poscode", poscode ?? "");
                for (int i = 0; i < orderNos.Length; i++)
                {
                    // Each value is trimmed of surrounding spaces and then of single quotes, so
                    // quoted and unquoted order numbers give the same parameter value.
                    orderAdap.SelectCommand.Parameters.AddWithValue(orderParams[i], orderNos[i].Trim().Trim('\''));
                }
                orderAdap.Fill(pDataset);
                string UID = "";
                string Comp_Guest = "";
                // Every order row overwrites UID, tbl, Comp_Guest, time, STW and orderDate, so the
                // slip shows those of the last order row returned.
                foreach (DataRow orderRow in pDataset.Tables[0].Rows)
                {
                    UID = orderRow["UID"].ToString();
                    tbl = orderRow["tbl"].ToString();
                    Comp_Guest = orderRow["Comp_Guest"].ToString();
                    // Time and dt are formatted as HH:mm:ss and dd/MM/yyyy strings here; a NULL in
                    // either makes Convert.ToDateTime throw into the catch.
                    time = Convert.ToDateTime(orderRow["Time"]).ToString("HH:mm:ss");
                    STW = orderRow["stw"].ToString();
                    orderDate = Convert.ToDateTime(orderRow["dt"]).ToString("dd/MM/yyyy");
                    // Clearing before each fill matters because Fill appends to the existing
                    // table; without it, the inner loop would read the earlier orders' lines again
                    // and count their quantities twice.
                    itemDataset.Clear();
                    SqlDataAdapter orderItemAdap;
                    // The item table follows the same live-or-history choice as the order table,
                    // so an order and its lines are read from the same pair of tables.
                    if (sysdate == dt)
                    {
                        orderItemAdap = new SqlDataAdapter("Select * from POS_Item_trn where Order_No=@orderno and POS_CODE=@poscode and dt=@dt", global.conn);
                    }
                    else
                    {
                        orderItemAdap = new SqlDataAdapter("Select * from POS_Item_trn_His where Order_No=@orderno and POS_CODE=@poscode and dt=@dt", global.conn);
                    }
                    orderItemAdap.SelectCommand.Parameters.AddWithValue("@orderno", orderRow["Order_No"].ToString());
                    orderItemAdap.SelectCommand.Parameters.AddWithValue("@poscode", poscode ?? "");
                    orderItemAdap.SelectCommand.Parameters.AddWithValue("@dt", dt.ToString("yyyy/MM/dd"));
                    orderItemAdap.Fill(itemDataset);
                    foreach (DataRow itemRow in itemDataset.Tables[0].Rows)
                    {
                        // Here itemname collects Item_Code and itemcode collects Item_Desc. A line
                        // is merged when its code is already in itemname and its description is
                        // already somewhere in itemcode; the two lookups are independent, and the
                        // quantity goes to the first entry with that code. Example: order 12 has
                        // code A qty 2 and order 13 has code A qty 3 with the same description,
                        // giving one entry of 5.
                        if (itemname.Contains(itemRow["Item_Code"].ToString()) && itemcode.Contains(itemRow["Item_Desc"].ToString()))
                        {
                            // The stored quantity starts as the row's string and becomes a double
                            // after the first merge; OrderFormatComp prints it through ToString in
                            // either case, so 5 prints as "5" and 2.5 as "2.5".
                            itemqty[itemname.IndexOf(itemRow["Item_Code"].ToString())] = (Convert.ToDouble(itemqty[itemname.IndexOf(itemRow["Item_Code"].ToString())]) + Convert.ToDouble(itemRow["Item_Qty"].ToString()));

                        }
                        else
                        {
                            // A new line adds one entry to each of the three lists, which keeps
                            // them index-aligned for the slip loop.
                            itemname.Add(itemRow["Item_Code"].ToString());
                            itemcode.Add(itemRow["Item_Desc"].ToString());
                            itemqty.Add(itemRow["Item_Qty"].ToString());
                        }
                    }
                }
                // Arguments match by position: this method's itemname (codes) fills
                // OrderFormatComp's itemcode parameter, and its itemcode (descriptions) fills
                // itemname, the list the slip prints. Comp_Guest fills orderRemark, and Guesttyp
                // fills itemremark.
                OrderFormatComp(posName, OrderNo, orderDate, time, UID, itemname, itemcode, itemrate, itemqty, ShowFlag, STW, posType, tbl, Comp_Guest, Guesttyp);
                // The slip method's own result is not checked, so true is returned whether or not
                // anything reached a printer.
                return true;
            }
            catch (Exception exp)
            {
                // Any exception, from a query, a conversion or the spooler, is logged by its
                // message only, and the method still returns true.
                global.writelog(exp.Message);
                return true;
            }
        }

        /// <summary>
        /// Prints one order of a POS and date as an order slip, kitchen tickets or both. It reads
        /// the outlet row, POS_Config and the active tax codes first, then the order and its lines
        /// into parallel lists while it sums each kitchen's discount and taxes. For OrderFlag "M"
        /// with MODDEL_ORD set, it turns the lines into a change list against the last modification
        /// snapshot. It then dispatches on order_Format, and every path returns true, with failures
        /// only logged.
        /// </summary>
        public bool PrintOrder(DateTime dt, string poscode, string OrderNo, bool ShowFlag, string OrderFlag)
        {
            try
            {
                string STW = "";
                string tbl = "";
                DataSet pDataset = new DataSet();
                DataSet itemDataset = new DataSet();
                DataSet ds = new DataSet();
                ArrayList itemname = new ArrayList();
                ArrayList itemcode = new ArrayList();
                ArrayList itemqty = new ArrayList();
                ArrayList itemrate = new ArrayList();
                ArrayList itemCost = new ArrayList();
                ArrayList itemCost2 = new ArrayList();
                ArrayList itemRemarks = new ArrayList();
                ArrayList itemtyp = new ArrayList();
                ArrayList orderremark = new ArrayList();
                ArrayList Guesttyp = new ArrayList();
                ArrayList itemvariants = new ArrayList();
                ArrayList itemmodifier = new ArrayList();
                ArrayList itemmodifierqty = new ArrayList();
                ArrayList itemmodifierrate = new ArrayList();
                ArrayList datatax = new ArrayList();
                ArrayList taxcode = new ArrayList();
                // billtyp stays "P" unless the order has a Bill_No with a matching POS_BILL_TRN
                // row; only format 6 uses it, printing DINE IN for "D" and PACKING for anything
                // else.
                string billtyp = "P";
                int format = 0;

                string posName = "";
                string remark = "";
                string header = "";
                string footer = "";
                string posType = "";
                string time = "";
                string orderDate = "";
                string pax = "";
                // Order_After and Order_Before are blank-row counts; each layout prints one more
                // row than the count, because its loops run from 0 to the count inclusive.
                int printnoafter = 0;
                int printnobefore = 0;
                string GuestName = "";
                string Phone = "";
                // Per kitchen description: the discount (index 0) and each tax in m_strTax order (from
                // index 1) of that kitchen's lines, for the totals of KitchenFormat12.
                Hashtable kitchenTotals = new Hashtable();

                SqlCommand oCmd = new SqlCommand();
                #region POS Detail
                // Here the POS is matched on ID. Only the first row is read; with none, format
                // stays 0, which falls to the final else and prints KitchenFormat10, and both
                // blank-row counts stay 0, so one blank row is printed at each end.
                oCmd.CommandText = "Select * from POS_POS_MST where ID=@poscode";
                oCmd.Parameters.AddWithValue("@poscode", poscode ?? "");
                oCmd.Connection = global.conn;
                SqlDataReader oDataReader = oCmd.ExecuteReader();
                if (oDataReader.Read())
                {
                    posName = oDataReader["POS_DESC"].ToString();
                    header = oDataReader["Header"].ToString();
                    footer = oDataReader["Footer"].ToString();
                    // Convert.ToInt32 on a NULL order_Format, Order_After or Order_Before throws,
                    // and the whole print ends in the catch.
                    format = Convert.ToInt32(oDataReader["order_Format"]);
                    posType = oDataReader["POS_TYP"].ToString();
                    printnoafter = Convert.ToInt32(oDataReader["Order_After"]);
                    printnobefore = Convert.ToInt32(oDataReader["Order_Before"]);

                }
                // Each reader is disposed before the next query because all of them share
                // global.conn. Unless the connection allows multiple active result sets, it cannot
                // serve a second reader or Fill while one is still open.
                oDataReader.Dispose();
                oCmd.Dispose();
                #endregion
                #region Chk Modifier
                bool MODDEL_ORD = false;
                DateTime sysdate = DateTime.Now;
                oCmd.CommandText = "select MODDEL_ORD,Sys_Date from POS_Config";
                oCmd.Connection = global.conn;
                using (oDataReader = oCmd.ExecuteReader())
                if (oDataReader.Read())
                {
                    // sys_Date is read here without the empty check applied to MODDEL_ORD, so a
                    // NULL Sys_Date makes Convert.ToDateTime throw into the outer catch, after the
                    // reader is closed.
                    sysdate = Convert.ToDateTime(oDataReader["sys_Date"]);
                    // MODDEL_ORD is converted only when non-empty, so a NULL leaves the change
                    // list switched off.
                    if (oDataReader["MODDEL_ORD"].ToString() != "")
                        MODDEL_ORD = Convert.ToBoolean(oDataReader["MODDEL_ORD"]);
                }
                oDataReader.Dispose();
                oCmd.Dispose();
                #endregion
                #region Tax
                // The count comes first because m_strTax is a fixed two-dimensional array that
                // must be sized before its rows are read.
                SqlCommand oRCmd = new SqlCommand();
                oRCmd.CommandText = "Select count(*) from POS_TAXCODE where status='A'";
                oRCmd.Connection = global.conn;
                SqlDataReader oRDataReader = oRCmd.ExecuteReader();
                if (oRDataReader.Read())
                {
                    // The count travels through ToString and back to an int, and zero active taxes
                    // give an empty table and kitchen arrays of one slot, for the discount only.
                    taxcount = Convert.ToInt32(oRDataReader[0].ToString());
                }
                oRDataReader.Dispose();
                oRCmd.Dispose();
                // Replaces any table from an earlier call. The list query must return no more rows
                // than the count just read, or the next index goes out of range and the catch ends
                // the print.
                m_strTax = new string[taxcount, 6];

                // Ordering by ID fixes each tax's row index k for this call, and k + 1 is its slot
                // in every kitchen's totals array.
                oRCmd.CommandText = "Select Taxname,TaxType,ID,IS_Manual from POS_TAXCODE where status='A' order by ID";
                oRCmd.Connection = global.conn;
                int count = 0;
                oRDataReader = oRCmd.ExecuteReader();
                while (oRDataReader.Read())
                {
                    m_strTax[count, 0] = oRDataReader[0].ToString();
                    m_strTax[count, 3] = oRDataReader[1].ToString();
                    m_strTax[count, 4] = oRDataReader[2].ToString();
                    m_strTax[count, 5] = oRDataReader[3].ToString();
                    count++;
                }
                oRDataReader.Dispose();
                oRCmd.Dispose();
                #endregion
                SqlDataAdapter orderAdap;
                // As in PrintOrderconsol, only an exact match with Sys_Date reads the live tables.
                // Without a POS_Config row, sysdate is the instant DateTime.Now was read, so a
                // date-only dt reads the _HIS tables.
                if (sysdate == dt)
                {
                    orderAdap = new SqlDataAdapter("select * from POS_Order_TRN where dt=@dt and POSID=@poscode and Order_NO=@orderno", global.conn);
                }
                else
                {
                    orderAdap = new SqlDataAdapter("select * from POS_Order_TRN_HIS where dt=@dt and POSID=@poscode and Order_NO=@orderno", global.conn);
                }
                orderAdap.SelectCommand.Parameters.AddWithValue("@dt", dt.ToString("yyyy/MM/dd"));
                orderAdap.SelectCommand.Parameters.AddWithValue("@poscode", poscode ?? "");
                // OrderNo is a single order number here and is passed as it is, with no splitting
                // or quote trimming, and POSID rather than POS_CODE is matched.
                orderAdap.SelectCommand.Parameters.AddWithValue("@orderno", OrderNo ?? "");
                orderAdap.Fill(pDataset);
                string UID = "";
                string Comp_Guest = "";
                foreach (DataRow orderRow in pDataset.Tables[0].Rows)
                {
                    // Header fields are overwritten by each order row, so the printed header comes
                    // from the last row returned.
                    Comp_Guest = orderRow["Comp_Guest"].ToString();
                    UID = orderRow["UID"].ToString();
                    tbl = orderRow["tbl"].ToString();
                    remark = orderRow["Remark"].ToString();
                    time = Convert.ToDateTime(orderRow["Time"]).ToString("HH:mm:ss");
                    STW = orderRow["stw"].ToString();
                    orderDate = Convert.ToDateTime(orderRow["dt"]).ToString("dd/MM/yyyy");
                    pax = orderRow["Pax"].ToString();

                    // Guest details are looked up only when the order has a Guest value; the last
                    // matching POS_Guest row wins, and only format 8 prints them.
                    if (orderRow["Guest"].ToString() != "")
                    {
                        SqlDataAdapter guestAdap = new SqlDataAdapter("Select * from POS_Guest where ID=@guest", global.conn);
                        guestAdap.SelectCommand.Parameters.AddWithValue("@guest", orderRow["Guest"].ToString());
                        DataSet guestSet = new DataSet();
                        guestAdap.Fill(guestSet, "tbl");
                        foreach (DataRow guestRow in guestSet.Tables[0].Rows)
                        {
                            GuestName = guestRow["GuestName"].ToString();
                            Phone = guestRow["Phone"].ToString();
                        }
                    }
                    // The bill type is looked up by Bill_No and by the requested dt, not by the
                    // order row's own date.
                    if (orderRow["Bill_No"].ToString() != "")
                    {
                        SqlDataAdapter billAdap = new SqlDataAdapter("Select BILL_TYP from POS_BILL_TRN where Bill_No=@billno and DT=@dt", global.conn);
                        billAdap.SelectCommand.Parameters.AddWithValue("@billno", orderRow["Bill_No"].ToString());
                        billAdap.SelectCommand.Parameters.AddWithValue("@dt", dt.ToString("yyyy/MM/dd"));
                        DataSet billSet = new DataSet();
                        billAdap.Fill(billSet, "tbl");
                        foreach (DataRow billRow in billSet.Tables[0].Rows)
                        {
                            billtyp = billRow["BILL_TYP"].ToString();
                        }
                    }

                    SqlDataAdapter orderItemAdap;
                    if (sysdate == dt)
                    {
                        orderItemAdap = new SqlDataAdapter("Select * from POS_Item_trn where Order_No=@orderno and POSID=@poscode and dt=@dt", global.conn);
                    }
                    else
                    {
                        orderItemAdap = new SqlDataAdapter("Select * from POS_Item_trn_His where Order_No=@orderno and POSID=@poscode and dt=@dt", global.conn);
                    }
                    orderItemAdap.SelectCommand.Parameters.AddWithValue("@orderno", orderRow["Order_No"].ToString());
                    orderItemAdap.SelectCommand.Parameters.AddWithValue("@poscode", poscode ?? "");
                    orderItemAdap.SelectCommand.Parameters.AddWithValue("@dt", dt.ToString("yyyy/MM/dd"));
                    orderItemAdap.Fill(itemDataset);
                    // Each line adds exactly one entry to each of itemname, itemcode, itemqty,
                    // itemrate, itemCost, itemRemarks and itemvariants, so index j names the same
                    // line in all seven. Combo rows and modification rows below follow the same
                    // rule, and the change-list pass removes from all seven together.
                    foreach (DataRow itemRow in itemDataset.Tables[0].Rows)
                    {
                        // Despite the names, itemname receives the ItemID and itemcode the
                        // printable description; the modification pass looks snapshot rows up by
                        // these IDs.
                        itemname.Add(itemRow["ItemID"].ToString());
                        // finditemdesc gives the master description, or, for an open item, the
                        // text stored for this order line's S_No.
                        itemcode.Add(finditemdesc(Convert.ToInt32(itemRow["ItemID"]), itemRow["Order_No"].ToString(), itemRow["S_No"].ToString(), poscode));
                        itemqty.Add(itemRow["Item_Qty"].ToString());
                        itemrate.Add(itemRow["Item_Rate"].ToString());
                        // itemCost holds the kitchen description, which groups the kitchen tickets
                        // and keys kitchenTotals.
                        itemCost.Add(findItemKitchen(itemRow["ItemID"].ToString()));

                        // Line discount = qty × rate × Item_DISC / 100. For example, 2 × 150 × 10
                        // / 100 = 30. It is printed only by KitchenFormat12, on its kitchen's ticket.
                        double[] kitchenTotal = (double[])kitchenTotals[itemCost[itemCost.Count - 1]] ?? new double[taxcount + 1];
                        // A kitchen's first line creates a zeroed array of taxcount + 1 slots;
                        // storing it under the kitchen's description makes later lines of that
                        // kitchen add into the same array.
                        kitchenTotals[itemCost[itemCost.Count - 1]] = kitchenTotal;
                        kitchenTotal[0] += Convert.ToDouble(itemRow["Item_Qty"].ToString()) * Convert.ToDouble(itemRow["Item_Rate"].ToString()) * Convert.ToDouble(itemRow["Item_DISC"].ToString()) / 100;

                        // CalculateTax gets the tax ID, the gross amount qty × rate and the
                        // discount amount, all as strings; with qty 2, rate 150 and Item_DISC 10
                        // it receives "300" and "30".
                        string taxvalue = global.CalculateTax(itemRow["Taxid"].ToString(), (Convert.ToDouble(itemRow["Item_Qty"].ToString()) * Convert.ToDouble(itemRow["Item_Rate"].ToString())).ToString(), (Convert.ToDouble(itemRow["Item_Qty"].ToString()) * Convert.ToDouble(itemRow["Item_Rate"].ToString()) * Convert.ToDouble(itemRow["Item_DISC"].ToString()) / 100).ToString(), null);
                        // The result is read as entries separated by character 2, each holding a
                        // tax name and an amount separated by character 1.
                        string[] strTax = taxvalue.Split(Convert.ToChar(2));
                        for (int j = 0; j <= strTax.Length - 1; j++)
                        {
                            string[] strSubTax = strTax[j].Split(Convert.ToChar(1));
                            // Each entry's name is compared with every active tax name, and a
                            // match adds the amount to slot k1 + 1. A name that matches no active
                            // tax adds nothing, and two active taxes with the same name would both
                            // receive the amount.
                            for (int k1 = 0; k1 <= taxcount - 1; k1++)
                            {
                                if (strSubTax[0] != null)
                                {
                                    if (strSubTax[0].ToString() == m_strTax[k1, 0])
                                    {
                                        kitchenTotal[k1 + 1] += Convert.ToDouble(strSubTax[1]);
                                    }
                                }
                            }
                        }
                        // Remarks are added after the tax step and before the variants, which
                        // keeps this line's entries at the same index in every list.
                        itemRemarks.Add(itemRow["Item_remark"].ToString());

                        // Variant names are joined with a trailing slash, so two variants give
                        // "Name1/Name2/"; the layouts split on "/" and print the trailing empty
                        // piece as a blank padded row.
                        string volume = "";
                        // Variants are matched by POS, order, item and the line's S_No, with no
                        // date condition.
                        SqlDataAdapter oMastAdap = new SqlDataAdapter("Select * from POS_Variant_Trn a,POS_Variant b where a.variant_Code=b.Variant_Code   and  POSid=@poscode and Order_No=@orderno and a.ITEMid=@itemid and S_No=@sno", global.conn);
                        oMastAdap.SelectCommand.Parameters.AddWithValue("@poscode", poscode ?? "");
                        oMastAdap.SelectCommand.Parameters.AddWithValue("@orderno", orderRow["Order_No"].ToString());
                        oMastAdap.SelectCommand.Parameters.AddWithValue("@itemid", itemRow["ITEMid"].ToString());
                        oMastAdap.SelectCommand.Parameters.AddWithValue("@sno", itemRow["S_No"].ToString());
                        DataSet oMastDataSet = new DataSet();
                        oMastAdap.Fill(oMastDataSet);
                        foreach (DataRow oMastRow in oMastDataSet.Tables[0].Rows)
                        {
                            volume = volume + oMastRow["Variant_Name"].ToString() + "/";
                        }
                        itemvariants.Add(volume);
                        // A combo parent adds one extra entry per component. Each component has an
                        // empty itemname, so the change-list pass leaves it alone, an empty rate
                        // and the parent's kitchen, and it adds nothing to kitchenTotals.
                        if (itemRow["Item_typ"].ToString() == "C")
                        {
                            // Components are matched by order, POS, date, the parent's item_code
                            // and its S_No, which is compared with SN.
                            SqlDataAdapter ComboAdap = new SqlDataAdapter("select b.combo_desc,a.combo_qty from POS_combo_Detail a,POS_combo_Item_mst b where a.combo_code=b.combo_code and a.item_code=b.item_code and Order_No=@orderno and POSID=@poscode and dt=@dt and a.item_code=@itemcode and SN=@sno ", global.conn);
                            ComboAdap.SelectCommand.Parameters.AddWithValue("@orderno", orderRow["Order_No"].ToString());
                            ComboAdap.SelectCommand.Parameters.AddWithValue("@poscode", poscode ?? "");
                            ComboAdap.SelectCommand.Parameters.AddWithValue("@dt", dt.ToString("yyyy/MM/dd"));
                            ComboAdap.SelectCommand.Parameters.AddWithValue("@itemcode", itemRow["item_code"].ToString());
                            ComboAdap.SelectCommand.Parameters.AddWithValue("@sno", itemRow["S_No"].ToString());
                            DataSet ComboDataset = new DataSet();
                            ComboAdap.Fill(ComboDataset);
                            foreach (DataRow ComboRow in ComboDataset.Tables[0].Rows)
                            {
                                itemname.Add("");
                                // The description is indented and prefixed with "##", so the
                                // component prints under its parent in the name column.
                                itemcode.Add("     ##" + ComboRow["combo_desc"].ToString());
                                itemqty.Add(ComboRow["combo_qty"].ToString());
                                itemrate.Add("");
                                // The component takes its parent's kitchen, so it lands on the
                                // same kitchen ticket as the parent.
                                itemCost.Add(findItemKitchen(itemRow["ItemID"].ToString()));
                                itemRemarks.Add("");
                                itemvariants.Add("");
                            }
                        }

                    }
                }

                // FOR MODIFIER
                if (OrderFlag == "M")
                {
                    // The change list is built only when POS_Config.MODDEL_ORD is true; otherwise
                    // a modified order prints all its current lines under the MODIFIED banner.
                    if (MODDEL_ORD)
                    {
                        count = 0;
                        // length follows the list size as lines are removed, and after a removal
                        // count steps back, so the entry that slides into the freed index is
                        // checked next. Lines appended after this loop are not visited by it.
                        int length = itemname.Count;
                        count = 0;
                        while (count <= length - 1)
                        {
                            // Combo component rows carry an empty itemname and pass through
                            // unchanged.
                            if (itemname[count] != "")
                            {
                                // Rows come from the highest sn for this order, POS and date,
                                // taken over all items, so each line is compared only with the
                                // latest snapshot.
                                SqlDataAdapter oMod = new SqlDataAdapter("Select * from POS_Item_trn_Mod where ITEMID=@itemid and Order_No=@orderno and POSID=@poscode and dt=@dt and sn=(select max(sn) from POS_item_trn_Mod where Order_No=@orderno and POSID=@poscode and dt=@dt) ", global.conn);
                                oMod.SelectCommand.Parameters.AddWithValue("@itemid", itemname[count].ToString());
                                oMod.SelectCommand.Parameters.AddWithValue("@orderno", OrderNo ?? "");
                                oMod.SelectCommand.Parameters.AddWithValue("@poscode", poscode ?? "");
                                oMod.SelectCommand.Parameters.AddWithValue("@dt", dt.ToString("yyyy/MM/dd"));
                                DataSet pModset = new DataSet();
                                oMod.Fill(pModset);
                                if (pModset.Tables[0].Rows.Count > 0)
                                {
                                    // When several snapshot rows match one ItemID, each row is
                                    // applied to the same index in turn, until one removes the
                                    // line.
                                    foreach (DataRow oModRow in pModset.Tables[0].Rows)
                                    {
                                        // Equal quantities mean the line has not changed since the
                                        // snapshot, so it is dropped from all seven lists and does
                                        // not print.
                                        if (Convert.ToDouble(oModRow["Item_Qty"]) == Convert.ToDouble(itemqty[count]))
                                        {
                                            itemname.RemoveAt(count);
                                            itemcode.RemoveAt(count);
                                            itemrate.RemoveAt(count);
                                            itemqty.RemoveAt(count);
                                            itemCost.RemoveAt(count);
                                            itemRemarks.RemoveAt(count);
                                            itemvariants.RemoveAt(count);
                                            count--;
                                            length--;
                                            break;
                                        }
                                        else if (Convert.ToDouble(oModRow["Item_Qty"]) > Convert.ToDouble(itemqty[count]))
                                        {
                                            // Example: snapshot quantity 5 and current 3 give the
                                            // description plus "(-)" and a quantity of 2.
                                            itemcode[count] = itemcode[count].ToString() + "(-)";
                                            itemqty[count] = (Convert.ToDouble(oModRow["Item_Qty"]) - Convert.ToDouble(itemqty[count])).ToString();
                                        }
                                        else if (Convert.ToDouble(oModRow["Item_Qty"]) < Convert.ToDouble(itemqty[count]))
                                        {
                                            // Example: snapshot quantity 3 and current 5 give the
                                            // description plus "(+)" and a quantity of 2.
                                            itemcode[count] = itemcode[count].ToString() + "(+)";
                                            itemqty[count] = (Convert.ToDouble(itemqty[count]) - Convert.ToDouble(oModRow["Item_Qty"])).ToString();
                                        }
                                    }

                                }
                                else
                                {
                                    // With no snapshot row for this item, the item was not in the
                                    // latest snapshot, so it prints with "(+)" and its full
                                    // current quantity.
                                    itemcode[count] = itemcode[count].ToString() + "(+)";
                                }
                            }
                            count++;
                        }
                        // Snapshot rows whose ITEM_DESC no longer appears among the order's
                        // current lines are appended with "(-)", their snapshot quantity and their
                        // rate. The subquery reads POS_ITEM_TRN whatever the date, and it compares
                        // descriptions, not item IDs.
                        SqlDataAdapter oNewAdap = new SqlDataAdapter("Select * from POS_ITEM_TRN_MOD where sn=(select max(sn) from POS_item_trn_Mod where Order_No=@orderno and POSID=@poscode and dt=@dt) and Order_No=@orderno and POSID=@poscode and dt=@dt and ITEM_DESC not in(Select ITEM_DESC from POS_ITEM_TRN where Order_No=@orderno and POSID=@poscode and dt=@dt) ", global.conn);
                        oNewAdap.SelectCommand.Parameters.AddWithValue("@orderno", OrderNo ?? "");
                        oNewAdap.SelectCommand.Parameters.AddWithValue("@poscode", poscode ?? "");
                        oNewAdap.SelectCommand.Parameters.AddWithValue("@dt", dt.ToString("yyyy/MM/dd"));
                        DataSet pNewset = new DataSet();
                        oNewAdap.Fill(pNewset);
                        foreach (DataRow oNewRow in pNewset.Tables[0].Rows)
                        {
                            itemname.Add(oNewRow["ITEMID"].ToString());
                            // finditemdesc uses the snapshot row's S_No, so an open item shows the
                            // text recorded for that line.
                            itemcode.Add(finditemdesc(Convert.ToInt32(oNewRow["ItemID"]), oNewRow["Order_No"].ToString(), oNewRow["S_No"].ToString(), poscode) + "(-)");
                            itemrate.Add(oNewRow["ITEM_RATE"].ToString());
                            itemqty.Add(oNewRow["ITEM_Qty"].ToString());
                            itemCost.Add(findItemKitchen(oNewRow["ItemID"].ToString()));
                            itemRemarks.Add("");
                            itemvariants.Add("");
                        }
                    }
                }
                // order_Format picks the layouts. Formats 1, 2, 5, 6, 7 and 8 print an order slip
                // and then kitchen tickets. Format 3 prints table-routed tickets only, and format
                // 4 prints either a slip or kitchen tickets by POS type. Formats 9 and 12 print
                // kitchen tickets only, and any other value, including the 0 left when no POS row
                // was found, prints KitchenFormat10.
                if (format == 1)
                {
                    // Arguments match by position: this method's itemname (IDs) fills each
                    // layout's itemcode parameter, and its itemcode (descriptions) fills itemname,
                    // the list the layouts print. Return values are not checked, so a failed slip
                    // does not stop the kitchen tickets that follow.
                    OrderFormat1(posName, OrderNo, orderDate, time, UID, itemname, itemcode, itemrate, itemqty, ShowFlag, STW, posType, tbl, OrderFlag, remark, itemRemarks, Comp_Guest, printnobefore, printnoafter);
                    // KitchenFormat1 and KitchenFormat10 are the only layouts that receive pax,
                    // and they print it in the user row for POS types "0" and "3".
                    KitchenFormat1(posName, OrderNo, orderDate, time, UID, itemname, itemcode, itemrate, itemqty, ShowFlag, STW, posType, tbl, itemCost, OrderFlag, remark, itemRemarks, Comp_Guest, printnoafter, printnobefore, itemvariants, pax); ;
                }
                else if (format == 2)
                {
                    OrderFormat2(posName, OrderNo, orderDate, time, UID, itemname, itemcode, itemrate, itemqty, ShowFlag, STW, posType, tbl, OrderFlag, remark, itemRemarks, Comp_Guest, printnobefore, printnoafter);
                    // KitchenFormat2 gets poscode where the others get the NC guest text, because
                    // its printer lookup goes through the table's group for this POS.
                    KitchenFormat2(posName, OrderNo, orderDate, time, UID, itemname, itemcode, itemrate, itemqty, ShowFlag, STW, posType, tbl, itemCost, OrderFlag, remark, itemRemarks, poscode, printnoafter, printnobefore); ;
                }
                else if (format == 3)
                {
                    // Format 3 prints no order slip; TableFormat sends each kitchen's ticket to
                    // the printer set up for this table.
                    TableFormat(posName, OrderNo, orderDate, time, UID, itemname, itemcode, itemrate, itemqty, ShowFlag, STW, posType, tbl, itemCost, OrderFlag, remark, itemRemarks, Comp_Guest, printnobefore, printnoafter);
                }
                else if (format == 4)
                {
                    // POS types "2" and "4" get only the order slip, and every other type gets
                    // only kitchen tickets.
                    if (posType == "2" || posType == "4")
                        OrderFormat4(posName, OrderNo, orderDate, time, UID, itemname, itemcode, itemrate, itemqty, ShowFlag, STW, posType, tbl, OrderFlag, remark, itemRemarks, Comp_Guest, printnoafter, printnobefore);
                    else
                        KitchenFormat4(posName, OrderNo, orderDate, time, UID, itemname, itemcode, itemrate, itemqty, ShowFlag, STW, posType, tbl, itemCost, OrderFlag, remark, itemRemarks, Comp_Guest, printnoafter, printnobefore);

                }
                else if (format == 5)
                {
                    OrderFormat5(posName, OrderNo, orderDate, time, UID, itemname, itemcode, itemrate, itemqty, ShowFlag, STW, posType, tbl, OrderFlag, remark, itemRemarks, Comp_Guest, printnobefore, printnoafter);
                    KitchenFormat5(posName, OrderNo, orderDate, time, UID, itemname, itemcode, itemrate, itemqty, ShowFlag, STW, posType, tbl, itemCost, OrderFlag, remark, itemRemarks, Comp_Guest, printnoafter, printnobefore);
                }
                else if (format == 6)
                {
                    // Format 6 is the only one that receives billtyp.
                    OrderFormat6(posName, OrderNo, orderDate, time, UID, itemname, itemcode, itemrate, itemqty, ShowFlag, STW, posType, tbl, OrderFlag, remark, itemRemarks, Comp_Guest, billtyp, printnobefore, printnoafter);
                    KitchenFormat6(posName, OrderNo, orderDate, time, UID, itemname, itemcode, itemrate, itemqty, ShowFlag, STW, posType, tbl, itemCost, OrderFlag, remark, itemRemarks, Comp_Guest, printnoafter, printnobefore, billtyp);
                }
                else if (format == 7)
                {
                    OrderFormat7(posName, OrderNo, orderDate, time, UID, itemname, itemcode, itemrate, itemqty, ShowFlag, STW, posType, tbl, OrderFlag, remark, itemRemarks, Comp_Guest, printnobefore, printnoafter);
                    KitchenFormat7(posName, OrderNo, orderDate, time, UID, itemname, itemcode, itemrate, itemqty, ShowFlag, STW, posType, tbl, itemCost, OrderFlag, remark, itemRemarks, Comp_Guest, printnoafter, printnobefore);
                }
                else if (format == 8)
                {
                    // Format 8 is the only one that receives the guest name and phone.
                    OrderFormat8(posName, OrderNo, orderDate, time, UID, itemname, itemcode, itemrate, itemqty, ShowFlag, STW, posType, tbl, OrderFlag, remark, itemRemarks, Comp_Guest, GuestName, Phone, printnobefore, printnoafter);
                    KitchenFormat8(posName, OrderNo, orderDate, time, UID, itemname, itemcode, itemrate, itemqty, ShowFlag, STW, posType, tbl, itemCost, OrderFlag, remark, itemRemarks, Comp_Guest, printnoafter, printnobefore, GuestName, Phone);;
                }
                else if (format == 9)
                {
                    // Format 9 prints kitchen tickets with variants and no order slip.
                    KitchenFormat9(posName, OrderNo, orderDate, time, UID, itemname, itemcode, itemrate, itemqty, ShowFlag, STW, posType, tbl, itemCost, OrderFlag, remark, itemRemarks, Comp_Guest, printnoafter, printnobefore, itemvariants);
                }
                else if (format == 12)
                {
                    // Only this layout receives the tax table and each kitchen's discount and taxes,
                    // so it can print totals.
                    KitchenFormat12(posName, OrderNo, orderDate, time, UID, itemname, itemcode, itemrate, itemqty, ShowFlag, STW, posType, tbl, itemCost, OrderFlag, remark, itemRemarks, Comp_Guest, printnoafter, printnobefore, itemvariants, m_strTax, kitchenTotals);
                }
                else
                {
                    KitchenFormat10(posName, OrderNo, orderDate, time, UID, itemname, itemcode, itemrate, itemqty, ShowFlag, STW, posType, tbl, itemCost, OrderFlag, remark, itemRemarks, Comp_Guest, printnoafter, printnobefore, itemvariants, pax); ;
                }
                // True is returned even when a layout failed, because those failures are caught
                // and logged inside the layout.
                return true;
            }
            catch (Exception exp)
            {
                // Any exception before dispatch, such as a NULL in a converted column or a failed
                // query, is logged by message, and true is still returned with nothing printed.
                global.writelog(exp.Message);
                return true;
            }
        }

        /// <summary>
        /// Returns the printable name for one order line. The master Item_Desc is used unless
        /// Item_Open is true; in that case the POS_Item_Deviation row for this order, item, S_No
        /// and POS replaces it, and with no such row the master text stays. An item ID with no
        /// master row yields an empty string.
        /// </summary>
        private string finditemdesc(int itemid, string orderno, string sn, string posid)
        {
            string itemdesc = "";
            SqlDataAdapter itemAdap = new SqlDataAdapter("select Item_Desc,Item_Open from POS_Item_mst where ID=@itemid", global.conn);
            itemAdap.SelectCommand.Parameters.AddWithValue("@itemid", itemid.ToString());
            DataSet itemDataset = new DataSet();
            itemAdap.Fill(itemDataset, "tbl");
            foreach (DataRow oRow in itemDataset.Tables[0].Rows)
            {
                itemdesc = oRow["Item_Desc"].ToString();
                // A NULL Item_Open makes Convert.ToBoolean throw, and the exception reaches the
                // caller's catch.
                if (Convert.ToBoolean(oRow["Item_Open"]))
                {
                    SqlDataAdapter openAdap = new SqlDataAdapter("select Item_Desc from POS_Item_Deviation where Order_No=@orderno and ItemID=@itemid and S_No=@sno and POSID=@posid", global.conn);
                    openAdap.SelectCommand.Parameters.AddWithValue("@orderno", orderno ?? "");
                    openAdap.SelectCommand.Parameters.AddWithValue("@itemid", itemid.ToString());
                    openAdap.SelectCommand.Parameters.AddWithValue("@sno", sn ?? "");
                    openAdap.SelectCommand.Parameters.AddWithValue("@posid", posid ?? "");
                    DataSet oOpenSet = new DataSet();
                    openAdap.Fill(oOpenSet, "tblo");
                    // If several deviation rows match, the last one read supplies the name.
                    foreach (DataRow deviationRow in oOpenSet.Tables[0].Rows)
                    {
                        itemdesc = deviationRow["Item_Desc"].ToString();
                    }
                }
            }
            return itemdesc;
        }

        /// <summary>
        /// Sends a byte array to a named Windows printer through the spooler. It opens the printer,
        /// starts a RAW document and a page, writes the buffer, then ends the page, the document
        /// and the printer. Failures to open or start raise a Win32Exception built from the last
        /// Win32 error, after whatever was already acquired is released. Each layout calls this
        /// once per matching printer row, inside its try, so one failure stops that layout.
        /// </summary>
        internal static void Print(string printerName, byte[] document)
        {
            NativeMethods.DOC_INFO_1 docInfo = new NativeMethods.DOC_INFO_1();
            // RAW tells the spooler to pass the data through unrendered, so the escape sequences
            // reach the device as written.
            docInfo.pDataType = "RAW";
            docInfo.pDocName = "POS PRINT";

            IntPtr hPrinter = new IntPtr(0);
            // Normalize puts the name into Unicode normalization form C before it goes to the
            // spooler.
            if (NativeMethods.OpenPrinter(printerName.Normalize(), out hPrinter, IntPtr.Zero))
            {
                if (NativeMethods.StartDocPrinter(hPrinter, 1, docInfo))
                {
                    int bytesWritten;
                    byte[] bytes = document;
                    // WritePrinter takes a pointer, so the managed array is copied into unmanaged
                    // memory; the buffer is freed on the success path and on the page-failure
                    // path.
                    IntPtr unmanagedPointer = Marshal.AllocCoTaskMem(bytes.Length);
                    Marshal.Copy(bytes, 0, unmanagedPointer, bytes.Length);
                    if (NativeMethods.StartPagePrinter(hPrinter))
                    {
                        // The whole ticket goes out as one page in a single write; the count
                        // actually written comes back in bytesWritten.
                        NativeMethods.WritePrinter(hPrinter, unmanagedPointer, bytes.Length, out bytesWritten);
                        NativeMethods.EndPagePrinter(hPrinter);
                    }
                    else
                    {
                        // The error is taken before the buffer, document and printer are released.
                        Win32Exception error = new Win32Exception();
                        Marshal.FreeCoTaskMem(unmanagedPointer);
                        NativeMethods.EndDocPrinter(hPrinter);
                        NativeMethods.ClosePrinter(hPrinter);
                        throw error;
                    }
                    // Release runs in reverse order of acquisition: the buffer and the document
                    // here, then the printer handle after the block.
                    Marshal.FreeCoTaskMem(unmanagedPointer);
                    NativeMethods.EndDocPrinter(hPrinter);
                }
                else
                {
                    // StartDocPrinter failed, so no buffer exists yet and only the printer handle
                    // needs closing before the error is thrown.
                    Win32Exception error = new Win32Exception();
                    NativeMethods.ClosePrinter(hPrinter);
                    throw error;
                }
                NativeMethods.ClosePrinter(hPrinter);
            }
            else
            {
                // OpenPrinter failed and no handle was obtained, so nothing needs releasing.
                throw new Win32Exception();
            }
        }
        /// <summary>
        /// Maps a kitchen description back to its POS_KIT_MST ID, the KIT_CODE stored in
        /// POS_Printer. If several kitchens share the description, the last row's ID wins; with no
        /// match the result is empty, and the printer lookup then receives an empty code.
        /// </summary>
        private string findkitcode(string kitdesc)
        {
            string kitcode = "";
            SqlDataAdapter kitAdap = new SqlDataAdapter("select * from POS_KIT_MST where KIT_Desc=@kitdesc", global.conn);
            kitAdap.SelectCommand.Parameters.AddWithValue("@kitdesc", kitdesc ?? "");
            DataSet kitSet = new DataSet();
            kitAdap.Fill(kitSet);
            foreach (DataRow oRow in kitSet.Tables[0].Rows)
            {
                kitcode = oRow["ID"].ToString();
            }

            return kitcode;
        }

        /// <summary>
        /// Prints one kitchen ticket per distinct kitchen, with quantity before name, wrapped
        /// names, remarks and variants. The header shows Table for POS types "0" and "8", Room for
        /// "3", and a Server for "0" and "3". Each ticket holds only lines whose kitchen equals it.
        /// </summary>
        private bool KitchenFormat9(string posName, string OrderNo, string dt, string time, string uid, ArrayList itemcode,
            ArrayList itemname, ArrayList itemRate, ArrayList itemqty, bool ShowFlag, string Steward, string postype,
            string tbl, ArrayList itemKit, string OrderFlag, string orderRemark, ArrayList itemremark, string comptype,
            int lineafter, int linebefore, ArrayList itemvariants)
        {
            try
            {
                // Kitchens are kept in first-seen order, so lines in kitchens B, A, B give tickets
                // B and then A.
                ArrayList kitprinter = new ArrayList();
                foreach (string itemitem in itemKit)
                {
                    if (!(kitprinter.Contains(itemitem)))
                    {
                        kitprinter.Add(itemitem);
                    }
                }
                // orderr lives outside the loop and is reset per kitchen only when printing. With
                // ShowFlag set it keeps growing, so each kitchen's stream holds every ticket built
                // so far, and none is sent.
                var orderr = "";
                foreach (string kit in kitprinter)
                {
                    if (!ShowFlag)
                        orderr = "";
                    MemoryStream oMemory = new MemoryStream();
                    // Disposing the writer closes oMemory, but ToArray below still returns the
                    // written bytes, because a closed MemoryStream keeps its contents.
                    using (BinaryWriter oWriter = new BinaryWriter(oMemory))
                    {
                        orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(64).ToString();
                        orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(97).ToString() + Convert.ToChar(1).ToString();
                        // Prints linebefore + 1 blank rows; with Order_Before 2 that is 3.
                        for (int y = 0; y <= linebefore; y++)
                        {
                            orderr += "\n";
                        }
                        // Each known OrderFlag adds one banner, and any other value, such as an
                        // empty flag, adds none.
                        if (OrderFlag == "C")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "******************VOID*******************\n";
                        }
                        if (OrderFlag == "M")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "***************MODIFIED****************\n";
                        }
                        if (OrderFlag == "R")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "*************RUNNING TABLE************\n";
                        }
                        if (OrderFlag == "O")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "****************REPRINT***************\n";
                        }
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "Outlet : " + posName + "\n";
                        orderr += "Department : " + kit + "\n";
                        if (postype == "0" || postype == "8")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Table : " + tbl + "\n";
                        if (postype == "3")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Room : " + tbl + "\n";
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "KOT No             Date          Time     \n";
                        // Fixed columns of 19, 14 and 9 for order number, date and time match the
                        // heading; PadRight never truncates, so a longer value pushes the next
                        // column right.
                        orderr += OrderNo.PadRight(19) + dt.PadRight(14) + time.PadRight(9) + "\n";
                        if (postype == "0" || postype == "3")
                            orderr += "User ID  : " + uid.PadRight(12) + "Server : " + Steward.PadRight(10) + "\n";
                        else
                            orderr += "User ID  : " + uid.PadRight(12) + "\n";
                        if (orderRemark != "")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Remark  : " + orderRemark + "\n";
                        if (comptype !="") 
                            orderr += "NC Guest: " + comptype + "\n";

                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "------------------------------------------\n";
                        orderr += "Qty  Item Name                          \n";
                        orderr += "------------------------------------------\n";
                        // The whole list is scanned for each kitchen, and only this kitchen's
                        // lines are taken; since the kitchens are distinct, every line appears on
                        // exactly one ticket.
                        for (int j = 0; j <= itemname.Count - 1; j++)
                        {
                            if (kit == itemKit[j].ToString())
                            {
                                // Names up to 36 characters fit one row. A 40-character name
                                // prints its first 36 after the quantity and its last 4 on the
                                // next row.
                                if (itemname[j].ToString().Length <= 36)
                                    orderr += itemqty[j].ToString().PadRight(5) + itemname[j].ToString().PadRight(36) + "\n";
                                else
                                {
                                    orderr += itemqty[j].ToString().PadRight(5) + itemname[j].ToString().Substring(0, 36) + "\n";
                                    orderr += itemname[j].ToString().Substring(36).PadRight(40) + "\n";
                                }

                                if (itemremark[j].ToString() != "")
                                    orderr += "   **" + itemremark[j].ToString().PadRight(37) + "\n";

                                // Each variant prints on its own 40-wide row, and the trailing
                                // slash yields a final blank row.
                                if (itemvariants[j].ToString() != "")
                                {
                                    string[] volume = itemvariants[j].ToString().Split('/');
                                    foreach (string variant in volume)
                                    {
                                        orderr += variant.ToString().PadRight(40) + "\n";
                                    }
                                }    
                            }
                        }
                        orderr += "------------------------------------------\n";
                        // lineafter + 1 blank rows close the ticket before the final escape
                        // sequence.
                        for (int p = 0; p <= lineafter; p++)
                        {
                            orderr += "\n";
                        }
                        orderr += AsciiControlChars.Escape.ToString() + "i";
                        // Written as chars, so only the UTF-8 text goes to the printer, with no
                        // length prefix.
                        oWriter.Write(orderr.ToCharArray());
                        oWriter.Write((char)66);
                        oWriter.Write((char)3);
                        oWriter.Flush();
                    }
                    // With ShowFlag set the ticket is built but no printer is looked up.
                    if (!ShowFlag)
                    {
                        // Printer rows must have Flag 'K', this kitchen's ID and this machine's
                        // name. Each matching row gets its own copy, and with no row nothing
                        // prints for that kitchen.
                        SqlDataAdapter oPrinterAdap = new SqlDataAdapter("select * from POS_Printer where Flag='K' and KIT_CODE=@kitcode and MachineName=@machine", global.conn);
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@kitcode", findkitcode(kit));
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@machine", global.MachineName);
                        DataSet oPrinterSet = new DataSet();
                        oPrinterAdap.Fill(oPrinterSet);
                        foreach (DataRow oRow in oPrinterSet.Tables[0].Rows)
                        {
                            Print(oRow["Printer"].ToString(), oMemory.ToArray());
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including a spooler error on one printer, is logged and stops the
                // remaining kitchens. The result is false, and the caller ignores it.
                global.writelog(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Default kitchen layout for any order_Format without its own branch. It follows
        /// KitchenFormat9, but the Table or Room row is set off by rules, the user row carries pax
        /// for POS types "0" and "3", and wrapped names continue indented under the name column.
        /// </summary>
        private bool KitchenFormat10(string posName, string OrderNo, string dt, string time, string uid, ArrayList itemcode,
            ArrayList itemname, ArrayList itemRate, ArrayList itemqty, bool ShowFlag, string Steward, string postype,
            string tbl, ArrayList itemKit, string OrderFlag, string orderRemark, ArrayList itemremark, string comptype,
            int lineafter, int linebefore, ArrayList itemvariants,string pax)
        {
            try
            {
                ArrayList kitprinter = new ArrayList();
                foreach (string itemitem in itemKit)
                {
                    if (!(kitprinter.Contains(itemitem)))
                    {
                        kitprinter.Add(itemitem);
                    }
                }
                var orderr = "";
                // As in KitchenFormat9, a preview keeps appending every kitchen to the same
                // orderr, while printing resets it per kitchen.
                foreach (string kit in kitprinter)
                {
                    if (!ShowFlag)
                        orderr = "";
                    MemoryStream oMemory = new MemoryStream();
                    using (BinaryWriter oWriter = new BinaryWriter(oMemory))
                    {
                        orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(64).ToString();
                        orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(97).ToString() + Convert.ToChar(1).ToString();
                        for (int y = 0; y <= linebefore; y++)
                        {
                            orderr += "\n";
                        }
                        if (OrderFlag == "C")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "******************VOID*******************\n";
                        }
                        if (OrderFlag == "M")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "***************MODIFIED****************\n";
                        }
                        if (OrderFlag == "R")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "*************RUNNING TABLE************\n";
                        }
                        if (OrderFlag == "O")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "****************REPRINT***************\n";
                        }
                        // Outlet and Department are separate rows here, each with its own escape
                        // prefix, so the department row does not inherit the outlet's setting.
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Outlet : " + posName + "\n";
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "Department : " + kit + "\n";
                        orderr += "------------------------------------------\n";
                        if (postype == "0" || postype == "8")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(32).ToString() + "Table : " + tbl + "\n";
                        if (postype == "3")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(32).ToString() + "Room : " + tbl + "\n";
                        orderr += "------------------------------------------\n";
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "KOT No             Date          Time     \n";
                        orderr += OrderNo.PadRight(19) + dt.PadRight(14) + time.PadRight(9) + "\n";
                        if (postype == "0" || postype == "3")
                            orderr += "UID: " + uid.PadRight(12) + "Pax: " + pax.PadRight(3) + "Stw: " + Steward.PadRight(10) + "\n";
                        else
                            orderr += "User ID  : " + uid.PadRight(12) + "\n";
                        if (orderRemark != "")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Remark  : " + orderRemark + "\n";
                        if (comptype != "") orderr += "NC Guest: " + comptype + "\n";
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "------------------------------------------\n";
                        orderr += "Qty  Item Name                          \n";
                        orderr += "------------------------------------------\n";
                        for (int j = 0; j <= itemname.Count - 1; j++)
                        {
                            if (kit == itemKit[j].ToString())
                            {
                                if (itemname[j].ToString().Length <= 36)
                                    orderr += itemqty[j].ToString().PadRight(5) + itemname[j].ToString().PadRight(36) + "\n";
                                else
                                {
                                    // Continuation rows start with five spaces to line up under
                                    // the name column, so a 40-character name continues with its
                                    // last 4 characters after the indent.
                                    orderr += itemqty[j].ToString().PadRight(5) + itemname[j].ToString().Substring(0, 36) + "\n";
                                    orderr += "     " + itemname[j].ToString().Substring(36).PadRight(35) + "\n";
                                }
                                if (itemremark[j].ToString() != "")
                                    orderr += "   **" + itemremark[j].ToString().PadRight(37) + "\n";

                                // Variants print one per row as in the other variant layouts, with
                                // a blank row for the trailing slash.
                                if (itemvariants[j].ToString() != "")
                                {
                                    string[] volume = itemvariants[j].ToString().Split('/');
                                    foreach (string variant in volume)
                                    {
                                        orderr += variant.ToString().PadRight(40) + "\n";
                                    }
                                }
                            }
                        }
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "------------------------------------------\n";
                        for (int p = 0; p <= lineafter; p++)
                        {
                            orderr += "\n";
                        }
                        orderr += AsciiControlChars.Escape.ToString() + "i";
                        oWriter.Write(orderr.ToCharArray());
                        oWriter.Write((char)66);
                        oWriter.Write((char)3);
                        oWriter.Flush();
                    }
                    if (!ShowFlag)
                    {
                        // Kitchen printers are looked up by Flag 'K', the kitchen's ID and this
                        // machine, with one copy sent per matching row.
                        SqlDataAdapter oPrinterAdap = new SqlDataAdapter("select * from POS_Printer where Flag='K' and KIT_CODE=@kitcode and MachineName=@machine", global.conn);
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@kitcode", findkitcode(kit));
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@machine", global.MachineName);
                        DataSet oPrinterSet = new DataSet();
                        oPrinterAdap.Fill(oPrinterSet);
                        foreach (DataRow oRow in oPrinterSet.Tables[0].Rows)
                        {
                            Print(oRow["Printer"].ToString(), oMemory.ToArray());
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                global.writelog(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Kitchen ticket with amounts. Each kitchen's section shows a subtotal, that kitchen's
        /// discount, its every non-zero tax and a gross amount.
        /// </summary>
        private bool KitchenFormat12(string posName, string OrderNo, string dt, string time, string uid, ArrayList itemcode,
            ArrayList itemname, ArrayList itemRate, ArrayList itemqty, bool ShowFlag, string Steward, string postype,
            string tbl, ArrayList itemKit, string OrderFlag, string orderRemark, ArrayList itemremark, string comptype,
            int lineafter, int linebefore, ArrayList itemvariants, string[,] m_strtax, Hashtable kitchenTotals)
        {
            try
            {
                // Kitchens are taken in first-seen order, and each is also the key for its
                // discount and taxes in kitchenTotals.
                ArrayList kitprinter = new ArrayList();
                foreach (string itemitem in itemKit)
                {
                    if (!(kitprinter.Contains(itemitem)))
                    {
                        kitprinter.Add(itemitem);
                    }
                }
                // Shared across kitchens in preview as in the other kitchen layouts; the amounts
                // below are still computed per kitchen, because total is reset for each one.
                var orderr = "";
                foreach (string kit in kitprinter)
                {
                    if (!ShowFlag)
                        orderr = "";
                    MemoryStream oMemory = new MemoryStream();
                    using (BinaryWriter oWriter = new BinaryWriter(oMemory))
                    {
                        orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(64).ToString();
                        orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(97).ToString() + Convert.ToChar(1).ToString();
                        for (int y = 0; y <= linebefore; y++)
                        {
                            orderr += "\n";
                        }
                        if (OrderFlag == "C")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "******************VOID*******************\n";
                        }
                        if (OrderFlag == "M")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "***************MODIFIED****************\n";
                        }
                        if (OrderFlag == "R")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "*************RUNNING TABLE************\n";
                        }
                        if (OrderFlag == "O")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "****************REPRINT***************\n";
                        }
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Outlet : " + posName + "\n";
                        orderr += "Department : " + kit + "\n";
                        orderr += "------------------------------------------\n";
                        if (postype == "0" || postype == "8")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(32).ToString() + "Table : " + tbl + "\n";
                        if (postype == "3")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(32).ToString() + "Room : " + tbl + "\n";
                        orderr += "------------------------------------------\n";
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "KOT No             Date          Time     \n";
                        orderr += OrderNo.PadRight(19) + dt.PadRight(14) + time.PadRight(9) + "\n";
                        if (postype == "0" || postype == "3")
                            orderr += "User ID  : " + uid.PadRight(12) + "Server : " + Steward.PadRight(10) + "\n";
                        else
                            orderr += "User ID  : " + uid.PadRight(12) + "\n";
                        if (orderRemark != "")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Remark  : " + orderRemark + "\n";

                        if (comptype != "") orderr += "NC Guest: " + comptype + "\n";
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "------------------------------------------\n";
                        orderr += "Qty  Item Name                    Amount\n";
                        orderr += "------------------------------------------\n";
                        // total starts at zero for each kitchen and collects qty × rate of its
                        // lines; the discount and taxes are applied after the lines.
                        double total = 0;
                        for (int j = 0; j <= itemname.Count - 1; j++)
                        {
                            if (kit == itemKit[j].ToString())
                            {
                                // Names up to 25 characters share the row with a 10-wide amount,
                                // so qty 2 at rate 150 prints 300.00 right-aligned.
                                if (itemname[j].ToString().Length <= 25)
                                    orderr += itemqty[j].ToString().PadRight(5) + itemname[j].ToString().PadRight(25) + (Convert.ToDouble(itemqty[j]) * Convert.ToDouble(itemRate[j])).ToString("0.00").PadLeft(10) + "\n";
                                else
                                {
                                    // In the wrapped branch the quantity is right-aligned in 5
                                    // columns, and the name continues from character 25 on the
                                    // next row.
                                    orderr += itemqty[j].ToString().PadLeft(5) + itemname[j].ToString().Substring(0, 25) + (Convert.ToDouble(itemqty[j]) * Convert.ToDouble(itemRate[j])).ToString("0.00").PadLeft(10) + "\n";
                                    orderr += itemname[j].ToString().Substring(25).PadRight(40) + "\n";
                                }
                                // Each line of this kitchen adds qty × rate to total whether or
                                // not its name wrapped.
                                total += Convert.ToDouble(itemqty[j]) * Convert.ToDouble(itemRate[j]);
                                if (itemremark[j].ToString() != "")
                                    orderr += "   **" + itemremark[j].ToString().PadRight(37) + "\n";

                                if (itemvariants[j].ToString() != "")
                                {
                                    string[] volume = itemvariants[j].ToString().Split('/');
                                    foreach (string variant in volume)
                                    {
                                        orderr += variant.ToString().PadRight(40) + "\n";
                                    }
                                }
                            }
                        }
                        orderr += "------------------------------------------\n";
                        orderr += "Sub Total:" + total.ToString("0.00").PadLeft(30) + "\n";
                        // The discount and taxes are those of this kitchen's lines; a kitchen with only
                        // removed lines has none.
                        double[] kitchenTotal = (double[])kitchenTotals[kit] ?? new double[taxcount + 1];
                        // The discount prints only when it is non-zero, and it is taken off the
                        // running total.
                        if (kitchenTotal[0] != 0)
                        {
                            orderr += "Discount: " + kitchenTotal[0].ToString("0.00").PadLeft(30) + "\n";
                            total -= kitchenTotal[0];
                        }
                        // Example: a subtotal of 300.00, discount 30.00 and one tax of 13.50 give a
                        // gross of 283.50.
                        for (int i = 0; i <= taxcount - 1; i++)
                        {
                            // Taxes with a zero amount are not printed and add nothing.
                            if (kitchenTotal[i + 1] != 0)
                            {
                                total += kitchenTotal[i + 1];
                                // Tax names come from column 0 of the m_strtax parameter, the
                                // m_strTax table passed in, so slot i + 1 prints with the name of
                                // row i.
                                orderr += m_strtax[i, 0].ToString().PadRight(30) + kitchenTotal[i + 1].ToString("0.00").PadLeft(10) + "\n";
                            }
                        }
                        // The label is padded to 20 and the amount to 20 for a 40-column row; the
                        // value is subtotal minus discount plus the printed taxes.
                        orderr += "Gross Amount:".PadRight(20) + total.ToString("0.00").PadLeft(20) + "\n";
                        orderr += "------------------------------------------\n";
                        for (int p = 0; p <= lineafter; p++)
                        {
                            orderr += "\n";
                        }
                        orderr += AsciiControlChars.Escape.ToString() + "i";
                        oWriter.Write(orderr.ToCharArray());
                        oWriter.Write((char)66);
                        oWriter.Write((char)3);
                        oWriter.Flush();
                    }
                    // Amounts print in preview too, but only the printing path sends the ticket to
                    // the kitchen's printers.
                    if (!ShowFlag)
                    {
                        SqlDataAdapter oPrinterAdap = new SqlDataAdapter("select * from POS_Printer where Flag='K' and KIT_CODE=@kitcode and MachineName=@machine", global.conn);
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@kitcode", findkitcode(kit));
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@machine", global.MachineName);
                        DataSet oPrinterSet = new DataSet();
                        oPrinterAdap.Fill(oPrinterSet);
                        foreach (DataRow oRow in oPrinterSet.Tables[0].Rows)
                        {
                            Print(oRow["Printer"].ToString(), oMemory.ToArray());
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                global.writelog(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Kitchen tickets for format 8. They follow KitchenFormat9's flow, but the name comes
        /// first and the quantity is right-aligned after it. Guest name and phone follow the table
        /// row when present, and no variants are printed.
        /// </summary>
        private bool KitchenFormat8(string posName, string OrderNo, string dt, string time, string uid, ArrayList itemcode,
            ArrayList itemname, ArrayList itemRate, ArrayList itemqty, bool ShowFlag, string Steward, string postype, 
            string tbl, ArrayList itemKit, string OrderFlag, string orderRemark, ArrayList itemremark, string comptype, 
            int lineafter, int linebefore, string GuestName, string Phone)
        {
            try
            {
                ArrayList kitprinter = new ArrayList();
                foreach (string itemitem in itemKit)
                {
                    if (!(kitprinter.Contains(itemitem)))
                    {
                        kitprinter.Add(itemitem);
                    }
                }
                var orderr = "";
                // Kitchens are processed in first-seen order; in preview the text of every kitchen
                // accumulates in orderr.
                foreach (string kit in kitprinter)
                {
                    if (!ShowFlag)
                        orderr = "";
                    MemoryStream oMemory = new MemoryStream();
                    using (BinaryWriter oWriter = new BinaryWriter(oMemory))
                    {
                        orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(64).ToString();
                        orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(97).ToString() + Convert.ToChar(1).ToString();
                        for (int y = 0; y <= linebefore; y++)
                        {
                            orderr += "\n";
                        }
                        if (OrderFlag == "C")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "******************VOID*******************\n";
                        }
                        if (OrderFlag == "M")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "***************MODIFIED****************\n";
                        }
                        if (OrderFlag == "R")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "*************RUNNING TABLE************\n";
                        }
                        if (OrderFlag == "O")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "****************REPRINT***************\n";
                        }
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "Outlet : " + posName + "\n";
                        orderr += "Department : " + kit + "\n";
                        if (postype == "0" || postype == "8")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Table : " + tbl + "\n";
                        if (postype == "3")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Room : " + tbl + "\n";
                        // GuestName and Phone are empty unless the order had a Guest row, so these
                        // rows are skipped for walk-in orders.
                        if (GuestName != "")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "Guest Name: " + GuestName.PadRight(28) + "\n"; 
                        if (Phone != "")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "Guest Phone: " + Phone.PadRight(27) + "\n"; 
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "KOT No             Date          Time     \n";
                        orderr += OrderNo.PadRight(19) + dt.PadRight(14) + time.PadRight(9) + "\n";
                        if (postype == "0" || postype == "3")
                            orderr += "User ID  : " + uid.PadRight(12) + "Server : " + Steward.PadRight(10) + "\n";
                        else
                            orderr += "User ID  : " + uid.PadRight(12) + "\n";
                        if (orderRemark != "")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Remark  : " + orderRemark + "\n";

                        if (comptype !="") 
                            orderr += "NC Guest: " + comptype + "\n";

                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "------------------------------------------\n";
                        orderr += "Item Name                              Qty\n";
                        orderr += "------------------------------------------\n";
                        for (int j = 0; j <= itemname.Count - 1; j++)
                        {
                            if (kit == itemKit[j].ToString())
                            {
                                // Name in 36 columns, then quantity right-aligned in 5; a longer
                                // name continues on the next row from character 36.
                                if (itemname[j].ToString().Length <= 36)
                                    orderr += itemname[j].ToString().PadRight(36) + itemqty[j].ToString().PadLeft(5) + "\n";
                                else
                                {
                                    orderr += itemname[j].ToString().Substring(0, 36) + itemqty[j].ToString().PadLeft(5) + "\n";
                                    orderr += itemname[j].ToString().Substring(36).PadRight(40) + "\n";
                                }
                                if (itemremark[j].ToString() != "")
                                    orderr += "   **" + itemremark[j].ToString().PadRight(37) + "\n";
                            }
                        }
                        orderr += "------------------------------------------\n";
                        for (int p = 0; p <= lineafter; p++)
                        {
                            orderr += "\n";
                        }
                        orderr += AsciiControlChars.Escape.ToString() + "i";
                        oWriter.Write(orderr.ToCharArray());
                        oWriter.Write((char)66);
                        oWriter.Write((char)3);
                        oWriter.Flush();
                    }
                    // Only when printing are the kitchen's printers looked up and sent one copy
                    // each.
                    if (!ShowFlag)
                    {
                        SqlDataAdapter oPrinterAdap = new SqlDataAdapter("select * from POS_Printer where Flag='K' and KIT_CODE=@kitcode and MachineName=@machine", global.conn);
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@kitcode", findkitcode(kit));
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@machine", global.MachineName);
                        DataSet oPrinterSet = new DataSet();
                        oPrinterAdap.Fill(oPrinterSet);
                        foreach (DataRow oRow in oPrinterSet.Tables[0].Rows)
                        {
                            Print(oRow["Printer"].ToString(), oMemory.ToArray());
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                global.writelog(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Builds one order slip with every line of the order, not split by kitchen, and sends it
        /// to each Flag 'O' printer of this machine. Its banners carry no escape prefix, and the
        /// guest name and phone print when present. Five control characters are written straight to
        /// the stream ahead of the text.
        /// </summary>
        private bool OrderFormat8(string posName, string OrderNo, string dt, string time, string uid, ArrayList itemcode,
            ArrayList itemname, ArrayList itemRate, ArrayList itemqty, bool ShowFlag, string Steward, string postype,
            string tbl, string OrderFlag, string orderRemark, ArrayList itemremark, string comptype, string GuestName, 
            string Phone, int linebefore, int lineafter)
        {
            try
            {
                var orderr = "";
                MemoryStream oMemory = new MemoryStream();
                using (BinaryWriter oWriter = new BinaryWriter(oMemory))
                {
                    // These five characters precede the text. The '3' written as a char produces
                    // the same byte as the (char)51 used by the other slips, so all the order
                    // slips begin with the same prefix.
                    oWriter.Write((char)27);
                    oWriter.Write((char)64);
                    oWriter.Write((char)27);
                    oWriter.Write('3');
                    oWriter.Write((char)24);
                    orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(64).ToString();
                    orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(97).ToString() + Convert.ToChar(1).ToString();
                    for (int y = 0; y <= linebefore; y++)
                    {
                        orderr += "\n";
                    }
                    if (OrderFlag == "C")
                    {
                        orderr += "******************VOID*******************\n";
                    }
                    if (OrderFlag == "M")
                    {
                        orderr += "***************MODIFIED****************\n";
                    }
                    if (OrderFlag == "R")
                    {
                        orderr += "*************RUNNING TABLE************\n";
                    }
                    if (OrderFlag == "O")
                    {
                        orderr += "****************REPRINT***************\n";
                    }
                    orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Outlet : " + posName + "\n";
                    if (postype == "0" || postype == "8")
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Table : " + tbl + "\n";
                    if (postype == "3")
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Room : " + tbl + "\n";
                    if (GuestName != "")
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "Guest Name: " + GuestName.PadRight(28) + "\n";
                    if (Phone != "")
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "Guest Phone: " + Phone.PadRight(27) + "\n";
                    orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "KOT No           Date          Time     \n";
                    orderr += OrderNo.PadRight(19) + dt.PadRight(14) + time.PadRight(9) + "\n";
                    // Only POS type "0" shows the server on this slip, while the format 8 kitchen
                    // tickets also show it for "3".
                    if (postype == "0")
                        orderr += "User ID  : " + uid.PadRight(12) + "Server : " + Steward.PadRight(10) + "\n";
                    else
                        orderr += "User ID  : " + uid.PadRight(12) + "\n";
                    if (orderRemark != "")
                        orderr += "Remark  : " + orderRemark + "\n";

                    if (comptype !="") 
                        orderr += "NC Guest: " + comptype + "\n";

                    orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "------------------------------------------\n";
                    orderr += "Item Name                              Qty\n";
                    orderr += "------------------------------------------\n";
                    // Every line prints whatever its kitchen; names are padded to 36 but not cut,
                    // so a longer name pushes the quantity right.
                    for (int j = 0; j <= itemname.Count - 1; j++)
                    {
                        orderr += itemname[j].ToString().PadRight(36) + itemqty[j].ToString().PadLeft(5) + "\n";
                        // Slip remarks use the "##" prefix, while this format's kitchen tickets
                        // use "**".
                        if (itemremark[j].ToString() != "")
                            orderr += "   ##" + itemremark[j].ToString().PadRight(37) + "\n";
                    }
                    orderr += "------------------------------------------\n";
                    for (int p = 0; p <= lineafter; p++)
                    {
                        orderr += "\n";
                    }
                    orderr += AsciiControlChars.Escape.ToString() + "i";
                    oWriter.Write(orderr.ToCharArray());
                    oWriter.Write((char)66);
                    oWriter.Write((char)3);
                    oWriter.Flush();
                }
                if (!ShowFlag)
                {
                    // Order slips go to every Flag 'O' printer of this machine, with no kitchen or
                    // table condition.
                    SqlDataAdapter oPrinterAdap = new SqlDataAdapter("select * from POS_Printer where Flag='O' and MachineName=@machine", global.conn);
                    oPrinterAdap.SelectCommand.Parameters.AddWithValue("@machine", global.MachineName);
                    DataSet oPrinterSet = new DataSet();
                    oPrinterAdap.Fill(oPrinterSet);
                    foreach (DataRow oRow in oPrinterSet.Tables[0].Rows)
                    {
                        Print(oRow["Printer"].ToString(), oMemory.ToArray());
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // A failure here is logged and returns false, and PrintOrder still goes on to the
                // kitchen tickets.
                global.writelog(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Kitchen tickets for format 6. They print DINE IN or PACKING from billtyp and have no
        /// Outlet row. For POS types "2", "4" and "5" a token number with its own date and time row
        /// replaces the KOT heading. Names wrap at 36 and remarks use "**".
        /// </summary>
        private bool KitchenFormat6(string posName, string OrderNo, string dt, string time, string uid, ArrayList itemcode,
            ArrayList itemname, ArrayList itemRate, ArrayList itemqty, bool ShowFlag, string Steward, string postype, 
            string tbl, ArrayList itemKit, string OrderFlag, string orderRemark, ArrayList itemremark, string comptype, 
            int lineafter, int linebefore, string billtyp)
        {
            try
            {
                ArrayList kitprinter = new ArrayList();
                foreach (string itemitem in itemKit)
                {
                    if (!(kitprinter.Contains(itemitem)))
                    {
                        kitprinter.Add(itemitem);
                    }
                }
                var orderr = "";
                // Kitchens come in first-seen order, and a preview accumulates them in orderr as
                // in the other kitchen layouts.
                foreach (string kit in kitprinter)
                {
                    if (!ShowFlag)
                        orderr = "";
                    MemoryStream oMemory = new MemoryStream();
                    using (BinaryWriter oWriter = new BinaryWriter(oMemory))
                    {
                        orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(64).ToString();
                        orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(97).ToString() + Convert.ToChar(1).ToString();
                        for (int y = 0; y <= linebefore; y++)
                        {
                            orderr += "\n";
                        }
                        if (OrderFlag == "C")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "******************VOID*******************\n";
                        }
                        if (OrderFlag == "M")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "***************MODIFIED****************\n";
                        }
                        if (OrderFlag == "R")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "*************RUNNING TABLE************\n";
                        }
                        if (OrderFlag == "O")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "****************REPRINT***************\n";
                        }
                        // In preview the label has no escape prefix, and when printing it has one.
                        // billtyp "D" gives DINE IN, and the default "P" or any other value gives
                        // PACKING.
                        if (ShowFlag)
                        {
                            if (billtyp == "D")
                                orderr += "DINE IN\n";
                            else
                                orderr += "PACKING\n";
                        }
                        else
                        {
                            if (billtyp == "D")
                                orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(32).ToString() + "DINE IN\n";
                            else
                                orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(32).ToString() + "PACKING\n";
                        }
                        orderr += "Department : " + kit + "\n";
                        if (postype == "0" || postype == "8")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Table : " + tbl + "\n";
                        if (postype == "3")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Room : " + tbl + "\n";
                        // For these POS types the token number sits between two blank rows; for
                        // example, type "4" with order 57 prints "Token No : 57".
                        if (postype == "2" || postype == "4" || postype == "5")
                        {
                            orderr += "\n";
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Token No : " + OrderNo + "\n";
                            orderr += "\n";
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "Date: " + dt.PadRight(14) + "Time: " + time.PadRight(14) + "\n";
                        }
                        else
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "KOT No             Date          Time     \n";
                            orderr += OrderNo.PadRight(19) + dt.PadRight(14) + time.PadRight(9) + "\n";
                        }
                        if (postype == "0" || postype == "3")
                            orderr += "User ID  : " + uid.PadRight(12) + "Server : " + Steward.PadRight(10) + "\n";
                        else
                            orderr += "User ID  : " + uid.PadRight(12) + "\n";
                        if (orderRemark != "")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Remark  : " + orderRemark + "\n";

                        if (comptype !="") 
                            orderr += "NC Guest: " + comptype + "\n";

                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "------------------------------------------\n";
                        orderr += "Item Name                              Qty\n";
                        orderr += "------------------------------------------\n";
                        for (int j = 0; j <= itemname.Count - 1; j++)
                        {
                            if (kit == itemKit[j].ToString())
                            {
                                // Name in 36 columns and quantity right-aligned in 5; longer names
                                // continue on a 40-wide row.
                                if (itemname[j].ToString().Length <= 36)
                                    orderr += itemname[j].ToString().PadRight(36) + itemqty[j].ToString().PadLeft(5) + "\n";
                                else
                                {
                                    orderr += itemname[j].ToString().Substring(0, 36) + itemqty[j].ToString().PadLeft(5) + "\n";
                                    orderr += itemname[j].ToString().Substring(36).PadRight(40) + "\n";
                                }
                                if (itemremark[j].ToString() != "")
                                    orderr += "   **" + itemremark[j].ToString().PadRight(37) + "\n";
                            }
                        }
                        orderr += "------------------------------------------\n";
                        for (int p = 0; p <= lineafter; p++)
                        {
                            orderr += "\n";
                        }
                        orderr += AsciiControlChars.Escape.ToString() + "i";
                        oWriter.Write(orderr.ToCharArray());
                        oWriter.Write((char)66);
                        oWriter.Write((char)3);
                        oWriter.Flush();
                    }
                    // Only the printing path looks up this kitchen's Flag 'K' printers for this
                    // machine.
                    if (!ShowFlag)
                    {
                        SqlDataAdapter oPrinterAdap = new SqlDataAdapter("select * from POS_Printer where Flag='K' and KIT_CODE=@kitcode and MachineName=@machine", global.conn);
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@kitcode", findkitcode(kit));
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@machine", global.MachineName);
                        DataSet oPrinterSet = new DataSet();
                        oPrinterAdap.Fill(oPrinterSet);
                        foreach (DataRow oRow in oPrinterSet.Tables[0].Rows)
                        {
                            Print(oRow["Printer"].ToString(), oMemory.ToArray());
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                global.writelog(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Order slip for format 6 with every line of the order. It prints DINE IN or PACKING from
        /// billtyp, the token number for POS types "2", "4" and "5", and the usual KOT heading for
        /// other types. It goes to this machine's Flag 'O' printers.
        /// </summary>
        private bool OrderFormat6(string posName, string OrderNo, string dt, string time, string uid, ArrayList itemcode,
                        ArrayList itemname, ArrayList itemRate, ArrayList itemqty, bool ShowFlag, string Steward, string postype, 
                        string tbl, string OrderFlag, string orderRemark, ArrayList itemremark, string comptype, string billtyp, 
                        int linebefore, int lineafter)
        {
            try
            {
                var orderr = "";
                MemoryStream oMemory = new MemoryStream();
                using (BinaryWriter oWriter = new BinaryWriter(oMemory))
                {
                    oWriter.Write((char)27);
                    oWriter.Write((char)64);
                    oWriter.Write((char)27);
                    oWriter.Write('3');
                    oWriter.Write((char)24);
                    orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(64).ToString();
                    orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(97).ToString() + Convert.ToChar(1).ToString();
                    for (int y = 0; y <= linebefore; y++)
                    {
                        orderr += "\n";
                    }
                    if (OrderFlag == "C")
                    {
                        orderr += "******************VOID*******************\n";
                    }
                    if (OrderFlag == "M")
                    {
                        orderr += "***************MODIFIED****************\n";
                    }
                    if (OrderFlag == "R")
                    {
                        orderr += "*************RUNNING TABLE************\n";
                    }
                    if (OrderFlag == "O")
                    {
                        orderr += "****************REPRINT***************\n";
                    }
                    // As on the kitchen ticket, the preview label has no escape prefix, and
                    // anything but "D" prints PACKING.
                    if (ShowFlag)
                    {
                        if (billtyp == "D")
                            orderr += "DINE IN\n";
                        else
                            orderr += "PACKING\n";
                    }
                    else
                    {
                        if (billtyp == "D")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(32).ToString() + "DINE IN\n";
                        else
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(32).ToString() + "PACKING\n";
                    }
                    if (postype == "0" || postype == "8")
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Table : " + tbl + "\n";
                    if (postype == "3")
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Room : " + tbl + "\n";
                    if (postype == "2" || postype == "4" || postype == "5")
                    {
                        orderr += "\n";
                        // The token row has no newline of its own, and the next statement ends it,
                        // so the slip has a blank row before the token but none after it, unlike
                        // KitchenFormat6.
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Token No.:" + OrderNo;
                        orderr += "\n";
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "Date: " + dt.PadRight(14) + "Time:" + time.PadRight(15) + "\n";
                    }
                    else
                    {
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "KOT No           Date          Time     \n";
                        orderr += OrderNo.PadRight(19) + dt.PadRight(14) + time.PadRight(9) + "\n";
                    }
                    // Only POS type "0" gets the server column, and other types show the user ID
                    // alone.
                    if (postype == "0")
                        orderr += "User ID  : " + uid.PadRight(12) + "Server : " + Steward.PadRight(10) + "\n";
                    else
                        orderr += "User ID  : " + uid.PadRight(12) + "\n";
                    if (orderRemark != "")
                        orderr += "Remark  : " + orderRemark + "\n";

                    if (comptype != "") 
                        orderr += "NC Guest: " + comptype + "\n";

                    orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "------------------------------------------\n";
                    orderr += "Item Name                              Qty\n";
                    orderr += "------------------------------------------\n";
                    // Every line prints in order with name in 36 and quantity in 5; remarks follow
                    // with "##".
                    for (int j = 0; j <= itemname.Count - 1; j++)
                    {
                        orderr += itemname[j].ToString().PadRight(36) + itemqty[j].ToString().PadLeft(5) + "\n";
                        if (itemremark[j].ToString() != "")
                            orderr += "   ##" + itemremark[j].ToString().PadRight(37) + "\n";
                    }
                    orderr += "------------------------------------------\n";
                    for (int p = 0; p <= lineafter; p++)
                    {
                        orderr += "\n";
                    }
                    orderr += AsciiControlChars.Escape.ToString() + "i";
                    oWriter.Write(orderr.ToCharArray());
                    oWriter.Write((char)66);
                    oWriter.Write((char)3);
                    oWriter.Flush();
                }
                // Only the printing path sends the slip, to each Flag 'O' printer of this machine.
                if (!ShowFlag)
                {
                    SqlDataAdapter oPrinterAdap = new SqlDataAdapter("select * from POS_Printer where Flag='O' and MachineName=@machine", global.conn);
                    oPrinterAdap.SelectCommand.Parameters.AddWithValue("@machine", global.MachineName);
                    DataSet oPrinterSet = new DataSet();
                    oPrinterAdap.Fill(oPrinterSet);
                    foreach (DataRow oRow in oPrinterSet.Tables[0].Rows)
                    {
                        Print(oRow["Printer"].ToString(), oMemory.ToArray());
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                global.writelog(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Kitchen tickets for format 5. Name comes first, the quantity is right-aligned in 5, and
        /// names wrap at 36. Remarks print with "**", and no variants are printed. The KOT heading
        /// and the item rule carry the same escape prefix as the banners.
        /// </summary>
        private bool KitchenFormat5(string posName, string OrderNo, string dt, string time, string uid, ArrayList itemcode, 
            ArrayList itemname, ArrayList itemRate, ArrayList itemqty, bool ShowFlag, string Steward, string postype,
            string tbl, ArrayList itemKit, string OrderFlag, string orderRemark, ArrayList itemremark, string comptype, 
            int lineafter, int linebefore)
        {
            try
            {
                ArrayList kitprinter = new ArrayList();
                foreach (string itemitem in itemKit)
                {
                    if (!(kitprinter.Contains(itemitem)))
                    {
                        kitprinter.Add(itemitem);
                    }
                }
                var orderr = "";
                // Kitchens are processed in first-seen order; orderr is reset per kitchen only
                // when printing.
                foreach (string kit in kitprinter)
                {
                    if (!ShowFlag)
                        orderr = "";
                    MemoryStream oMemory = new MemoryStream();
                    using (BinaryWriter oWriter = new BinaryWriter(oMemory))
                    {
                        orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(64).ToString();
                        orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(97).ToString() + Convert.ToChar(1).ToString();
                        for (int y = 0; y <= linebefore; y++)
                        {
                            orderr += "\n";
                        }
                        if (OrderFlag == "C")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "******************VOID*******************\n";
                        }
                        if (OrderFlag == "M")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "***************MODIFIED****************\n";
                        }
                        if (OrderFlag == "R")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "*************RUNNING TABLE************\n";
                        }
                        if (OrderFlag == "O")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "****************REPRINT***************\n";
                        }
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Outlet : " + posName + "\n";
                        orderr += "Department : " + kit + "\n";
                        if (postype == "0" || postype == "8")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Table : " + tbl + "\n";
                        if (postype == "3")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Room : " + tbl + "\n";
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "KOT No             Date          Time     \n";
                        orderr += OrderNo.PadRight(19) + dt.PadRight(14) + time.PadRight(9) + "\n";
                        // POS types "0" and "3" show the server, and other types show the user ID
                        // alone.
                        if (postype == "0" || postype == "3")
                            orderr += "User ID  : " + uid.PadRight(12) + "Server : " + Steward.PadRight(10) + "\n";
                        else
                            orderr += "User ID  : " + uid.PadRight(12) + "\n";
                        if (orderRemark != "")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Remark  : " + orderRemark + "\n";

                        if (comptype != "") 
                            orderr += "NC Guest: " + comptype + "\n";

                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "------------------------------------------\n";
                        orderr += "Item Name                              Qty\n";
                        orderr += "------------------------------------------\n";
                        for (int j = 0; j <= itemname.Count - 1; j++)
                        {
                            if (kit == itemKit[j].ToString())
                            {
                                // A 40-character name prints its first 36 with the quantity and
                                // its last 4 on a 40-wide row below.
                                if (itemname[j].ToString().Length <= 36)
                                    orderr += itemname[j].ToString().PadRight(36) + itemqty[j].ToString().PadLeft(5) + "\n";
                                else
                                {
                                    orderr += itemname[j].ToString().Substring(0, 36) + itemqty[j].ToString().PadLeft(5) + "\n";
                                    orderr += itemname[j].ToString().Substring(36).PadRight(40) + "\n";
                                }
                                if (itemremark[j].ToString() != "")
                                    orderr += "   **" + itemremark[j].ToString().PadRight(37) + "\n";
                            }
                        }
                        orderr += "------------------------------------------\n";
                        for (int p = 0; p <= lineafter; p++)
                        {
                            orderr += "\n";
                        }
                        orderr += AsciiControlChars.Escape.ToString() + "i";
                        oWriter.Write(orderr.ToCharArray());
                        oWriter.Write((char)66);
                        oWriter.Write((char)3);
                        oWriter.Flush();
                    }
                    // Each matching Flag 'K' printer for this kitchen and machine gets a copy, and
                    // with none the ticket goes nowhere.
                    if (!ShowFlag)
                    {
                        SqlDataAdapter oPrinterAdap = new SqlDataAdapter("select * from POS_Printer where Flag='K' and KIT_CODE=@kitcode and MachineName=@machine", global.conn);
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@kitcode", findkitcode(kit));
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@machine", global.MachineName);
                        DataSet oPrinterSet = new DataSet();
                        oPrinterAdap.Fill(oPrinterSet);
                        foreach (DataRow oRow in oPrinterSet.Tables[0].Rows)
                        {
                            Print(oRow["Printer"].ToString(), oMemory.ToArray());
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                global.writelog(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Order slip for format 5 with every line of the order. It shows Table for POS types "0"
        /// and "8", has no Room row, and adds the server for type "0". It goes to this machine's
        /// Flag 'O' printers.
        /// </summary>
        private bool OrderFormat5(string posName, string OrderNo, string dt, string time, string uid, ArrayList itemcode, 
            ArrayList itemname, ArrayList itemRate, ArrayList itemqty, bool ShowFlag, string Steward, string postype, 
            string tbl, string OrderFlag, string orderRemark, ArrayList itemremark, string comptype, int linebefore, int lineafter)
        {
            try
            {
                var orderr = "";
                MemoryStream oMemory = new MemoryStream();
                using (BinaryWriter oWriter = new BinaryWriter(oMemory))
                {
                    // The same five-character prefix as the other order slips is written ahead of
                    // the text.
                    oWriter.Write((char)27);
                    oWriter.Write((char)64);
                    oWriter.Write((char)27);
                    oWriter.Write('3');
                    oWriter.Write((char)24);
                    orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(64).ToString();
                    orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(97).ToString() + Convert.ToChar(1).ToString();
                    for (int y = 0; y <= linebefore; y++)
                    {
                        orderr += "\n";
                    }
                    if (OrderFlag == "C")
                    {
                        orderr += "******************VOID*******************\n";
                    }
                    if (OrderFlag == "M")
                    {
                        orderr += "***************MODIFIED****************\n";
                    }
                    if (OrderFlag == "R")
                    {
                        orderr += "*************RUNNING TABLE************\n";
                    }
                    if (OrderFlag == "O")
                    {
                        orderr += "****************REPRINT***************\n";
                    }
                    orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Outlet : " + posName + "\n";
                    if (postype == "0" || postype == "8")
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Table : " + tbl + "\n";
                    orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "KOT No           Date          Time     \n";
                    orderr += OrderNo.PadRight(19) + dt.PadRight(14) + time.PadRight(9) + "\n";
                    if (postype == "0")
                        orderr += "User ID  : " + uid.PadRight(12) + "Server : " + Steward.PadRight(10) + "\n";
                    else
                        orderr += "User ID  : " + uid.PadRight(12) + "\n";
                    if (orderRemark != "")
                        orderr += "Remark  : " + orderRemark + "\n";
                    if (comptype != "") 
                        orderr += "NC Guest: " + comptype + "\n";
                    orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "------------------------------------------\n";
                    orderr += "Item Name                              Qty\n";
                    orderr += "------------------------------------------\n";
                    // Names are padded to 36 and not cut, and remarks follow on their own row with
                    // "##".
                    for (int j = 0; j <= itemname.Count - 1; j++)
                    {
                        orderr += itemname[j].ToString().PadRight(36) + itemqty[j].ToString().PadLeft(5) + "\n";
                        if (itemremark[j].ToString() != "")
                            orderr += "   ##" + itemremark[j].ToString().PadRight(37) + "\n";
                    }
                    orderr += "------------------------------------------\n";
                    for (int p = 0; p <= lineafter; p++)
                    {
                        orderr += "\n";
                    }
                    orderr += AsciiControlChars.Escape.ToString() + "i";
                    oWriter.Write(orderr.ToCharArray());
                    oWriter.Write((char)66);
                    oWriter.Write((char)3);
                    oWriter.Flush();
                }
                // Only the printing path sends the slip, to each Flag 'O' printer of this machine.
                if (!ShowFlag)
                {
                    SqlDataAdapter oPrinterAdap = new SqlDataAdapter("select * from POS_Printer where Flag='O' and MachineName=@machine", global.conn);
                    oPrinterAdap.SelectCommand.Parameters.AddWithValue("@machine", global.MachineName);
                    DataSet oPrinterSet = new DataSet();
                    oPrinterAdap.Fill(oPrinterSet);
                    foreach (DataRow oRow in oPrinterSet.Tables[0].Rows)
                    {
                        Print(oRow["Printer"].ToString(), oMemory.ToArray());
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                global.writelog(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Narrow order slip for format 4, used when the POS type is "2" or "4". The rules are 33
        /// characters wide, names are padded to 29 and quantities to 3, and the header reads "POS"
        /// and "Order No". It goes to Flag 'O' printers.
        /// </summary>
        private bool OrderFormat4(string posName, string OrderNo, string dt, string time, string uid, ArrayList itemcode, 
            ArrayList itemname, ArrayList itemRate, ArrayList itemqty, bool ShowFlag, string Steward, string postype, 
            string tbl, string OrderFlag, string orderRemark, ArrayList itemremark, string comptype, int lineafter, int linebefore)
        {
            try
            {
                var orderr = "";
                MemoryStream oMemory = new MemoryStream();
                using (BinaryWriter oWriter = new BinaryWriter(oMemory))
                {
                    oWriter.Write((char)27);
                    oWriter.Write((char)64);
                    oWriter.Write((char)27);
                    oWriter.Write('3');
                    oWriter.Write((char)24);
                    orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(64).ToString();
                    orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(97).ToString() + Convert.ToChar(1).ToString();
                    // The blank lines before the slip use linebefore, which the caller passes as
                    // Order_Before.
                    for (int y = 0; y <= linebefore; y++)
                    {
                        orderr += "\n";
                    }
                    if (OrderFlag == "C")
                    {
                        orderr += "**********VOID**************\n";
                    }
                    if (OrderFlag == "M")
                    {
                        orderr += "***********MODIFIED*************\n";
                    }
                    if (OrderFlag == "R")
                    {
                        orderr += "***********RUNNING TABLE**********\n";
                    }
                    if (OrderFlag == "O")
                    {
                        orderr += "***********REPRINT***********\n";
                    }
                    orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "POS : " + posName + "\n";
                    if (postype == "0" || postype == "8")
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Table : " + tbl + "\n";
                    orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "Order No   Date       Time     \n";
                    orderr += OrderNo.PadRight(19) + dt.PadRight(14) + time.PadRight(9) + "\n";
                    // For POS type "0" the user ID and the server each get 8 columns; other types
                    // get the user ID in 12.
                    if (postype == "0")
                        orderr += "User ID: " + uid.PadRight(8) + "Server: " + Steward.PadRight(8) + "\n";
                    else
                        orderr += "User ID: " + uid.PadRight(12) + "\n";
                    if (orderRemark != "")
                        orderr += "Remark  : " + orderRemark + "\n";
                    if (comptype != "") orderr += "NC Guest: " + comptype + "\n";
                    orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "---------------------------------\n";
                    orderr += "Item Name                              Qty\n";
                    orderr += "---------------------------------\n";
                    for (int j = 0; j <= itemname.Count - 1; j++)
                    {
                        // Names are padded to 29 but not cut, so a 35-character name pushes its
                        // quantity 6 columns to the right.
                        orderr += itemname[j].ToString().PadRight(29) + itemqty[j].ToString().PadLeft(3) + "\n";
                        if (itemremark[j].ToString() != "")
                            orderr += "   ##" + itemremark[j].ToString().PadRight(32) + "\n";
                    }
                    orderr += "---------------------------------\n";
                    for (int p = 0; p <= lineafter; p++)
                    {
                        orderr += "\n";
                    }
                    orderr += AsciiControlChars.Escape.ToString() + "i";
                    oWriter.Write(orderr.ToCharArray());
                    oWriter.Write((char)66);
                    oWriter.Write((char)3);
                    oWriter.Flush();
                }
                // Only the printing path sends the slip, to each Flag 'O' printer of this machine.
                if (!ShowFlag)
                {
                    SqlDataAdapter oPrinterAdap = new SqlDataAdapter("select * from POS_Printer where Flag='O' and MachineName=@machine", global.conn);
                    oPrinterAdap.SelectCommand.Parameters.AddWithValue("@machine", global.MachineName);
                    DataSet oPrinterSet = new DataSet();
                    oPrinterAdap.Fill(oPrinterSet);
                    foreach (DataRow oRow in oPrinterSet.Tables[0].Rows)
                    {
                        Print(oRow["Printer"].ToString(), oMemory.ToArray());
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                global.writelog(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Narrow kitchen tickets for format 4 when the POS type is neither "2" nor "4". The rules
        /// are 31 characters wide and names wrap at 28. orderr is declared inside the loop, so
        /// every ticket starts empty, preview or not.
        /// </summary>
        private bool KitchenFormat4(string posName, string OrderNo, string dt, string time, string uid, ArrayList itemcode,
            ArrayList itemname, ArrayList itemRate, ArrayList itemqty, bool ShowFlag, string Steward, string postype, 
            string tbl, ArrayList itemKit, string OrderFlag, string orderRemark, ArrayList itemremark, string comptype, 
            int lineafter, int linebefore)
        {
            try
            {
                ArrayList kitprinter = new ArrayList();
                foreach (string itemitem in itemKit)
                {
                    if (!(kitprinter.Contains(itemitem)))
                    {
                        kitprinter.Add(itemitem);
                    }
                }
                foreach (string kit in kitprinter)
                {
                    string orderr = "";
                    MemoryStream oMemory = new MemoryStream();
                    using (BinaryWriter oWriter = new BinaryWriter(oMemory))
                    {
                        // The two leading escape sequences are each followed by a newline, which
                        // adds two rows before the linebefore + 1 blank rows.
                        orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(64).ToString() + "\n";
                        orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(97).ToString() + Convert.ToChar(1).ToString() + "\n";
                        for (int p = 0; p <= linebefore; p++)
                        {
                            orderr += "\n";
                        }
                        if (OrderFlag == "C")
                        {
                            orderr += "**********VOID**********\n";
                        }
                        if (OrderFlag == "M")
                        {
                            orderr += "**********MODIFIED**********\n";
                        }
                        if (OrderFlag == "R")
                        {
                            orderr += "*********RUNNING TABLE*********\n";
                        }
                        if (OrderFlag == "O")
                        {
                            orderr += "**********REPRINT**********\n";
                        }
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Outlet : " + posName + "\n";
                        orderr += "Department : " + kit + "\n";
                        if (postype == "0" || postype == "8")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Table : " + tbl + "\n";
                        if (postype == "3")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Room : " + tbl + "\n";
                        // The heading is sized for narrow columns of 12, 11 and 8, which the
                        // values below use too.
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "KOT No      Date       " + "Time".PadRight(8) + "\n";
                        orderr += OrderNo.PadRight(12) + dt.PadRight(11) + time.PadRight(8) + "\n";
                        if (postype == "0" || postype == "3")
                            orderr += "User ID: " + uid.PadRight(8) + "Server: " + Steward.PadRight(8) + "\n";
                        else
                            orderr += "User ID : " + uid.PadRight(10) + "\n";
                        if (orderRemark != "")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Remark  : " + orderRemark + "\n";

                        if (comptype != "") orderr += "NC Guest: " + comptype + "\n";

                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "-------------------------------\n";
                        orderr += "Item Name                    Qty\n";
                        orderr += "-------------------------------\n";
                        for (int j = 0; j <= itemname.Count - 1; j++)
                        {
                            if (kit == itemKit[j].ToString())
                            {
                                // Names over 29 characters print their first 28 with the quantity
                                // and the rest on the next row, so a 32-character name leaves 4
                                // characters for the second row; a name of exactly 29 characters
                                // fits on one row.
                                if (itemname[j].ToString().Length > 29)
                                {
                                    orderr += itemname[j].ToString().Substring(0, 28) + itemqty[j].ToString().PadLeft(3) + "\n";
                                    orderr += itemname[j].ToString().Substring(28).PadRight(32) + "\n";

                                }
                                else
                                    orderr += itemname[j].ToString().PadRight(29) + itemqty[j].ToString().PadLeft(3) + "\n";
                                if (itemremark[j].ToString() != "")
                                    orderr += "   ##" + itemremark[j].ToString().PadRight(26) + "\n";
                            }
                        }
                        orderr += "-------------------------------\n";
                        for (int p = 0; p <= lineafter; p++)
                        {
                            orderr += "\n";
                        }
                        orderr += AsciiControlChars.Escape.ToString() + "i";
                        // Only the text is written; disposing the writer right after flushes it
                        // into oMemory.
                        oWriter.Write(orderr.ToCharArray());
                    }
                    // Each matching Flag 'K' printer for this kitchen and machine receives the
                    // ticket.
                    if (!ShowFlag)
                    {
                        SqlDataAdapter oPrinterAdap = new SqlDataAdapter("select * from POS_Printer where Flag='K' and KIT_CODE=@kitcode and MachineName=@machine", global.conn);
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@kitcode", findkitcode(kit));
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@machine", global.MachineName);
                        DataSet oPrinterSet = new DataSet();
                        oPrinterAdap.Fill(oPrinterSet);
                        foreach (DataRow oRow in oPrinterSet.Tables[0].Rows)
                        {
                            Print(oRow["Printer"].ToString(), oMemory.ToArray());
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                global.writelog(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Kitchen tickets for format 3, routed by table. Each kitchen's ticket goes to Flag 'T'
        /// printers set for this table, this outlet's POS and that kitchen. Table shows only for
        /// POS type "0", and names are padded to 30 without wrapping.
        /// </summary>
        private bool TableFormat(string posName, string OrderNo, string dt, string time, string uid, ArrayList itemcode, 
            ArrayList itemname, ArrayList itemRate, ArrayList itemqty, bool ShowFlag, string Steward, string postype, 
            string tbl, ArrayList itemKit, string OrderFlag, string orderRemark, ArrayList itemremark,
            string comptype, int linebefore, int lineafter)
        {
            try
            {
                ArrayList kitprinter = new ArrayList();
                foreach (string itemitem in itemKit)
                {
                    if (!(kitprinter.Contains(itemitem)))
                    {
                        kitprinter.Add(itemitem);
                    }
                }
                // orderr is declared per kitchen, so each ticket holds only its own kitchen's
                // lines even in preview.
                foreach (string kit in kitprinter)
                {
                    string orderr = "";
                    MemoryStream oMemory = new MemoryStream();
                    using (BinaryWriter oWriter = new BinaryWriter(oMemory))
                    {
                        orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(64).ToString();
                        orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(97).ToString() + Convert.ToChar(1).ToString();
                        for (int y = 0; y <= linebefore; y++)
                        {
                            orderr += "\n";
                        }
                        if (OrderFlag == "C")
                        {
                            orderr += "*************VOID**************\n";
                        }
                        if (OrderFlag == "M")
                        {
                            orderr += "**********MODIFIED***********\n";
                        }
                        if (OrderFlag == "R")
                        {
                            orderr += "********RUNNING TABLE*******\n";
                        }
                        if (OrderFlag == "O")
                        {
                            orderr += "***********REPRINT**********\n";
                        }
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "POS : " + posName + "\n";
                        orderr += "Department : " + kit + "\n";
                        if (postype == "0")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Table : " + tbl + "\n";
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "Order No   Date       Time      \n";
                        orderr += OrderNo.PadRight(11) + dt.PadRight(11) + time.PadRight(10) + "\n";
                        // POS type "0" shows the user and steward; other types label the user ID
                        // as Cashier.
                        if (postype == "0")
                            orderr += "UID: " + uid.PadRight(12) + "Stw: " + Steward.PadRight(10) + "\n";
                        else
                            orderr += "Cashier  : " + uid.PadRight(12) + "\n";
                        if (orderRemark != "")
                            orderr += "Remark  : " + orderRemark + "\n";
                        if (comptype != "") orderr += "NC Guest: " + comptype + "\n";
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "--------------------------------\n";
                        orderr += "Item Name                     Qty\n";
                        orderr += "--------------------------------\n";

                        for (int j = 0; j <= itemname.Count - 1; j++)
                        {
                            if (kit == itemKit[j].ToString())
                            {

                                // Names are padded to 30 and not cut, so the quantity takes its 3
                                // columns after the name's full length.
                                orderr += itemname[j].ToString().PadRight(30) + itemqty[j].ToString().PadLeft(3) + "\n";
                                if (itemremark[j].ToString() != "")
                                    orderr += "   ##" + itemremark[j].ToString().PadRight(28) + "\n";
                            }
                        }
                        orderr += "--------------------------------\n";
                        for (int p = 0; p <= lineafter; p++)
                        {
                            orderr += "\n";
                        }
                        orderr += AsciiControlChars.Escape.ToString() + "i";
                        oWriter.Write(orderr.ToCharArray());
                        oWriter.Write((char)66);
                        oWriter.Write((char)3);
                        oWriter.Flush();
                    }
                    if (!ShowFlag)
                    {
                        // The printer row must match the table, the POS found by its description,
                        // the kitchen and this machine.
                        SqlDataAdapter oPrinterAdap = new SqlDataAdapter("select * from POS_Printer where Flag='T' and Tbl=@tbl and POSID=(Select POSID from POS_Pos_mst where pos_desc=@posname) and KIT_CODE=@kitcode and MachineName=@machine", global.conn);
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@tbl", tbl ?? "");
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@posname", posName ?? "");
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@kitcode", findkitcode(kit));
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@machine", global.MachineName);
                        DataSet oPrinterSet = new DataSet();
                        oPrinterAdap.Fill(oPrinterSet);
                        foreach (DataRow oRow in oPrinterSet.Tables[0].Rows)
                        {
                            Print(oRow["Printer"].ToString(), oMemory.ToArray());
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                global.writelog(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Kitchen tickets for format 1. They follow KitchenFormat9's flow, but the name comes
        /// first, the quantity is right-aligned in 5, and the user row carries pax for POS types
        /// "0" and "3". Remarks print with "**" and variants one per row.
        /// </summary>
        private bool KitchenFormat1(string posName, string OrderNo, string dt, string time, string uid, ArrayList itemcode,
            ArrayList itemname, ArrayList itemRate, ArrayList itemqty, bool ShowFlag, string Steward, string postype, 
            string tbl, ArrayList itemKit, string OrderFlag, string orderRemark, ArrayList itemremark, string comptype, 
            int lineafter, int linebefore, ArrayList itemvariants, string pax)
        {
            try
            {
                ArrayList kitprinter = new ArrayList();
                foreach (string itemitem in itemKit)
                {
                    if (!(kitprinter.Contains(itemitem)))
                    {
                        kitprinter.Add(itemitem);
                    }
                }
                var orderr = "";
                // Kitchens are processed in first-seen order, and a preview keeps all of them in
                // one growing orderr.
                foreach (string kit in kitprinter)
                {
                    if (!ShowFlag)
                        orderr = "";
                    MemoryStream oMemory = new MemoryStream();
                    using (BinaryWriter oWriter = new BinaryWriter(oMemory))
                    {
                        orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(64).ToString();
                        orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(97).ToString() + Convert.ToChar(1).ToString();
                        for (int y = 0; y <= linebefore; y++)
                        {
                            orderr += "\n";
                        }
                        if (OrderFlag == "C")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "******************VOID*******************\n";
                        }
                        if (OrderFlag == "M")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "***************MODIFIED****************\n";
                        }
                        if (OrderFlag == "R")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "*************RUNNING TABLE************\n";
                        }
                        if (OrderFlag == "O")
                        {
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "****************REPRINT***************\n";
                        }
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "Outlet : " + posName + "\n";
                        orderr += "Department : " + kit + "\n";
                        if (postype == "0" || postype == "8")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Table : " + tbl + "\n";
                        if (postype == "3")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Room : " + tbl + "\n";
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "KOT No             Date          Time     \n";
                        orderr += OrderNo.PadRight(19) + dt.PadRight(14) + time.PadRight(9) + "\n";
                        // Pax is padded to 3 columns, so a value such as "12" keeps the Stw column
                        // in place, while a longer one pushes it right.
                        if (postype == "0" || postype == "3")
                            orderr += "UID: " + uid.PadRight(12) + "Pax: " + pax.PadRight(3) + "Stw: " + Steward.PadRight(10) + "\n";
                        else
                            orderr += "User ID  : " + uid.PadRight(12) + "\n";
                        if (orderRemark != "")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Remark  : " + orderRemark + "\n";

                        if (comptype != "")
                            orderr += "NC Guest: " + comptype + "\n";

                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "------------------------------------------\n";
                        orderr += "Item Name                              Qty\n";
                        orderr += "------------------------------------------\n";
                        for (int j = 0; j <= itemname.Count - 1; j++)
                        {
                            if (kit == itemKit[j].ToString())
                            {
                                // A 40-character name prints its first 36 with the quantity and
                                // its last 4 on a 40-wide row below.
                                if (itemname[j].ToString().Length <= 36)
                                    orderr += itemname[j].ToString().PadRight(36) + itemqty[j].ToString().PadLeft(5) + "\n";
                                else
                                {
                                    orderr += itemname[j].ToString().Substring(0, 36) + itemqty[j].ToString().PadLeft(5) + "\n";
                                    orderr += itemname[j].ToString().Substring(36).PadRight(40) + "\n";
                                }
                                if (itemremark[j].ToString() != "")
                                    orderr += "   **" + itemremark[j].ToString().PadRight(37) + "\n";

                                if (itemvariants[j].ToString() != "")
                                {
                                    string[] volume = itemvariants[j].ToString().Split('/');
                                    foreach (string variant in volume)
                                    {
                                        orderr += variant.ToString().PadRight(40) + "\n";
                                    }
                                }
                            }
                        }
                        orderr += "------------------------------------------\n";
                        for (int p = 0; p <= lineafter; p++)
                        {
                            orderr += "\n";
                        }
                        orderr += AsciiControlChars.Escape.ToString() + "i";
                        oWriter.Write(orderr.ToCharArray());
                        oWriter.Write((char)66);
                        oWriter.Write((char)3);
                        oWriter.Flush();
                    }
                    // Each matching Flag 'K' printer for this kitchen and machine gets a copy.
                    if (!ShowFlag)
                    {
                        SqlDataAdapter oPrinterAdap = new SqlDataAdapter("select * from POS_Printer where Flag='K' and KIT_CODE=@kitcode and MachineName=@machine", global.conn);
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@kitcode", findkitcode(kit));
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@machine", global.MachineName);
                        DataSet oPrinterSet = new DataSet();
                        oPrinterAdap.Fill(oPrinterSet);
                        foreach (DataRow oRow in oPrinterSet.Tables[0].Rows)
                        {
                            Print(oRow["Printer"].ToString(), oMemory.ToArray());
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                global.writelog(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Narrow kitchen tickets for format 7 with no leading escape sequences, so each ticket
        /// starts directly with linebefore + 1 blank rows. Names over 29 characters wrap at 28, and
        /// remarks use "##". orderr is declared per kitchen, so each ticket starts empty.
        /// </summary>
        private bool KitchenFormat7(string posName, string OrderNo, string dt, string time, string uid, ArrayList itemcode, 
            ArrayList itemname, ArrayList itemRate, ArrayList itemqty, bool ShowFlag, string Steward, string postype, 
            string tbl, ArrayList itemKit, string OrderFlag, string orderRemark, ArrayList itemremark, string comptype, 
            int lineafter, int linebefore)
        {
            try
            {
                ArrayList kitprinter = new ArrayList();
                foreach (string itemitem in itemKit)
                {
                    if (!(kitprinter.Contains(itemitem)))
                    {
                        kitprinter.Add(itemitem);
                    }
                }
                foreach (string kit in kitprinter)
                {
                    string orderr = "";
                    MemoryStream oMemory = new MemoryStream();
                    using (BinaryWriter oWriter = new BinaryWriter(oMemory))
                    {
                        for (int y = 0; y <= linebefore; y++)
                        {
                            orderr += "\n";
                        }
                        if (OrderFlag == "C")
                        {
                            orderr += "**********VOID**********\n";
                        }
                        if (OrderFlag == "M")
                        {
                            orderr += "**********MODIFIED**********\n";
                        }
                        if (OrderFlag == "R")
                        {
                            orderr += "*********RUNNING TABLE*********\n";
                        }
                        if (OrderFlag == "O")
                        {
                            orderr += "**********REPRINT**********\n";
                        }
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Outlet : " + posName + "\n";
                        orderr += "Department : " + kit + "\n";
                        if (postype == "0" || postype == "8")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Table : " + tbl + "\n";
                        if (postype == "3")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Room : " + tbl + "\n";
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "KOT No      Date       Time     \n";
                        orderr += OrderNo.PadRight(12) + dt.PadRight(11) + time.PadRight(9) + "\n";
                        // POS types "0" and "3" show user and server in 8 columns each; other
                        // types show the user ID in 10.
                        if (postype == "0" || postype == "3")
                            orderr += "User ID: " + uid.PadRight(8) + "Server: " + Steward.PadRight(8) + "\n";
                        else
                            orderr += "User ID : " + uid.PadRight(10) + "\n";
                        if (orderRemark != "")
                            orderr += "Remark  : " + orderRemark + "\n";

                        if (comptype != "") orderr += "NC Guest: " + comptype + "\n";

                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "-------------------------------\n";
                        orderr += "Item Name                    Qty\n";
                        orderr += "-------------------------------\n";
                        for (int j = 0; j <= itemname.Count - 1; j++)
                        {
                            if (kit == itemKit[j].ToString())
                            {
                                // A 32-character name prints its first 28 with the quantity and
                                // its last 4 on a 32-wide row below.
                                if (itemname[j].ToString().Length > 29)
                                {
                                    orderr += itemname[j].ToString().Substring(0, 28) + itemqty[j].ToString().PadLeft(3) + "\n";
                                    orderr += itemname[j].ToString().Substring(28).PadRight(32) + "\n";
                                }
                                else
                                    orderr += itemname[j].ToString().PadRight(29) + itemqty[j].ToString().PadLeft(3) + "\n";
                                if (itemremark[j].ToString() != "")
                                    orderr += "   ##" + itemremark[j].ToString().PadRight(33) + "\n";
                            }
                        }
                        orderr += "-------------------------------\n";
                        for (int p = 0; p <= lineafter; p++)
                        {
                            orderr += "\n";
                        }
                        orderr += AsciiControlChars.Escape.ToString() + "i";
                        // Only the text is written, and disposing the writer flushes it into
                        // oMemory.
                        oWriter.Write(orderr.ToCharArray());
                    }
                    // Each matching Flag 'K' printer for this kitchen and machine receives the
                    // ticket.
                    if (!ShowFlag)
                    {
                        SqlDataAdapter oPrinterAdap = new SqlDataAdapter("select * from POS_Printer where Flag='K' and KIT_CODE=@kitcode and MachineName=@machine", global.conn);
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@kitcode", findkitcode(kit));
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@machine", global.MachineName);
                        DataSet oPrinterSet = new DataSet();
                        oPrinterAdap.Fill(oPrinterSet);
                        foreach (DataRow oRow in oPrinterSet.Tables[0].Rows)
                        {
                            Print(oRow["Printer"].ToString(), oMemory.ToArray());
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                global.writelog(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Kitchen tickets for format 2 with 32-character rules and names padded to 30. They are
        /// routed through the table's group, whose description must equal POS_Printer.Tbl for this
        /// kitchen, machine and POS. The ticket has no NC guest row, because the caller passes
        /// poscode in that slot.
        /// </summary>
        private bool KitchenFormat2(string posName, string OrderNo, string dt, string time, string uid, ArrayList itemcode,
            ArrayList itemname, ArrayList itemRate, ArrayList itemqty, bool ShowFlag, string Steward, string postype, string tbl,
            ArrayList itemKit, string OrderFlag, string orderRemark, ArrayList itemremark, string poscode, int lineafter, int linebefore)
        {
            try
            {
                ArrayList kitprinter = new ArrayList();
                foreach (string itemitem in itemKit)
                {
                    if (!(kitprinter.Contains(itemitem)))
                    {
                        kitprinter.Add(itemitem);
                    }
                }
                // orderr is declared per kitchen, so each ticket holds only its own lines.
                foreach (string kit in kitprinter)
                {
                    string orderr = "";
                    MemoryStream oMemory = new MemoryStream();
                    using (BinaryWriter oWriter = new BinaryWriter(oMemory))
                    {
                        orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(64).ToString();
                        orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(97).ToString() + Convert.ToChar(1).ToString();
                        for (int y = 0; y <= linebefore; y++)
                        {
                            orderr += "\n";
                        }
                        if (OrderFlag == "C")
                        {
                            orderr += "*************VOID**************\n";
                        }
                        if (OrderFlag == "M")
                        {
                            orderr += "**********MODIFIED***********\n";
                        }
                        if (OrderFlag == "R")
                        {
                            orderr += "********RUNNING TABLE*******\n";
                        }
                        if (OrderFlag == "O")
                        {
                            orderr += "***********REPRINT**********\n";
                        }
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "POS : " + posName + "\n";
                        orderr += "Kitchen : " + kit + "\n";
                        if (postype == "0" || postype == "8")
                            orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Table : " + tbl + "\n";
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "Order No   Date       Time      \n";
                        orderr += OrderNo.PadRight(11) + dt.PadRight(11) + time.PadRight(10) + "\n";
                        if (postype == "0")
                            orderr += "UID: " + uid.PadRight(12) + "Stw: " + Steward.PadRight(10) + "\n";
                        else
                            orderr += "Cashier  : " + uid.PadRight(12) + "\n";
                        if (orderRemark != "")
                            orderr += "Remark  : " + orderRemark + "\n";
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "--------------------------------\n";
                        orderr += "Item Name                     Qty\n";
                        orderr += "--------------------------------\n";

                        for (int j = 0; j <= itemname.Count - 1; j++)
                        {
                            if (kit == itemKit[j].ToString())
                            {

                                orderr += itemname[j].ToString().PadRight(30) + itemqty[j].ToString().PadLeft(3) + "\n";
                                if (itemremark[j].ToString() != "")
                                    orderr += "   ##" + itemremark[j].ToString().PadRight(28) + "\n";
                            }
                        }
                        orderr += "--------------------------------\n";
                        for (int p = 0; p <= lineafter; p++)
                        {
                            orderr += "\n";
                        }
                        orderr += AsciiControlChars.Escape.ToString() + "i";
                        oWriter.Write(orderr.ToCharArray());
                        oWriter.Write((char)66);
                        oWriter.Write((char)3);
                        oWriter.Flush();
                    }
                    if (!ShowFlag)
                    {
                        // tg stays empty when the table has no group row, and the printer query
                        // then looks for a Tbl equal to the empty string.
                        string tg = "";
                        // The table is matched on Table_No and POSID, and its group on
                        // POS_Online_mst rows with Flag 'TG'; if several match, the last
                        // description read wins.
                        SqlDataAdapter tgAdap = new SqlDataAdapter("select Description from POS_Online_mst where Flag='TG' and ID in(select Table_Group from POS_Table_Mst where Table_No=@tbl and POSID=@poscode)", global.conn);
                        tgAdap.SelectCommand.Parameters.AddWithValue("@tbl", tbl ?? "");
                        tgAdap.SelectCommand.Parameters.AddWithValue("@poscode", poscode ?? "");
                        DataSet oRec = new DataSet();
                        tgAdap.Fill(oRec, "tbl");
                        foreach (DataRow oRow in oRec.Tables[0].Rows)
                        {
                            tg = oRow["Description"].ToString();
                        }
                        // The lookup keys are logged before the query, and each printer found is
                        // logged before it is sent, so a ticket that prints nowhere can be traced
                        // in the log.
                        global.writelog(tg + " " + findkitcode(kit) + " " + global.MachineName + " " + poscode);
                        // All four conditions must match: Flag 'T', the kitchen's ID, this
                        // machine, the POS_COde value and the group description in Tbl.
                        SqlDataAdapter oPrinterAdap = new SqlDataAdapter("select * from POS_Printer where Flag='T' and KIT_CODE=@kitcode and MachineName=@machine and POS_COde=@poscode and Tbl=@tg", global.conn);
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@kitcode", findkitcode(kit));
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@machine", global.MachineName);
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@poscode", poscode ?? "");
                        oPrinterAdap.SelectCommand.Parameters.AddWithValue("@tg", tg);
                        DataSet oPrinterSet = new DataSet();
                        oPrinterAdap.Fill(oPrinterSet);
                        foreach (DataRow oRow in oPrinterSet.Tables[0].Rows)
                        {
                            global.writelog(oRow["Printer"].ToString());
                            Print(oRow["Printer"].ToString(), oMemory.ToArray());
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                global.writelog(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Complimentary slip for PrintOrderconsol. It prints a COMPLIMENTARY banner, the outlet,
        /// the table for POS type "0", and the date and time without any order number. Every merged
        /// line follows, then a signature row. It goes to this machine's Flag 'B' printers, and
        /// orderRemark carries the guest text the caller passes.
        /// </summary>
        private bool OrderFormatComp(string posName, string OrderNo, string dt, string time, string uid, ArrayList itemcode,
            ArrayList itemname, ArrayList itemRate, ArrayList itemqty, bool ShowFlag, string Steward, string postype, string tbl, 
            string orderRemark, ArrayList itemremark)
        {
            try
            {
                var orderr = "";
                MemoryStream oMemory = new MemoryStream();
                using (BinaryWriter oWriter = new BinaryWriter(oMemory))
                {
                    oWriter.Write((char)27);
                    oWriter.Write((char)64);
                    oWriter.Write((char)27);
                    oWriter.Write((char)51);
                    oWriter.Write((char)24);
                    orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(64).ToString();
                    orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(97).ToString() + Convert.ToChar(1).ToString();
                    // The slip has no configurable blank rows: the banner follows the escape text
                    // directly, and fixed blank rows surround the signature row at the end.
                    orderr += "***************COMPLIMENTARY****************\n";
                    orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "POS : " + posName + "\n";
                    if (postype == "0")
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Table : " + tbl + "\n";
                    orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "Date          Time     \n";
                    orderr += dt.PadRight(14) + time.PadRight(9) + "\n";
                    // For POS type "0" the cashier and server print together; other types print
                    // the cashier alone.
                    if (postype == "0")
                        orderr += "Cashier  : " + uid.PadRight(12) + "Server : " + Steward.PadRight(10) + "\n";
                    else
                        orderr += "Cashier  : " + uid.PadRight(12) + "\n";
                    if (orderRemark != "")
                        orderr += "Remark  : " + orderRemark + "\n";
                    orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "------------------------------------------\n";
                    orderr += "Item Name                              Qty\n";
                    orderr += "------------------------------------------\n";
                    for (int j = 0; j <= itemname.Count - 1; j++)
                    {
                        // Each merged line prints the name in 36 and the quantity in 5, and the
                        // quantity may be the row's string or the double left by merging.
                        orderr += itemname[j].ToString().PadRight(36) + itemqty[j].ToString().PadLeft(5) + "\n";
                    }
                    orderr += "------------------------------------------\n";
                    orderr += "\n";
                    orderr += "\n";
                    orderr += "                    Auth. Signatature\n";
                    orderr += "\n";
                    orderr += "\n";
                    orderr += "\n";
                    orderr += AsciiControlChars.Escape.ToString() + "i";
                    oWriter.Write(orderr.ToCharArray());
                    oWriter.Write((char)66);
                    oWriter.Write((char)3);
                    oWriter.Flush();
                }
                // Complimentary slips go to Flag 'B' printers of this machine, not to the order or
                // kitchen printers.
                if (!ShowFlag)
                {
                    SqlDataAdapter oPrinterAdap = new SqlDataAdapter("select * from POS_Printer where Flag='B' and MachineName=@machine", global.conn);
                    oPrinterAdap.SelectCommand.Parameters.AddWithValue("@machine", global.MachineName);
                    DataSet oPrinterSet = new DataSet();
                    oPrinterAdap.Fill(oPrinterSet);
                    foreach (DataRow oRow in oPrinterSet.Tables[0].Rows)
                    {
                        Print(oRow["Printer"].ToString(), oMemory.ToArray());
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                global.writelog(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Order slip for format 2 with 32-character rules. The Order No, Date and Time columns are
        /// 10, 12 and 10 wide, and names are padded to 30. The user row reads Cashier when the POS
        /// type is not "0". It goes to Flag 'O' printers.
        /// </summary>
        private bool OrderFormat2(string posName, string OrderNo, string dt, string time, string uid, ArrayList itemcode,
            ArrayList itemname, ArrayList itemRate, ArrayList itemqty, bool ShowFlag, string Steward, string postype, 
            string tbl, string OrderFlag, string orderRemark, ArrayList itemremark, string comptype, int linebefore, int lineafter)
        {
            try
            {
                var orderr = "";
                MemoryStream oMemory = new MemoryStream();
                using (BinaryWriter oWriter = new BinaryWriter(oMemory))
                {
                    oWriter.Write((char)27);
                    oWriter.Write((char)64);
                    oWriter.Write((char)27);
                    oWriter.Write((char)51);
                    oWriter.Write((char)24);
                    orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(64).ToString();
                    orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(97).ToString() + Convert.ToChar(1).ToString();
                    for (int y = 0; y <= linebefore; y++)
                    {
                        orderr += "\n";
                    }
                    if (OrderFlag == "C")
                    {
                        orderr += "*************VOID**************\n";
                    }
                    if (OrderFlag == "M")
                    {
                        orderr += "**********MODIFIED***********\n";
                    }
                    if (OrderFlag == "R")
                    {
                        orderr += "********RUNNING TABLE*******\n";
                    }
                    if (OrderFlag == "O")
                    {
                        orderr += "***********REPRINT**********\n";
                    }
                    orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "POS : " + posName + "\n";
                    if (postype == "0" || postype == "8")
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Table : " + tbl + "\n";
                    orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "Order No  Date        Time      \n";
                    orderr += OrderNo.PadRight(10) + dt.PadRight(12) + time.PadRight(10) + "\n";
                    // POS type "0" shows the user and steward; other types label the user ID as
                    // Cashier.
                    if (postype == "0")
                        orderr += "UID: " + uid.PadRight(12) + "Stw: " + Steward.PadRight(11) + "\n";
                    else
                        orderr += "Cashier  : " + uid.PadRight(12) + "\n";
                    if (orderRemark != "")
                        orderr += "Remark  : " + orderRemark + "\n";

                    if (comptype != "") orderr += "NC Guest: " + comptype + "\n";

                    orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "--------------------------------\n";
                    orderr += "Item Name                   Qty\n";
                    orderr += "--------------------------------\n";
                    // Every line prints regardless of kitchen, and remarks follow with "##".
                    for (int j = 0; j <= itemname.Count - 1; j++)
                    {
                        orderr += itemname[j].ToString().PadRight(30) + itemqty[j].ToString().PadLeft(3) + "\n";
                        if (itemremark[j].ToString() != "")
                            orderr += "   ##" + itemremark[j].ToString().PadRight(28) + "\n";
                    }
                    orderr += "--------------------------------\n";
                    for (int p = 0; p <= lineafter; p++)
                    {
                        orderr += "\n";
                    }
                    orderr += AsciiControlChars.Escape.ToString() + "i";
                    oWriter.Write(orderr.ToCharArray());
                    oWriter.Write((char)66);
                    oWriter.Write((char)3);
                    oWriter.Flush();
                }
                // Only the printing path sends the slip, to each Flag 'O' printer of this machine.
                if (!ShowFlag)
                {
                    SqlDataAdapter oPrinterAdap = new SqlDataAdapter("select * from POS_Printer where Flag='O' and MachineName=@machine", global.conn);
                    oPrinterAdap.SelectCommand.Parameters.AddWithValue("@machine", global.MachineName);
                    DataSet oPrinterSet = new DataSet();
                    oPrinterAdap.Fill(oPrinterSet);
                    foreach (DataRow oRow in oPrinterSet.Tables[0].Rows)
                    {
                        Print(oRow["Printer"].ToString(), oMemory.ToArray());
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                global.writelog(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Order slip for format 7 with 33-character rules and names padded to 29. It shows Table
        /// for POS types "0" and "8" and a server for type "0", and it goes to Flag 'O' printers.
        /// </summary>
        private bool OrderFormat7(string posName, string OrderNo, string dt, string time, string uid, ArrayList itemcode,
            ArrayList itemname, ArrayList itemRate, ArrayList itemqty, bool ShowFlag, string Steward, string postype, 
            string tbl, string OrderFlag, string orderRemark, ArrayList itemremark, string comptype, int linebefore, int lineafter)
        {
            try
            {
                var orderr = "";
                MemoryStream oMemory = new MemoryStream();
                using (BinaryWriter oWriter = new BinaryWriter(oMemory))
                {
                    oWriter.Write((char)27);
                    oWriter.Write((char)64);
                    oWriter.Write((char)27);
                    oWriter.Write((char)51);
                    oWriter.Write((char)24);
                    orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(64).ToString();
                    orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(97).ToString() + Convert.ToChar(1).ToString();
                    for (int y = 0; y <= linebefore; y++)
                    {
                        orderr += "\n";
                    }
                    if (OrderFlag == "C")
                    {
                        orderr += "**********VOID**************\n";
                    }
                    if (OrderFlag == "M")
                    {
                        orderr += "***********MODIFIED*************\n";
                    }
                    if (OrderFlag == "R")
                    {
                        orderr += "***********RUNNING TABLE**********\n";
                    }
                    if (OrderFlag == "O")
                    {
                        orderr += "***********REPRINT***********\n";
                    }
                    orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "POS : " + posName + "\n";
                    if (postype == "0" || postype == "8")
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Table : " + tbl + "\n";
                    orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "Order No   Date       Time     \n";
                    orderr += OrderNo.PadRight(19) + dt.PadRight(14) + time.PadRight(9) + "\n";
                    // For POS type "0" the user and server each get 8 columns; other types get the
                    // user ID in 12.
                    if (postype == "0")
                        orderr += "User ID: " + uid.PadRight(8) + "Server: " + Steward.PadRight(8) + "\n";
                    else
                        orderr += "User ID: " + uid.PadRight(12) + "\n";
                    if (orderRemark != "")
                        orderr += "Remark  : " + orderRemark + "\n";

                    if (comptype != "") orderr += "NC Guest: " + comptype + "\n";

                    orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "---------------------------------\n";
                    orderr += "Item Name                              Qty\n";
                    orderr += "---------------------------------\n";
                    // Names are padded to 29 but not cut, and remarks print with "##" on their own
                    // row.
                    for (int j = 0; j <= itemname.Count - 1; j++)
                    {
                        orderr += itemname[j].ToString().PadRight(29) + itemqty[j].ToString().PadLeft(3) + "\n";
                        if (itemremark[j].ToString() != "")
                            orderr += "   ##" + itemremark[j].ToString().PadRight(32) + "\n";
                    }
                    orderr += "---------------------------------\n";
                    for (int p = 0; p <= lineafter; p++)
                    {
                        orderr += "\n";
                    }
                    orderr += AsciiControlChars.Escape.ToString() + "i";
                    oWriter.Write(orderr.ToCharArray());
                    oWriter.Write((char)66);
                    oWriter.Write((char)3);
                    oWriter.Flush();
                }
                // Only the printing path sends the slip, to each Flag 'O' printer of this machine.
                if (!ShowFlag)
                {
                    SqlDataAdapter oPrinterAdap = new SqlDataAdapter("select * from POS_Printer where Flag='O' and MachineName=@machine", global.conn);
                    oPrinterAdap.SelectCommand.Parameters.AddWithValue("@machine", global.MachineName);
                    DataSet oPrinterSet = new DataSet();
                    oPrinterAdap.Fill(oPrinterSet);
                    foreach (DataRow oRow in oPrinterSet.Tables[0].Rows)
                    {
                        Print(oRow["Printer"].ToString(), oMemory.ToArray());
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                global.writelog(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Order slip for format 1 with 42-character rules. It shows the outlet with Table or Room,
        /// every line with the name in 36 and the quantity in 5, and remarks with "##". It goes to
        /// this machine's Flag 'O' printers.
        /// </summary>
        private bool OrderFormat1(string posName, string OrderNo, string dt, string time, string uid, ArrayList itemcode,
            ArrayList itemname, ArrayList itemRate, ArrayList itemqty, bool ShowFlag, string Steward, string postype, 
            string tbl, string OrderFlag, string orderRemark, ArrayList itemremark, string comptype, int linebefore, int lineafter)
        {
            try
            {
                var orderr = "";
                MemoryStream oMemory = new MemoryStream();
                using (BinaryWriter oWriter = new BinaryWriter(oMemory))
                {
                    // Five characters are written straight to the stream before the text, and the
                    // (char)51 here is the same byte as the '3' used by the other order slips.
                    oWriter.Write((char)27);
                    oWriter.Write((char)64);
                    oWriter.Write((char)27);
                    oWriter.Write((char)51);
                    oWriter.Write((char)24);
                    orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(64).ToString();
                    orderr += AsciiControlChars.Escape.ToString() + Convert.ToChar(97).ToString() + Convert.ToChar(1).ToString();
                    for (int y = 0; y <= linebefore; y++)
                    {
                        orderr += "\n";
                    }
                    if (OrderFlag == "C")
                    {
                        orderr += "******************VOID*******************\n";
                    }
                    if (OrderFlag == "M")
                    {
                        orderr += "***************MODIFIED****************\n";
                    }
                    if (OrderFlag == "R")
                    {
                        orderr += "*************RUNNING TABLE************\n";
                    }
                    if (OrderFlag == "O")
                    {
                        orderr += "****************REPRINT***************\n";
                    }
                    orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Outlet : " + posName + "\n";
                    if (postype == "0" || postype == "8")
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Table : " + tbl + "\n";
                    if (postype == "3")
                        orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Room : " + tbl + "\n";
                    orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "KOT No           Date          Time     \n";
                    orderr += OrderNo.PadRight(19) + dt.PadRight(14) + time.PadRight(9) + "\n";
                    // Only POS type "0" shows the server on this slip, while KitchenFormat1 also
                    // shows one for "3".
                    if (postype == "0")
                        orderr += "User ID  : " + uid.PadRight(12) + "Server : " + Steward.PadRight(10) + "\n";
                    else
                        orderr += "User ID  : " + uid.PadRight(12) + "\n";
                    if (orderRemark != "")
                        orderr += "Remark  : " + orderRemark + "\n";

                    if (comptype != "") 
                        orderr += "NC Guest: " + comptype + "\n";

                    orderr += AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + "------------------------------------------\n";
                    orderr += "Item Name                              Qty\n";
                    orderr += "------------------------------------------\n";
                    // Every line prints regardless of kitchen; names are padded to 36 but not cut,
                    // so a longer name pushes the quantity right.
                    for (int j = 0; j <= itemname.Count - 1; j++)
                    {
                        orderr += itemname[j].ToString().PadRight(36) + itemqty[j].ToString().PadLeft(5) + "\n";
                        if (itemremark[j].ToString() != "")
                            orderr += "   ##" + itemremark[j].ToString().PadRight(37) + "\n";
                    }
                    orderr += "------------------------------------------\n";
                    for (int p = 0; p <= lineafter; p++)
                    {
                        orderr += "\n";
                    }
                    orderr += AsciiControlChars.Escape.ToString() + "i";
                    oWriter.Write(orderr.ToCharArray());
                    oWriter.Write((char)66);
                    oWriter.Write((char)3);
                    oWriter.Flush();
                }
                // Only the printing path sends the slip; a failure there is logged and returns
                // false, and PrintOrder still prints the kitchen tickets.
                if (!ShowFlag)
                {
                    SqlDataAdapter oPrinterAdap = new SqlDataAdapter("select * from POS_Printer where Flag='O' and MachineName=@machine", global.conn);
                    oPrinterAdap.SelectCommand.Parameters.AddWithValue("@machine", global.MachineName);
                    DataSet oPrinterSet = new DataSet();
                    oPrinterAdap.Fill(oPrinterSet);
                    foreach (DataRow oRow in oPrinterSet.Tables[0].Rows)
                    {
                        Print(oRow["Printer"].ToString(), oMemory.ToArray());
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                global.writelog(ex.Message);
                return false;
            }
        }

    }
}
