/*
 * Builds the text of a customer bill from the point-of-sale database, either as plain text for
 * display or with ESC/POS printer control codes mixed in. PrintBill loads the POS settings, the
 * bill row, its guest, tender, receipts, tax totals and the non-cancelled orders with their items
 * and variants, filling the instance's parallel ArrayLists, then hands them to BillPrintFormat7.
 * BillPrintFormat7 lays them out in 32-character lines and returns the string. The lists are
 * instance fields that PrintBill never clears, so an instance still holds the items of any earlier
 * call. Small helpers fetch names, HSN codes and units one query at a time through
 * global.getdataset, and any exception in either stage yields an empty string.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Mail;
using System.Net.Http;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
namespace MobileApi.Model
{
    class BillPrint
    {
        System.Collections.ArrayList MRP = new System.Collections.ArrayList();
        System.Collections.ArrayList variants = new System.Collections.ArrayList();
        /// <summary>
        /// Line-item lists kept parallel by index: for each new item row, PrintBill adds one entry
        /// to itemcode, itemname, itemqty, itemrate, itemhsn, itemRemark, variants, itemcombo and
        /// UOM. Index y in each list therefore describes the same printed line.
        /// </summary>
        System.Collections.ArrayList itemcode = new System.Collections.ArrayList();
        System.Collections.ArrayList itemRemark = new System.Collections.ArrayList();
        System.Collections.ArrayList itemname = new System.Collections.ArrayList();
        System.Collections.ArrayList itemqty = new System.Collections.ArrayList();
        System.Collections.ArrayList itemrate = new System.Collections.ArrayList();
        /// <summary>
        /// Gets an empty string for each regular item row, so its indexes stay aligned with
        /// itemcode.
        /// </summary>
        System.Collections.ArrayList itemcombo = new System.Collections.ArrayList();
        System.Collections.ArrayList itemhsn = new System.Collections.ArrayList();
        System.Collections.ArrayList UOM = new System.Collections.ArrayList();
        System.Collections.ArrayList dblTaxRate = new System.Collections.ArrayList();
        System.Collections.ArrayList dblSGST = new System.Collections.ArrayList();
        System.Collections.ArrayList dblCGST = new System.Collections.ArrayList();
        System.Collections.ArrayList dblIGST = new System.Collections.ArrayList();
        System.Collections.ArrayList Batch = new System.Collections.ArrayList();
        /// <summary>
        /// Discount percentages, kept as the text read from Item_DISC and used as group keys.
        /// dbldiscount holds the summed discount amount for the key at the same index.
        /// </summary>
        System.Collections.ArrayList strdiscount = new System.Collections.ArrayList();
        System.Collections.ArrayList dbldiscount = new System.Collections.ArrayList();
        /// <summary>
        /// Tax names in prnord order. dbltaxable holds the summed taxable amount and dbltax the
        /// summed tax at the same index, both as strings.
        /// </summary>
        System.Collections.ArrayList strtaxdesc = new System.Collections.ArrayList();
        System.Collections.ArrayList dbltaxable = new System.Collections.ArrayList();
        System.Collections.ArrayList dbltax = new System.Collections.ArrayList();
        //Payment Modes
        System.Collections.ArrayList arpaymode = new System.Collections.ArrayList();
        System.Collections.ArrayList arpayamt = new System.Collections.ArrayList();
        string strBillNo = "";
        string UserId = "";
        string Header = "";
        string PosName = "";
        private string InvTitle;
        private string InvSubTitle1;
        private string InvImage;
        private int CurrentY;
        private int CurrentX;
        private int leftMargin, rightMargin, topMargin, bottomMargin, InvoiceWidth, InvoiceHeight;
        private bool ReadInvoice;
        private class BitmapData
        {
            public System.Collections.BitArray Dots { get; set; }

            public int Height { get; set; }

            public int Width { get; set; }
        }
        public class whatsappmedia
        {
            public string id { get; set; }
        }
        public static class myPrinters
        {
            /// <summary>
            /// Win32 SetDefaultPrinter from winspool.drv. It returns false on failure, and because
            /// SetLastError is set, the error code can then be read with Marshal.GetLastWin32Error.
            /// </summary>
            [DllImport("winspool.drv", EntryPoint = "SetDefaultPrinter", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern bool SetDefaultPrinter(string Name);
        }
        string UserID = "";
        string pax = "";
        string time = "";
        string Footer = "";
        DateTime dtBillDate;
        double billamt;
        int billformat;
        /// <summary>
        /// Number used by BillPrintFormat7 to emit blank lines before the bill (billBefore) and
        /// after it (billAfter), read from the POS master row.
        /// </summary>
        int billBefore;
        int billAfter;
        /// <summary>
        /// Amount tendered by the customer. It is left unchanged when the bill's Tender column is
        /// blank, so it keeps its earlier value on this instance.
        /// </summary>
        double tender;
        string postype = "", tbl = "", stw = "";
        int InvTitleHeight, InvSubTitleHeight;

        private void ReadInvoiceHead()
        {
            InvSubTitle1 = Header;
        }
        /// <summary>
        /// Returns the taxname of a tax code, or an empty string when no row matches. If several
        /// rows match, the last one read wins. A null code is treated as empty, and apostrophes are
        /// doubled so the value stays inside the quoted SQL literal.
        /// </summary>
        private string findtaxdesc(string taxcode)
        {
            string strname = "";
            DataSet ds = global.getdataset("select taxname from POS_taxcode where taxcode='" + (taxcode ?? "").Replace("'", "''") + "'", "tbl");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                strname = dr[0].ToString();

            }
            return strname;
        }
        /// <summary>
        /// Turns a steward user id into the Name column of POS_EMP_MST. It returns an empty string
        /// when no employee matches, and the last row wins on duplicates.
        /// </summary>
        private string findstewardname(string stwcode)
        {
            string strname = "";
            DataSet ds = global.getdataset("select * from POS_EMP_MST where userid='" + (stwcode ?? "").Replace("'", "''") + "'", "tbl");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                strname = dr["Name"].ToString();

            }
            return strname;
        }
        /// <summary>
        /// Looks up the hsn_Code of an item by its id. It returns an empty string when the item is
        /// not found.
        /// </summary>
        private string findhsncode(string itemcode)
        {
            string strname = "";
            DataSet ds = global.getdataset("select * from POS_Item_Mst where id='" + (itemcode ?? "").Replace("'", "''") + "'", "tbl");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                strname = dr["hsn_Code"].ToString();

            }
            return strname;
        }
        private string findmrp(string batchNo, string itemcode)
        {

            string strname = "";
            if (batchNo == "")
                return strname;
            return strname;
        }
        /// <summary>
        /// Starts from the item master's Item_Desc. For an item flagged Item_Open, a row in
        /// POS_Item_Deviation for the same POS, order, item and serial number replaces that
        /// description. Without such a row, the master description stays. The item id is an int, so
        /// it goes into the SQL text without quote doubling.
        /// </summary>
        private string finditemName(int itemid, string posid, string orderno, string sno)
        {

            string strname = "";
            DataSet ds = global.getdataset("select * from POS_ITEM_MST where ID='" + itemid.ToString() + "'", "tbl");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                strname = dr["Item_Desc"].ToString();
                if (Convert.ToBoolean(dr["Item_Open"]) == true)
                {
                    DataSet dsitm = global.getdataset("select Item_Desc from POS_Item_Deviation where Posid='" + (posid ?? "").Replace("'", "''") + "' and order_no='" + (orderno ?? "").Replace("'", "''") + "' and itemid='" + itemid.ToString() + "' and S_No='" + (sno ?? "").Replace("'", "''") + "'", "tblo");
                    foreach (DataRow dritm in dsitm.Tables[0].Rows)
                    {
                        strname = dritm["Item_Desc"].ToString();
                    }
                }
            }
            return strname;
        }
        /// <summary>
        /// Two-step lookup: the item's ITEM_UOM id first, then that id's UOM_DESC. The result stays
        /// an empty string when the item has no unit id or the unit is not found.
        /// </summary>
        private string finditemunit(int itemid)
        {
            string strname = "";
            DataSet ds = global.getdataset("Select ITEM_UOM from POS_ITEM_MST where ID='" + itemid.ToString() + "'", "tbl");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                if (dr["ITEM_UOM"].ToString() != "")
                {
                    DataSet dsitm = global.getdataset("Select UOM_DESC from POS_UOM_MST where ID='" + dr["ITEM_UOM"].ToString().Replace("'", "''") + "'", "gst");
                    foreach (DataRow dritm in dsitm.Tables[0].Rows)
                    {
                        strname = dritm["UOM_DESC"].ToString();
                    }
                }
            }
            return strname;
        }
        public string PrintBill(DateTime dt, string poscode, string BillNo, bool ShowFlag)
        {
            try
            {
                bool blMSTcode = false;
                double dblround = 0;
                string strsession = "";
                string strcardno = "";
                string Order_No = "";
                DataSet ds = new DataSet();
                SqlDataAdapter sda = new SqlDataAdapter();
                string guestid = "", GuestName = "", GuestAddress1 = "", GuestAddress2 = "", gstin = "", state = "", guestPhone = "", statename = "";
                string billstatus = "", billremark = "", billreasons = "", reasons = "";

                double balance = 0; double refundable = 0;
                int taxcount = 0;
                strBillNo = BillNo;
                SqlCommand comm = new SqlCommand();
                using (SqlConnection con = new SqlConnection(global.sampleConnectionString))
                {
                    con.Open();
                    SqlCommand command2 = new SqlCommand();
                    command2.CommandText = "Select count(*) from POS_TAXCODE where status='A'";
                    command2.Connection = con;
                    SqlDataReader dr;
                    dr = command2.ExecuteReader();
                    if (dr.Read())
                    {
                        taxcount = Convert.ToInt32(dr[0].ToString());
                    }
                    dr.Dispose();
                    command2.Dispose();
                    
                    // POS settings: name, header, footer, POS type and the blank-line counts. If
                    // no row matches, these instance fields keep whatever values they held before.
                    comm.CommandText = "Select * from POS_POS_MST where ID=@poscode";
                    comm.Parameters.Clear();
                    comm.Parameters.AddWithValue("@poscode", poscode ?? "");
                    comm.Connection = con;
                    dr = comm.ExecuteReader();

                    if (dr.Read())
                    {
                        PosName = dr["POS_DESC"].ToString();
                        Header = dr["Header"].ToString();
                        Footer = dr["Footer"].ToString();
                        postype = dr["POS_TYP"].ToString();
                        billformat = Convert.ToInt32(dr["bill_Format"]);
                        billBefore = Convert.ToInt32(dr["Bill_Before"]);
                        billAfter = Convert.ToInt32(dr["Bill_After"]);
                    }
                    dr.Dispose();
                    comm.Dispose();
                    // Each matching bill row runs the whole body below, so the guest, tender, tax
                    // and item lists build up for every row found.
                    sda = new SqlDataAdapter("select * from POS_BILL_TRN where dt=@dt and POSID=@poscode and BILL_NO=@billno", con);
                    sda.SelectCommand.Parameters.AddWithValue("@dt", dt.ToString("yyyy/MM/dd"));
                    sda.SelectCommand.Parameters.AddWithValue("@poscode", poscode ?? "");
                    sda.SelectCommand.Parameters.AddWithValue("@billno", BillNo ?? "");
                    sda.Fill(ds);
                    foreach (DataRow dr1 in ds.Tables[0].Rows)
                    {
                        reasons = dr1["Remark"].ToString();
                        billreasons = dr1["reason"].ToString();
                        billstatus = dr1["STS"].ToString();

                        dblround = Convert.ToDouble(dr1["RoundOff"]);
                        time = Convert.ToDateTime(dr1["Time"]).ToString("HH:mm");

                        if (billstatus == "Q")
                        {
                            billremark = billreasons;
                        }
                        // The guest record is read only when the bill names a guest. The state id
                        // is then resolved through POS_geography rows flagged 'S', which replace
                        // state with the Nationality column and set statename from the State
                        // column.
                        if (dr1["Guest"].ToString() != "")
                        {
                            comm.CommandText = "Select * from POS_Guest where ID=@guest";
                            comm.Parameters.Clear();
                            comm.Parameters.AddWithValue("@guest", dr1["Guest"].ToString());
                            comm.Connection = con;
                            SqlDataReader dr3 = comm.ExecuteReader();
                            if (dr3.Read())
                            {
                                guestid = dr3["id"].ToString();
                                GuestName = dr3["GuestName"].ToString();
                                GuestAddress1 = dr3["Address_Line1"].ToString();
                                GuestAddress2 = dr3["Address_Line2"].ToString();
                                gstin = dr3["gstin_no"].ToString();
                                guestPhone = dr3["Phone"].ToString();
                                state = dr3["State"].ToString();
                            }
                            dr3.Dispose();
                            comm.Dispose();
                            if (state != "")
                            {
                                comm.CommandText = "select * from POS_geography where ID=@state and Flag='S'";
                                comm.Parameters.Clear();
                                comm.Parameters.AddWithValue("@state", state);
                                comm.Connection = con;
                                dr3 = comm.ExecuteReader();
                                if (dr3.Read())
                                {
                                    state = dr3["Nationality"].ToString();
                                    statename = dr3["State"].ToString();
                                }
                                dr3.Dispose();
                                comm.Dispose();
                            }
                        }
                        // Tender is read with its own query on the same bill key. A blank value
                        // leaves the tender field as it was.
                        SqlDataAdapter sda2 = new SqlDataAdapter("Select Tender as tenderamt from POS_BILL_TRN where dt=@dt and POSID=@poscode and BILL_NO=@billno", con);
                        sda2.SelectCommand.Parameters.AddWithValue("@dt", dt.ToString("yyyy/MM/dd"));
                        sda2.SelectCommand.Parameters.AddWithValue("@poscode", poscode ?? "");
                        sda2.SelectCommand.Parameters.AddWithValue("@billno", BillNo ?? "");
                        DataSet ds2 = new DataSet();
                        sda2.Fill(ds2);
                        foreach (DataRow dr4 in ds2.Tables[0].Rows)
                        {
                            if (dr4["tenderamt"].ToString() != "")
                            {
                                tender = Convert.ToDouble(dr4["tenderamt"]);
                            }
                        }
                        SqlDataAdapter sdarec = new SqlDataAdapter("Select a.CC_No,b.Sett_Typ,b.SETT_DESC,a.Amount from POS_REC_TRN a, POS_SETTLEMENT_MST b where a.SETTID=b.ID and dt=@dt and POSID=@poscode and BILL_NO=@billno", con);
                        sdarec.SelectCommand.Parameters.AddWithValue("@dt", dt.ToString("yyyy/MM/dd"));
                        sdarec.SelectCommand.Parameters.AddWithValue("@poscode", poscode ?? "");
                        sdarec.SelectCommand.Parameters.AddWithValue("@billno", BillNo ?? "");
                        DataSet dsrec = new DataSet();
                        sdarec.Fill(dsrec);
                        // Each receipt adds its settlement description and amount at matching
                        // indexes.
                        foreach (DataRow dr4 in dsrec.Tables[0].Rows)
                        {
                            arpaymode.Add(dr4["SETT_DESC"].ToString());
                            arpayamt.Add(dr4["Amount"].ToString());
                            if (dr4["CC_No"].ToString() != "" && dr4["Sett_Typ"].ToString() == "P")
                            {
                                strcardno = dr4["CC_No"].ToString();
                                SqlDataAdapter sdacard = new SqlDataAdapter("select session from POS_card_trn_DATA where c_no=@cno and trn_refno=@billno and dt=@dt", con);
                                sdacard.SelectCommand.Parameters.AddWithValue("@cno", dr4["CC_No"].ToString());
                                sdacard.SelectCommand.Parameters.AddWithValue("@billno", BillNo ?? "");
                                sdacard.SelectCommand.Parameters.AddWithValue("@dt", dt.ToString("yyyy/MM/dd"));
                                DataSet dscard = new DataSet();
                                sdacard.Fill(dscard);
                                foreach (DataRow dr5 in dscard.Tables[0].Rows)
                                {
                                    strsession = dr5["session"].ToString();
                                    SqlDataAdapter sdacard2 = new SqlDataAdapter("select * from POS_card_master_DATA where Card_No=@cardno and Session=@session", con);
                                    sdacard2.SelectCommand.Parameters.AddWithValue("@cardno", strcardno);
                                    sdacard2.SelectCommand.Parameters.AddWithValue("@session", strsession);
                                    DataSet dscard2 = new DataSet();
                                    sdacard2.Fill(dscard2);
                                    foreach (DataRow dr6 in dscard2.Tables[0].Rows)
                                    {
                                        balance = Convert.ToDouble(dr6["Balance"]);
                                        DataSet dsitm = global.getdataset("select Refundable from POS_CARD_TYPE_MST where Code='" + dr6["Type"].ToString().Replace("'", "''") + "'", "tbld");
                                        foreach (DataRow dritm in dsitm.Tables[0].Rows)
                                        {
                                            refundable = Convert.ToDouble(dritm["Refundable"]);
                                        }
                                    }
                                }
                            }
                        }
                        UserID = dr1["UID"].ToString();
                        pax = dr1["pax"].ToString();
                        // This second assignment overwrites the HH:mm value set above, so the time
                        // printed on the bill carries seconds.
                        time = Convert.ToDateTime(dr1["Time"]).ToString("HH:mm:ss");
                        // A blank Total leaves billamt unchanged. Gross Amount prints this figure,
                        // not a sum of the lines.
                        if (dr1["Total"].ToString() != "")
                            billamt = Convert.ToDouble(dr1["Total"]);

                        // Sums taxable amount (column 0) and tax (column 1) per tax code for this
                        // bill, in print order (prnord). Column 4 is the tax name.
                        SqlDataAdapter sdatax = new SqlDataAdapter("Select sum(taxonamt),sum(taxamt),a.taxID,b.prnord,B.TAXNAME from POS_TAX_TRN a,POS_taxCode b where a.taxID=b.ID and dt=@dt and POSID=@poscode and BILL_No=@billno group by prnord,a.taxID,B.TAXNAME order by prnord ", con);
                        sdatax.SelectCommand.Parameters.AddWithValue("@dt", dt.ToString("yyyy/MM/dd"));
                        sdatax.SelectCommand.Parameters.AddWithValue("@poscode", poscode ?? "");
                        sdatax.SelectCommand.Parameters.AddWithValue("@billno", BillNo ?? "");

                        DataSet dstax = new DataSet();
                        sdatax.Fill(dstax);
                        foreach (DataRow dr4 in dstax.Tables[0].Rows)
                        {
                            strtaxdesc.Add(dr4[4].ToString());
                            dbltaxable.Add(dr4[0].ToString());
                            dbltax.Add(dr4[1].ToString());
                        }
                        // Only orders whose STS is not 'C' contribute items. tbl and stw are
                        // overwritten per order, so the last order read supplies the table and
                        // steward shown.
                        SqlDataAdapter sda2ord = new SqlDataAdapter("Select * from POS_Order_trn where Bill_No=@billno and POSID=@poscode and STS<>'C' and dt=@dt", con);
                        sda2ord.SelectCommand.Parameters.AddWithValue("@billno", BillNo ?? "");
                        sda2ord.SelectCommand.Parameters.AddWithValue("@poscode", poscode ?? "");
                        sda2ord.SelectCommand.Parameters.AddWithValue("@dt", dt.ToString("yyyy/MM/dd"));
                        DataSet ds2ord = new DataSet();
                        sda2ord.Fill(ds2ord);
                        string strvariants = "";
                        foreach (DataRow dr4 in ds2ord.Tables[0].Rows)
                        {
                                // Order numbers are gathered with a trailing comma each. For
                                // example, orders 12 and 13 give "12,13,", and the last comma is
                                // cut after the loop.
                                Order_No = Order_No + dr4["Order_No"].ToString() + ",";
                                
                            tbl = dr4["tbl"].ToString();
                            stw = findstewardname(dr4["stw"].ToString());
                            // Items come ordered by Main_Item and then S_No. That order sets the
                            // printed sequence and decides which row becomes the target when later
                            // rows merge into it.
                            SqlDataAdapter sda2itm = new SqlDataAdapter("Select * from POS_Item_trn where Order_No=@orderno and POSID=@poscode and dt=@dt order by Main_Item,S_No", con);
                            sda2itm.SelectCommand.Parameters.AddWithValue("@orderno", dr4["Order_No"].ToString());
                            sda2itm.SelectCommand.Parameters.AddWithValue("@poscode", poscode ?? "");
                            sda2itm.SelectCommand.Parameters.AddWithValue("@dt", dt.ToString("yyyy/MM/dd"));
                            DataSet ds2itm = new DataSet();
                            sda2itm.Fill(ds2itm);

                            foreach (DataRow dr4item in ds2itm.Tables[0].Rows)
                            {
                                string strname = finditemName(Convert.ToInt32(dr4item["ItemID"]), poscode, dr4["Order_No"].ToString(), dr4item["S_NO"].ToString());

                                // Discounts are grouped by their percentage text, adding qty ×
                                // rate × percent / 100. Example: qty 2 at rate 150 with "10" adds
                                // 30, and a later qty 1 at 100 with "10" brings that group to 40.
                                // Because the key is text, "10" and "10.00" form separate groups.
                                if (strdiscount.Contains(dr4item["Item_DISC"].ToString()))
                                {
                                    dbldiscount[strdiscount.IndexOf(dr4item["Item_DISC"].ToString())] = Convert.ToDouble(dbldiscount[strdiscount.IndexOf(dr4item["Item_DISC"].ToString())]) + (Convert.ToDouble(dr4item["Item_Qty"].ToString()) * Convert.ToDouble(dr4item["Item_Rate"].ToString()) * Convert.ToDouble(dr4item["Item_DISC"].ToString()) / 100);
                                }
                                else
                                {
                                    // A zero percentage never starts a group, so items without a
                                    // discount add no line.
                                    if (Convert.ToDouble(dr4item["Item_DISC"].ToString()) != 0)
                                    {
                                        strdiscount.Add(dr4item["Item_DISC"].ToString());
                                        dbldiscount.Add(Convert.ToDouble(dr4item["Item_Qty"].ToString()) * Convert.ToDouble(dr4item["Item_Rate"].ToString()) * Convert.ToDouble(dr4item["Item_DISC"].ToString()) / 100);

                                    }
                                }
                                // The variant string is reset for every item row, so variants
                                // never carry over from the previous item.
                                strvariants = "";
                                SqlDataAdapter sda1var = new SqlDataAdapter("Select * from POS_Variant_Trn a,POS_Variant b where a.variant_Code=b.Variant_Code   and POSid=@poscode and Order_No=@orderno and a.ITEMid=@itemid and S_No=@sno", con);
                                sda1var.SelectCommand.Parameters.AddWithValue("@poscode", poscode ?? "");
                                sda1var.SelectCommand.Parameters.AddWithValue("@orderno", dr4["Order_No"].ToString());
                                sda1var.SelectCommand.Parameters.AddWithValue("@itemid", dr4item["ITEMid"].ToString());
                                sda1var.SelectCommand.Parameters.AddWithValue("@sno", dr4item["S_No"].ToString());
                                DataSet ds1var = new DataSet();
                                sda1var.Fill(ds1var);
                                // Variant names are joined with a trailing slash each. For
                                // example, Large and Spicy give "Large/Spicy/", and an item
                                // without variants gives an empty string, which also takes part in
                                // the merge test below.
                                foreach (DataRow dr4var in ds1var.Tables[0].Rows)
                                {
                                    strvariants = strvariants + dr4var["Variant_Name"].ToString() + "/";
                                }
                                // A line merges into the first earlier row with the same id, name
                                // and variant string; its quantity is added to that row, whose
                                // rate applies.
                                int same = Enumerable.Range(0, variants.Count).FirstOrDefault(y => (string)itemcode[y] == dr4item["Itemid"].ToString() && (string)itemname[y] == strname && (string)variants[y] == strvariants, -1);
                                if (same >= 0)
                                {
                                    // Example: an earlier row of item 5 with quantity "1",
                                    // followed by a matching row of quantity 2, leaves 3.0 at that
                                    // index. The first row's rate is kept.
                                    itemqty[same] = Convert.ToDouble(itemqty[same]) + Convert.ToDouble(dr4item["Item_Qty"].ToString());
                                }
                                else
                                {
                                    // A new line adds one entry to each parallel list. findhsncode
                                    // costs one query per new line and finditemunit up to two,
                                    // while merged lines skip both.
                                    itemcode.Add(dr4item["ItemID"].ToString());
                                    itemname.Add(strname);
                                    itemqty.Add(dr4item["Item_Qty"].ToString());
                                    itemrate.Add(dr4item["Item_Rate"].ToString());
                                    itemhsn.Add(findhsncode(dr4item["ItemID"].ToString()));
                                    itemRemark.Add(dr4item["Item_Remark"].ToString());
                                    variants.Add(strvariants);
                                    itemcombo.Add("");
                                    UOM.Add(finditemunit(Convert.ToInt32(dr4item["ItemID"].ToString())));
                                }
                                if (blMSTcode == true)
                                {
                                    if (dr4item["Item_typ"].ToString() == "C")
                                    {
                                        SqlDataAdapter sda1 = new SqlDataAdapter("select c.Item_desc,a.combo_qty,a.item_code,a.combo_code from POS_combo_Detail a,POS_combo_Item_mst b,POS_item_mst c where a.combo_code=b.ITEM_CODE and a.item_code=b.COMBO_CODE and b.item_Code=c.Item_Code and Order_No=@orderno and POS_CODE=@poscode and dt=@dt and a.item_code=@itemcode and SN=@sno ", con);
                                        sda1.SelectCommand.Parameters.AddWithValue("@orderno", dr4["Order_No"].ToString());
                                        sda1.SelectCommand.Parameters.AddWithValue("@poscode", poscode ?? "");
                                        sda1.SelectCommand.Parameters.AddWithValue("@dt", dt.ToString("yyyy/MM/dd"));
                                        sda1.SelectCommand.Parameters.AddWithValue("@itemcode", dr4item["item_code"].ToString());
                                        sda1.SelectCommand.Parameters.AddWithValue("@sno", dr4item["S_No"].ToString());
                                        DataSet ds1 = new DataSet();
                                        sda1.Fill(ds1);

                                        foreach (DataRow dr3 in ds1.Tables[0].Rows)
                                        {
                                            if (itemcombo.Contains(dr3["item_code"].ToString() + dr3["combo_code"].ToString()))
                                            {
                                                itemqty[itemcombo.IndexOf(dr3["item_code"].ToString() + dr3["combo_code"].ToString())] = Convert.ToDouble(itemqty[itemcombo.IndexOf(dr3["item_code"].ToString() + dr3["combo_code"].ToString())]) + Convert.ToDouble(dr4item["Item_Qty"].ToString());
                                            }
                                            else
                                            {
                                                itemcode.Add(dr3["item_code"].ToString());
                                                itemname.Add("##" + dr3["Item_desc"].ToString());
                                                itemqty.Add(dr3["combo_qty"].ToString());
                                                itemrate.Add("0");
                                                itemcombo.Add(dr3["item_code"].ToString() + dr3["combo_code"].ToString());
                                                itemRemark.Add("");
                                                itemhsn.Add("");
                                                UOM.Add("");
                                                Batch.Add("");
                                                MRP.Add("");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Removes the trailing comma. The check avoids Substring with a negative
                    // length when no order was found.
                    if (Order_No != "")
                    {
                        Order_No = Order_No.Substring(0, Order_No.Length - 1);
                    }
                    con.Close();
                    // The Remark column (reasons) is passed as billremark and the reason column
                    // (billreasons) as billreason. The format method chooses between them by bill
                    // status.
                    string strprint = BillPrintFormat7(Header, Footer, billBefore, billAfter, PosName, BillNo, dt, time, UserID, itemcode, itemname, itemrate, itemqty, ShowFlag, strtaxdesc, dbltaxable, dbltax, billamt, postype, tbl, stw, tender, strdiscount, dbldiscount, GuestName, GuestAddress1, GuestAddress2, guestPhone, gstin, state, statename, billstatus, reasons, billreasons);
                    return strprint;
                }
            }
            catch (Exception)
            {
                // Any failure while loading yields an empty string instead of a bill, so callers
                // cannot tell an error from an empty result.
                return "";
            }
        }

        /// <summary>
        /// Adds a handler to the static ServicePointManager. HTTPS connections made through it then
        /// accept a server certificate only when there are no SSL policy errors. Each call adds the
        /// handler once more.
        /// </summary>
        public static void SetCertificatePolicy()
        {
           
             ServicePointManager.ServerCertificateValidationCallback += RemoteCertificateValidate;
        }

        private static bool RemoteCertificateValidate( object sender, X509Certificate cert, X509Chain chain, System.Net.Security.SslPolicyErrors error)
        {
            // Any policy error, such as a name mismatch or an untrusted chain, makes the handshake
            // fail.
            return error == System.Net.Security.SslPolicyErrors.None; }
     // Main Print Format
        private string BillPrintFormat7(string Header, string Footer, int billBefore, int billAfter, string posName, string BillNo, DateTime dt, string time, string uid, System.Collections.ArrayList itemcode, System.Collections.ArrayList itemname, System.Collections.ArrayList itemRate, System.Collections.ArrayList itemqty, bool ShowFlag, System.Collections.ArrayList strtaxdesc, System.Collections.ArrayList dbltaxable, System.Collections.ArrayList dbltax, double billamt, string postype, string tbl, string stw, double tender, System.Collections.ArrayList strdiscount, System.Collections.ArrayList dbldiscount, string GuestName, string GuestAddress1, string GuestAddress2, string guestPhone, string gstin, string state, string statename, string billstatus, string billremark, string billreason)
        {
            try
            {
                string strprn = "";
                double dblbillamt = 0;
                using (MemoryStream ms = new MemoryStream())
                using (BinaryWriter Writer = new BinaryWriter(ms))
                {
                    // ESC @ resets the printer to its defaults before anything else is sent.
                    if (ShowFlag == false)
                    {
                        //Write Initialize Sequence 
                        strprn = strprn + System.Convert.ToChar(27).ToString() + System.Convert.ToChar(64).ToString();
                    }
                    // The loop runs from 0 to billBefore inclusive, so it emits billBefore + 1
                    // line feeds. A value of 2, for example, gives 3 blank lines.
                    for (int x = 0; x <= billBefore; x++)
                    {
                        strprn = strprn + "\n";
                    }
                    string compname = "";
                    using SqlConnection con = new SqlConnection(global.Getconnectionstring());
                    con.Open();
                    // Company name comes from POS_Comp through global.Getconnectionstring. If
                    // there are several rows, the last one read is used.
                    SqlDataAdapter sda1 = new SqlDataAdapter("select comp_Name from POS_Comp ", con);
                    DataSet dt1 = new DataSet();
                    sda1.Fill(dt1);
                    foreach (DataRow dr1 in dt1.Tables[0].Rows)
                    {
                        compname = dr1[0].ToString();
                    }
                    con.Close();
                    if (ShowFlag == false)
                    {
                        //Center alignment 
                        strprn = strprn + System.Convert.ToChar(27).ToString() + System.Convert.ToChar(97).ToString() + System.Convert.ToChar(1).ToString() + "\n";
                    }
                    // The status banner for NC ("Q") or cancelled ("C") bills has no line break of
                    // its own. The company name that follows begins directly after it.
                    if (billstatus == "Q")
                    {
                        strprn = strprn + "NC Bill";
                    }
                    if (billstatus == "C")
                    {
                        strprn = strprn + "Cancelled Bill";
                    }
                    if (ShowFlag == true)
                    {
                        strprn = strprn + compname + "\n";	//Company Name

                    }
                    else
                    {
                        // ESC ! 16 selects double-height characters for the company name.
                        strprn = strprn + System.Convert.ToChar(27).ToString() + "!" + System.Convert.ToChar(16).ToString() + compname + "\n";	//Company Name
                    }
                    if (ShowFlag == true)
                    {
                        strprn = strprn + Header + "\n";	//Pos Address

                    }
                    else
                    {
                        // ESC ! 8 selects emphasised (bold) characters for the header text.
                        strprn = strprn + System.Convert.ToChar(27).ToString() + "!" + System.Convert.ToChar(8).ToString() + Header + "\n";	//Pos Address
                    }

                    // Values are padded to fixed widths (bill number 10, UID 7, time 6) so the
                    // labels line up. Longer values are not cut and push the line past 32
                    // characters.
                    strprn = strprn + "Bill No: " + BillNo.PadRight(10) + " UID: " + uid.PadRight(7) + "\n";
                    strprn = strprn + "Date   : " + Convert.ToDateTime(dt).ToString("dd/MM/yyyy") + " Time: " + time.PadRight(6) + "\n";
                    // POS type "0" prints a table line and "3" a room line. Any other type prints
                    // neither.
                    if (postype == "0")
                    {
                        strprn = strprn + "Table  : " + tbl.PadRight(10) + " Stw: " + stw.PadRight(7) + "\n";
                    }
                    if (postype == "3")
                    {
                        strprn = strprn + "Room  : " + tbl.PadRight(10) + " Stw: " + stw.PadRight(7) + "\n";
                    }
                    strprn = strprn + "--------------------------------" + "\n";
                    strprn = strprn + "Item Name            Qty  Amount" + "\n";
                    if (ShowFlag == true)
                    {

                        strprn = strprn + "--------------------------------" + "\n";

                    }
                    else
                    {

                        // ESC ! 0 returns to normal characters before the item lines.
                        strprn = strprn + System.Convert.ToChar(27).ToString() + "!" + System.Convert.ToChar(0).ToString() + "--------------------------------" + "\n";

                    }
                    // Each item line is name 20 + quantity 4 + amount 8 = 32 characters. The
                    // amount is rate × quantity. For example, "Tea" with qty 2 at 15 prints "Tea"
                    // padded to 20, then "   2", then "   30.00".
                    for (int y = 0; y <= itemname.Count - 1; y++)
                        {
                        // A name longer than 20 characters prints its first 20 characters on the
                        // item line. The rest follows on its own line, padded to 32. Combo names
                        // carry the "##" prefix in their text.
                        if (itemname[y].ToString().Length > 20)
                        {
                            strprn = strprn + itemname[y].ToString().Substring(0, 20) + itemqty[y].ToString().PadLeft(4) + (Convert.ToDouble(itemRate[y]) * Convert.ToDouble(itemqty[y])).ToString("0.00").PadLeft(8) + "\n";
                            strprn = strprn + itemname[y].ToString().Substring(20).PadRight(32) + "\n";
                        }
                        else
                        {
                            strprn = strprn + itemname[y].ToString().PadRight(20) + itemqty[y].ToString().PadLeft(4) + (Convert.ToDouble(itemRate[y]) * Convert.ToDouble(itemqty[y])).ToString("0.00").PadLeft(8) + "\n";
                        }
                        // Sub Total is summed from the printed lines. The Gross Amount below
                        // instead uses the stored bill total.
                        dblbillamt = dblbillamt + (Convert.ToDouble(itemqty[y]) * Convert.ToDouble(itemRate[y]));
                    }

                    strprn = strprn + "--------------------------------" + "\n";
                    
                    if (ShowFlag == true)
                    {
                        // Label padded to 22 plus the amount right-aligned in 10 gives 32
                        // characters.
                        strprn = strprn + "Sub Total             " + dblbillamt.ToString("0.00").PadLeft(10) + "\n";
                    }
                    else
                    {
                        strprn = strprn + System.Convert.ToChar(27).ToString() + "!" + System.Convert.ToChar(8).ToString() + "Sub Total             " + dblbillamt.ToString("0.00").PadLeft(10) + "\n";

                    }
                    string strdiscper = "";

                    for (int x = 0; x <= strdiscount.Count - 1; x++)
                    {
                        // Only groups with a non-zero amount print. For example, key "10" with 40
                        // prints "Discount 10.00%" padded to 22, then "40.00" right-aligned in 10.
                        if (Convert.ToDouble(dbldiscount[x]) != 0)
                        {
                            strdiscper = "Discount " + Convert.ToDouble(strdiscount[x].ToString()).ToString("0.00") + "%";
                            strprn = strprn + strdiscper.PadRight(22) + Convert.ToDouble(dbldiscount[x]).ToString("0.00").PadLeft(10) + "\n";
                        }
                    }
                    for (int x = 0; x <= strtaxdesc.Count - 1; x++)
                    {
                        // Tax rows with zero tax are skipped, even when their taxable amount is
                        // non-zero.
                        if (Convert.ToDouble(dbltax[x]) != 0)
                        {
                            strprn = strprn + strtaxdesc[x].ToString().PadRight(22) + Convert.ToDouble(dbltax[x]).ToString("0.00").PadLeft(10) + "\n";
                        }
                    }

                    strprn = strprn + "--------------------------------" + "\n";
                    if (ShowFlag == true)
                    {
                        strprn = strprn + "Gross Amount".PadRight(22) + billamt.ToString("0.00").PadLeft(10) + "\n";
                    }
                    else
                    {
                        // ESC ! 16 prints the gross amount in double height.
                        strprn = strprn + System.Convert.ToChar(27).ToString() + "!" + System.Convert.ToChar(16).ToString() + "Gross Amount".PadRight(22) + billamt.ToString("0.00").PadLeft(10) + "\n";
                    }
                    strprn = strprn + "--------------------------------" + "\n";
                    // The paid and change lines appear only when a tender was recorded. Change is
                    // tender − bill total. For example, 500 tendered on 432.50 prints a return of
                    // 67.50, and a tender below the total prints a negative figure.
                    if (tender != 0)
                    {
                        strprn = strprn + "Paid Amount".PadRight(21) + tender.ToString("0.00").PadLeft(10) + "\n";
                        strprn = strprn + "Return Amount".PadRight(21) + (tender - billamt).ToString("0.00").PadLeft(10) + "\n";
                        strprn = strprn + "--------------------------------" + "\n";
                    }
                    // The guest block appears only when a guest name is present. Inside it, each
                    // address, phone and GSTIN line is printed only when that value is non-empty.
                    if (GuestName != "")
                    {
                        strprn = strprn + "Name: " + GuestName.PadRight(26) + "\n";
                        if (GuestAddress1 != "")
                        {
                            strprn = strprn + "Address: " + GuestAddress1.PadRight(23) + "\n";
                        }
                        if (GuestAddress2 != "")
                        {
                            strprn = strprn + GuestAddress2.PadRight(23) + "\n";
                        }
                        if (guestPhone != "")
                        {
                            strprn = strprn + "Phone: " + guestPhone.PadRight(26) + "\n";
                        }
                        if (gstin != "")
                        {
                            strprn = strprn + "GSTIN: " + gstin.PadRight(26) + "\n";
                        }
                    }
                    // NC and cancelled bills always print the reason column, even when it is
                    // empty. Other bills print the Remark column only when it has text.
                    if (billstatus == "Q" || billstatus == "C")
                    {
                        strprn = strprn + billreason + "\n";
                    }

                    else
                    {
                        if (billremark != "")
                        {
                            strprn = strprn + billremark + "\n";
                        }
                    }
                    // NC bills get two blank lines and a signature caption for authorisation.
                    if (billstatus == "Q")
                    {
                        strprn = strprn + "\n"; strprn = strprn + "\n";
                        strprn = strprn + "              Auth. Signature\n";
                    }




                    if (ShowFlag == true)
                    {

                        strprn = strprn + Footer + "\n";	//Footer Note
                    }
                    else
                    {

                        // ESC ! 8 prints the footer text in emphasised characters.
                        strprn = strprn + System.Convert.ToChar(27).ToString() + "!" + System.Convert.ToChar(8).ToString() + Footer + "\n";	//Footer Note
                    }
                    // As with billBefore, this loop emits billAfter + 1 line feeds.
                    for (int x = 0; x <= billAfter; x++)
                    {
                        strprn = strprn + "\n";
                    }
                    if (ShowFlag == false)
                    {
                        // ESC i is the ESC/POS paper-cut command and ends the printer stream.
                        strprn = strprn + System.Convert.ToChar(27).ToString() + "i";
                    }

                    Writer.Write(strprn);
                    Writer.Flush();
                }
                return strprn;
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
