/*
 * Builds the text of a printed bill in one of two layouts into an in-memory byte buffer and, when
 * raw printer output is wanted, sends that buffer to each bill printer listed for this machine.
 * Both methods take the same path: optional init sequence and leading blank lines, logo, company
 * name and header, bill and guest details, a 42-column item table, discounts, taxes, totals and
 * payments, guest and card details, footer, optional QR codes from POS_Config, and trailing blank
 * lines. ShowFlag true produces plain text with no escape sequences and sends nothing. Text is
 * gathered in one string and written to the BinaryWriter in two chunks, with the RenderLogo and
 * RenderQR writes falling around them, so the order of writes decides where those images land.
 * Format25 adds a quantity total, category taxable lines and a loyalty balance, while Format26
 * adds paid and return amounts.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;

namespace SmartPrint
{
    partial class BillPrint
    {
        /// <summary>
        /// Returns true once the bill is built and, in raw mode, handed to every matching printer,
        /// and false after any exception has been shown in a message box. itemname, itemqty,
        /// itemRate and variants are read by the same index, as are strdiscount and dbldiscount,
        /// strtaxdesc and dbltax, and catName and catAmt. A partner list shorter than its driving
        /// list throws, and the method ends on the false path.
        /// </summary>
        bool BillPrintFormat25(string Header, string Footer, int billBefore, int billAfter, string posName, string BillNo, DateTime dt, string time, string uid, ArrayList itemcode, ArrayList itemname, ArrayList itemRate, ArrayList itemqty, bool ShowFlag, ArrayList strtaxdesc, ArrayList dbltaxable, ArrayList dbltax, double billamt, string postype, string tbl, string stw, double tender, ArrayList strdiscount, ArrayList dbldiscount, string GuestName, string GuestAddress1, string GuestAddress2, string guestPhone, string gstin, string state, string statename, string billstatus, string billremark, string billreason,string cardbalance,string cardno,string session,ArrayList variants,string compguest,double depositrefundable, string pax, ArrayList paymode, ArrayList payamt, string KOT, string RoomNo,string companyname,string guestid,double totalbillamount,ArrayList catName,ArrayList catAmt)
        {
            try
            {
                string stringToPrint = "";
                double total = 0;
                // ms outlives the using block below. Disposing bw closes ms, but
                // MemoryStream.ToArray still returns the written bytes after close, and the
                // printing step depends on that.
                MemoryStream ms = new MemoryStream();
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    // The init sequence is added only when raw printer output is wanted.
                    if (!ShowFlag)
                    {
                        stringToPrint = stringToPrint + (AsciiControlChars.Escape.ToString() + Convert.ToChar(64).ToString()); //to initialize printer
                    }

                    // The bound is inclusive, so billBefore 2 adds three newlines, 0 adds one, and
                    // a negative value adds none.
                    for (int i = 0; i <= billBefore; i++)
                    {
                        stringToPrint = stringToPrint + '\n';
                    }
                    //Center text:
                    stringToPrint = stringToPrint + (AsciiControlChars.Escape.ToString() + Convert.ToChar(97).ToString() + Convert.ToChar(1).ToString());
                    // stringToPrint has not been written yet, so the logo bytes enter the stream
                    // ahead of the init sequence, blank lines and centering text gathered so far.
                    // Those only reach the stream at the first bw.Write.
                    RenderLogo(bw);
                    // Status Q adds the NC banner and C adds the cancelled banner. Any other
                    // status adds no banner.
                    if (billstatus == "Q")
                    {
                        stringToPrint = stringToPrint + "***** NC Bill *****" + '\n';
                    }
                    if (billstatus == "C")
                    {
                        stringToPrint = stringToPrint + "***** Cancelled Bill *****" + '\n';
                    }
                    
                    // In raw mode the company name is preceded by an ESC ! sequence that sets the
                    // print mode. Plain mode prints the bare name.
                    if (ShowFlag)
                        stringToPrint = stringToPrint + global.CompName + '\n';
                    else
                        stringToPrint = stringToPrint + (AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + global.CompName + '\n');
                    if (ShowFlag)
                        stringToPrint = stringToPrint + Header + '\n';
                    else
                        stringToPrint = stringToPrint + AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + Header + '\n';
                    // With values that fit, the label, bill number, label and cashier take 10 + 12
                    // + 10 + 10 = 42 columns. PadRight never truncates, so longer values push the
                    // line past 42.
                    stringToPrint = stringToPrint + "Bill No : " + BillNo.PadRight(12) +"Cashier : " +uid.PadRight(10)+"\n";
                    stringToPrint = stringToPrint + ("Date    : " + dt.ToString("dd/MM/yyyy") + "  Time    : " + time.PadRight(10) + '\n');
                    // postype "0" prints a table line and "3" prints a room line, and both take
                    // the number from tbl. Other types print neither.
                    if (postype == "0")
                        stringToPrint = stringToPrint + "Table: " + tbl.PadRight(10) + "Pax: " + pax.PadRight(3) + "Stw: " + stw.PadRight(10) + '\n';
                    if (postype == "3")
                        stringToPrint = stringToPrint + "Room: " + tbl.PadRight(10) + "Pax: " + pax.PadRight(3) + "Stw: " + stw.PadRight(10) + '\n';
                    // A non-empty gstin puts the guest block here, near the top. Name and GSTIN
                    // always print, and company, each address line, phone and state print only
                    // when non-empty. With an empty gstin the guest block is printed further down
                    // instead.
                    if (gstin != "")
                    {
                        stringToPrint = stringToPrint +"Name : "+ GuestName.PadRight(33) + '\n';
                        if(companyname!="")
                            stringToPrint = stringToPrint +"Company : "+ companyname.PadRight(30) + '\n';
                        if (GuestAddress1!="")
                            stringToPrint = stringToPrint + "Address : " + GuestAddress1.PadRight(30) + "\n" ;
                        if (GuestAddress2 != "")
                            stringToPrint = stringToPrint + GuestAddress2.PadRight(40) + "\n" ;
                        if (guestPhone != "")
                            stringToPrint = stringToPrint + "Phone : " + guestPhone.PadRight(32) + '\n';
                        stringToPrint = stringToPrint + "GSTIN : " + gstin.PadRight(32) + '\n';
                        if (statename != "")
                            stringToPrint = stringToPrint + "State : " + statename.PadRight(32) + '\n';
                    }
                    // The column header below lines up with the item rows: name 20, qty 3, a
                    // space, rate 7, a space, amount 10, for 42 columns in total.
                    stringToPrint = stringToPrint + "------------------------------------------" + '\n';
                    double totalqty = 0;
                    stringToPrint = stringToPrint + ("Item Name           Qty    Rate     Amount" + '\n');

                    if (ShowFlag)
                        stringToPrint = stringToPrint + ("------------------------------------------" + '\n');
                    else
                        stringToPrint = stringToPrint + (AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(0).ToString() + "------------------------------------------" + '\n');
                    //Print detail of body
                    for (int iLoop = 0; iLoop <= itemname.Count - 1; iLoop++)
                    {
                        // Names longer than 20 characters are split: the first 20 go on the item
                        // row and the rest goes on its own line padded to 40. Example: "Paneer
                        // Butter Masala Half" prints "Paneer Butter Masala" with the figures, then
                        // " Half". With qty 2 and rate 150 the figures are "  2", " 150.00" and "
                        // 300.00".
                        if (itemname[iLoop].ToString().Length > 20) {
                            // Quantity is printed with its own ToString, not a number format, so a
                            // quantity such as 1.5 appears as written. A value wider than its pad
                            // is not cut and widens the row.
                            stringToPrint = stringToPrint + itemname[iLoop].ToString().Substring(0, 20) + itemqty[iLoop].ToString().PadLeft(3) + " " + Convert.ToDouble(itemRate[iLoop]).ToString("0.00").PadLeft(7) + " " + (Convert.ToDouble(itemRate[iLoop]) * Convert.ToDouble(itemqty[iLoop])).ToString("0.00").PadLeft(10) + "\n";
                            stringToPrint = stringToPrint + itemname[iLoop].ToString().Substring(20).PadRight(40) + "\n"; 
                        }
                        else
                            stringToPrint = stringToPrint + itemname[iLoop].ToString().PadRight(20) + itemqty[iLoop].ToString().PadLeft(3) + " " + Convert.ToDouble(itemRate[iLoop]).ToString("0.00").PadLeft(7) + " " + (Convert.ToDouble(itemRate[iLoop]) * Convert.ToDouble(itemqty[iLoop])).ToString("0.00").PadLeft(10) + '\n';
                        // totalqty feeds the quantity column of the Sub Total line, where the "0"
                        // format rounds fractional totals to a whole number.
                        totalqty=totalqty+Convert.ToDouble(itemqty[iLoop]);
                        // variants must have an entry for every item; a non-empty entry adds a
                        // line under the item.
                        if (variants[iLoop].ToString() != "")
                            stringToPrint = stringToPrint +variants[iLoop].ToString().PadRight(40)+ '\n';
                        // total is the sum of qty × rate before discounts and taxes. It is
                        // independent of billamt, which comes from the caller and drives Gross
                        // Amount and the UPI amount.
                        total = total + Convert.ToDouble(itemqty[iLoop]) * Convert.ToDouble(itemRate[iLoop]);
                    }
                    //Print footer
                    stringToPrint = stringToPrint + ("------------------------------------------" + '\n');
                    // The Sub Total line is a 20-character label, totalqty padded to 3 and total
                    // padded to 19, which gives 42 columns.
                    if (ShowFlag)
                        stringToPrint = stringToPrint + ("Sub Total           " + totalqty.ToString("0").PadLeft(3) + total.ToString("0.00").PadLeft(19) + '\n');
                    else
                        stringToPrint = stringToPrint + (AsciiControlChars.Escape.ToString() + "!"+Convert.ToChar(8).ToString()+"Sub Total           " + totalqty.ToString("0").PadLeft(3) + total.ToString("0.00").PadLeft(19) + '\n');
                    string temp = "";
                    for (int i = 0; i <= strdiscount.Count - 1; i++)
                    {
                        // Discounts with a zero amount are skipped. The label is strdiscount as
                        // given, padded to 32, followed by the amount padded to 10.
                        if (Convert.ToDouble(dbldiscount[i]) != 0)
                        {
                            temp =strdiscount[i].ToString() ;
                            stringToPrint = stringToPrint + (temp.PadRight(32)+Convert.ToDouble(dbldiscount[i]).ToString("0.00").PadLeft(10) + '\n');
                        }
                    }
                    stringToPrint = stringToPrint + "------------------------------------------"+'\n';
                    // Every category prints, including those with a zero amount, labelled with its
                    // name plus " Taxable".
                    for (int i = 0; i <= catName.Count - 1; i++)
                    {
                        temp = catName[i].ToString()+" Taxable";
                        stringToPrint = stringToPrint + (temp.PadRight(32) + Convert.ToDouble(catAmt[i]).ToString("0.00").PadLeft(10) + '\n');
                    }
                    // Zero tax amounts are skipped. Descriptions pad to 30 and amounts to 12 in
                    // this layout.
                    for (int i = 0; i <= strtaxdesc.Count - 1; i++)
                    {
                        if (Convert.ToDouble(dbltax[i]) != 0)
                            stringToPrint = stringToPrint + (strtaxdesc[i].ToString().PadRight(30)+ Convert.ToDouble(dbltax[i]).ToString("0.00").PadLeft(12) + '\n');
                    } 
                    stringToPrint = stringToPrint + ("------------------------------------------" + '\n');
                    // The raw branch uses a different mode byte and narrower padding, label 12
                    // plus amount 9, so the line is 21 characters. The plain branch uses 32 plus
                    // 10.
                    if (ShowFlag)
                        stringToPrint = stringToPrint + (("Gross Amount".PadRight(32)) + billamt.ToString("0.00").PadLeft(10) + '\n');
                    else
                        stringToPrint = stringToPrint + (AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(32).ToString() +"Gross Amount".PadRight(12)+ billamt.ToString("0.00").PadLeft(9)  + '\n');
                    if (ShowFlag)
                        stringToPrint = stringToPrint + ("------------------------------------------" + '\n');
                    else
                        stringToPrint = stringToPrint + (AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(0).ToString() + "------------------------------------------" + '\n');
                    // The Total of Bills line appears only when totalbillamount is non-zero.
                    if (totalbillamount != 0)
                    {
                        if (ShowFlag)
                            stringToPrint = stringToPrint + "Total of Bills".PadRight(30) + totalbillamount.ToString("0.00").PadLeft(10) + '\n';
                        else
                            stringToPrint = stringToPrint + AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Total of Bills".PadRight(30) + totalbillamount.ToString("0.00").PadLeft(10) + '\n';
                    }
                    bool flag = false;

                    // arpaymode and arpayamt are read by the same index. flag records that at
                    // least one payment row printed, so the closing separator appears only when
                    // there is a row.
                    for (int i = 0; i <= arpaymode.Count - 1; i++)
                    {
                        flag = true;
                        stringToPrint = stringToPrint + arpaymode[i].ToString().PadRight(30) + Convert.ToDouble(arpayamt[i]).ToString("0.00").PadLeft(10) + '\n';
                    }
                    if (flag)
                        stringToPrint = stringToPrint + ("------------------------------------------" + '\n');

                    if (RoomNo != "")
                    {
                        stringToPrint = stringToPrint + ("Room No: "+RoomNo.PadRight(31) + '\n');
                    }
                    // The lower guest block prints only when there is no GSTIN and a guest name
                    // exists. All four lines print unconditionally, so an empty address or phone
                    // still yields a padded line.
                    if ((gstin == "" && GuestName != ""))
                    {
                        stringToPrint = stringToPrint + "Name : " + GuestName.PadRight(33) + '\n';
                        stringToPrint = stringToPrint + "Address : " + GuestAddress1.PadRight(30) + "\n";
                        stringToPrint = stringToPrint + GuestAddress2.PadRight(40) + "\n";
                        stringToPrint = stringToPrint + ("Phone : " + guestPhone.PadRight(32) + '\n');
                    }
                    // NC and cancelled bills both print billreason on the Comp. Guest line.
                    if (billstatus == "Q" || billstatus == "C")
                    {
                        stringToPrint = stringToPrint + "Comp. Guest: " + billreason  + '\n';
                    }
                    if (billremark != "")
                        stringToPrint = stringToPrint + billremark + '\n';
                    if (cardno!="")
                    {
                        try
                        {
                            stringToPrint = stringToPrint + ("Card No : " + (cardno+"/"+session).PadRight(30) +'\n');
                            stringToPrint = stringToPrint + ("Refundable :         " + depositrefundable.ToString("0.00").PadRight(19) + '\n');
                            stringToPrint = stringToPrint +("Balance : " + (Convert.ToDouble(cardbalance) - depositrefundable).ToString("0.00").PadRight(30) + '\n');
                        }
                        catch
                        { }
                    }
                    // NC bills end the body with two blank lines and a right-shifted signature
                    // caption.
                    if (billstatus == "Q")
                    {
                        stringToPrint = stringToPrint + '\n';
                        stringToPrint = stringToPrint + '\n';
                        stringToPrint = stringToPrint + "                    Auth. Signature\n";
                    }
                    //Print footer

                    bool flag_loyality = false;
                    // Every POS_Config row is read, and the last row with a non-empty
                    // Loyality_Active decides the flag. Convert.ToBoolean throws on text it cannot
                    // parse, which leads to the outer catch.
                    DataSet dsconfig = global.GetDataset("Select * from POS_Config", "tbl");
                    foreach (DataRow dr in dsconfig.Tables[0].Rows)
                    {
                        if (dr["Loyality_Active"].ToString() != "")
                            flag_loyality = Convert.ToBoolean(dr["Loyality_Active"]);
                    }
                    double sumloyalitypoint = 0;
                    if (flag_loyality == true)
                    {
                        // The query sums earned minus redeemed points for the guest. With no
                        // matching rows, SUM returns NULL, which reads as an empty string, so
                        // sumloyalitypoint stays 0.
                        SqlCommand lcmd = new SqlCommand("select sum(Earn_Point-Redim_Point) from POS_Loyalty_Trn where guestid=@guestid", global.conn);
                        lcmd.Parameters.AddWithValue("@guestid", guestid ?? "");
                        DataSet ds = new DataSet();
                        using (SqlDataAdapter da = new SqlDataAdapter(lcmd))
                            da.Fill(ds, "tbl");
                        lcmd.Dispose();
                        foreach (DataRow dr in ds.Tables[0].Rows)
                        {
                            if (dr[0].ToString() != "")
                                sumloyalitypoint = Convert.ToDouble(dr[0]);
                        }
                    }
                    // The balance block prints for any non-zero result, negative ones included.
                    // The value uses the default double formatting, not two decimals.
                    if (sumloyalitypoint != 0)
                    {
                        stringToPrint = stringToPrint + ("------------------------------------------" + '\n');
                        stringToPrint = stringToPrint + ("Loyalty Balance Point:" + sumloyalitypoint.ToString() + '\n');
                        stringToPrint = stringToPrint + ("------------------------------------------" + '\n');
                    }
                    if (ShowFlag)
                        stringToPrint = stringToPrint + (Footer + '\n');
                    else
                        stringToPrint = stringToPrint + AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + Footer + '\n';

                    // This first chunk carries everything from the init sequence through the
                    // footer. BinaryWriter encodes chars with its encoding, UTF-8 for this
                    // constructor, so a non-ASCII character in a name takes more than one byte.
                    bw.Write(stringToPrint.ToCharArray());

                    string myupiid = "";
                    string mymrntname = "";
                    // The payment QR is produced only in raw mode and only when the last
                    // POS_Config row has both a merchant name and a UPI ID. The link carries
                    // billamt with two decimals and INR as the currency, so billamt 432.5 gives
                    // am=432.50.
                    if (!ShowFlag)
                    {
                        DataSet dsfeed = global.GetDataset("select Merchant_Name,UPI_ID from POS_Config", "tbl");
                        foreach (DataRow dr in dsfeed.Tables[0].Rows)
                        {
                            mymrntname = dr["Merchant_Name"].ToString();
                            myupiid = dr["UPI_ID"].ToString();
                        }
                        if (myupiid != "" && mymrntname != "")
                        {
                            String q = "upi://pay?pa=" + myupiid + "&pn=" + mymrntname + "&am=" + billamt.ToString("0.00") + "&cu=INR";
                            printqrpayment(q);
                            // The QR output follows the first text chunk in the stream, so it
                            // appears below the footer.
                            RenderQR(bw);
                        }
                    }
                    if (!ShowFlag)
                    {
                        // mymrntname is reused here to hold FURL from the last POS_Config row. A
                        // non-empty value yields a second QR after the payment one.
                        DataSet dsfeed = global.GetDataset("select FURL from POS_Config", "tbl");
                        foreach (DataRow dr in dsfeed.Tables[0].Rows)
                        {
                            mymrntname = dr["FURL"].ToString();
                        }
                        if (mymrntname != "")
                        {
                            printqrpayment(mymrntname);
                            RenderQR(bw);
                        }
                    }
                    // The buffer is reset so that only the trailing part, billAfter + 1 newlines
                    // plus a closing escape sequence in raw mode, is written after the QR output.
                    stringToPrint = "";
                    for (int i = 0; i <= billAfter; i++)
                    {
                        stringToPrint = stringToPrint + '\n';
                    }
                    if(!ShowFlag)
                        stringToPrint = stringToPrint + AsciiControlChars.Escape.ToString() + "i";
                    bw.Write(stringToPrint.ToCharArray());
                    bw.Flush();
                }
                // Only raw mode sends anything. Each POS_Printer row flagged 'B' for this machine
                // receives the whole buffer, so two rows give two copies, and no rows means
                // nothing prints but the method still returns true.
                if (!ShowFlag)
                {
                    SqlCommand cmd = new SqlCommand();
                    cmd.CommandText = "select * from POS_Printer where Flag='B' and MachineName=@MachineName";
                    cmd.Parameters.AddWithValue("@MachineName", global.MachineName ?? "");
                    cmd.Connection = global.conn;
                    SqlDataReader dr = cmd.ExecuteReader();
                    using (dr)
                    while (dr.Read())
                    {
                        // ms.ToArray returns a fresh copy of the buffer on each call.
                        Print(dr["Printer"].ToString(), ms.ToArray());
  
                    }
                    dr.Dispose();
                    cmd.Dispose();
                }
                return true;
            }
            catch (Exception exp)
            {
                // This path is reached by any exception, including one from a Print call made
                // after earlier printers have already received the bill.
                MessageBox.Show(exp.Message, "Print Error");
                return false;
            }
        }

        /// <summary>
        /// Follows the same flow as BillPrintFormat25, with these differences: no quantity total,
        /// no category taxable lines and no loyalty balance. It adds a "Discount n%" label, Paid
        /// and Return lines, and prints the Room No line ahead of the payment separator. Before
        /// printing it also runs a D_Port check.
        /// </summary>
        bool BillPrintFormat26(string Header, string Footer, int billBefore, int billAfter, string posName, string BillNo, DateTime dt, string time, string uid, ArrayList itemcode, ArrayList itemname, ArrayList itemRate, ArrayList itemqty, bool ShowFlag, ArrayList strtaxdesc, ArrayList dbltaxable, ArrayList dbltax, double billamt, string postype, string tbl, string stw, double tender, ArrayList strdiscount, ArrayList dbldiscount, string GuestName, string GuestAddress1, string GuestAddress2, string guestPhone, string gstin, string state, string statename, string billstatus, string billremark, string billreason, string cardbalance, string cardno, string session, ArrayList variants, string compguest, double depositrefundable, string pax, ArrayList paymode, ArrayList payamt, string RoomNo, string companyname, double totalbillamount)
        {
            try
            {
                string stringToPrint = "";
                double total = 0;
                MemoryStream ms = new MemoryStream();
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    // The init sequence goes in only for raw output, as in the other layout.
                    if (!ShowFlag)
                    {
                        stringToPrint = stringToPrint + (AsciiControlChars.Escape.ToString() + Convert.ToChar(64).ToString()); //to initialize printer
                    }
                    // Inclusive bound, so billBefore + 1 newlines are added.
                    for (int i = 0; i <= billBefore; i++)
                    {
                        stringToPrint = stringToPrint + '\n';
                    }
                    //Center text:
                    stringToPrint = stringToPrint + (AsciiControlChars.Escape.ToString() + Convert.ToChar(97).ToString() + Convert.ToChar(1).ToString());
                    // As in the other layout, the logo bytes reach the stream before any of the
                    // text gathered so far.
                    RenderLogo(bw);
                    if (billstatus == "Q")
                    {
                        stringToPrint = stringToPrint + "***** NC Bill *****" + '\n';
                    }
                    if (billstatus == "C")
                    {
                        stringToPrint = stringToPrint + "***** Cancelled Bill *****" + '\n';
                    }
                    
                    if (ShowFlag)
                        stringToPrint = stringToPrint + global.CompName + '\n';
                    else
                        stringToPrint = stringToPrint + (AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + global.CompName + '\n');
                    if (ShowFlag)
                        stringToPrint = stringToPrint + Header + '\n';
                    else
                        stringToPrint = stringToPrint + AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + Header + '\n';
                    stringToPrint = stringToPrint + "Bill No : " + BillNo.PadRight(12) +"Cashier : " +uid.PadRight(10)+"\n";
                    stringToPrint = stringToPrint + ("Date    : " + dt.ToString("dd/MM/yyyy") + "  Time    : " +  time.PadRight(10) + '\n');
                    if (postype == "0")
                        stringToPrint = stringToPrint + "Table: " + tbl.PadRight(10) + "Pax: " + pax.PadRight(3) + "Stw: " + stw.PadRight(10) + '\n';
                    if (postype == "3")
                        stringToPrint = stringToPrint + "Room: " + tbl.PadRight(10) + "Pax: " + pax.PadRight(3) + "Stw: " + stw.PadRight(10) + '\n';
                    // In this layout the GSTIN block prints the address, second address, phone and
                    // state lines even when they are empty, as padded blank lines. Only the
                    // company line is optional.
                    if (gstin != "")
                    {
                        stringToPrint = stringToPrint +"Name : "+ GuestName.PadRight(33) + '\n';
                        if(companyname!="")
                            stringToPrint = stringToPrint +"Company : "+ companyname.PadRight(30) + '\n';
                        stringToPrint = stringToPrint +"Address : "+ GuestAddress1.PadRight(30) + "\n";
                        stringToPrint = stringToPrint + GuestAddress2.PadRight(40) + "\n" ;
                        stringToPrint = stringToPrint + "Phone : " + guestPhone.PadRight(32) + '\n';
                        stringToPrint = stringToPrint + "GSTIN : " + gstin.PadRight(32) + '\n';
                        stringToPrint = stringToPrint + "State : " + statename.PadRight(32) + '\n';
                    }

                    stringToPrint = stringToPrint + "------------------------------------------" + '\n';
                    stringToPrint = stringToPrint + ("Item Name           Qty    Rate     Amount" + '\n');
                    if (ShowFlag)
                        stringToPrint = stringToPrint + ("------------------------------------------" + '\n');
                    else
                        stringToPrint = stringToPrint + (AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(0).ToString() + "------------------------------------------" + '\n');
                    // The item rows use the same 20/3/7/10 column layout and the same split of
                    // names longer than 20 characters.
                    for (int iLoop = 0; iLoop <= itemname.Count - 1; iLoop++)
                    {
                        if (itemname[iLoop].ToString().Length > 20) {
                            stringToPrint = stringToPrint + itemname[iLoop].ToString().Substring(0, 20) + itemqty[iLoop].ToString().PadLeft(3) + " " + Convert.ToDouble(itemRate[iLoop]).ToString("0.00").PadLeft(7) + " " + (Convert.ToDouble(itemRate[iLoop]) * Convert.ToDouble(itemqty[iLoop])).ToString("0.00").PadLeft(10) + "\n";
                            stringToPrint = stringToPrint + itemname[iLoop].ToString().Substring(20).PadRight(40) + "\n" ;
                        }
                        else
                            stringToPrint = stringToPrint + itemname[iLoop].ToString().PadRight(20) + itemqty[iLoop].ToString().PadLeft(3) + " " + Convert.ToDouble(itemRate[iLoop]).ToString("0.00").PadLeft(7)  + " " + (Convert.ToDouble(itemRate[iLoop]) * Convert.ToDouble(itemqty[iLoop])).ToString("0.00").PadLeft(10) + '\n';
                        // variants must be at least as long as itemname, or the lookup throws into
                        // the outer catch.
                        if (variants[iLoop].ToString() != "")
                            stringToPrint = stringToPrint + variants[iLoop].ToString().PadRight(40) + '\n';
                        total = total + Convert.ToDouble(itemqty[iLoop]) * Convert.ToDouble(itemRate[iLoop]);
                    }
                    stringToPrint = stringToPrint + ("------------------------------------------" + '\n');
                    // There is no quantity column here: a 32-character label and the total padded
                    // to 10 make 42 columns.
                    if (ShowFlag)
                        stringToPrint = stringToPrint + ("Sub Total                       " + total.ToString("0.00").PadLeft(10) + '\n');
                    else
                        stringToPrint = stringToPrint + (AsciiControlChars.Escape.ToString() + "!"+Convert.ToChar(8).ToString()+"Sub Total                       " + total.ToString("0.00").PadLeft(10) + '\n');

                    //Print footer
                    string temp = "";
                    for (int i = 0; i <= strdiscount.Count - 1; i++)
                    {
                        if (Convert.ToDouble(dbldiscount[i]) != 0)
                        {
                            // The label wraps the strdiscount value, so "10" becomes "Discount
                            // 10%". The amount column shows dbldiscount, not a value computed from
                            // the percent.
                            temp = "Discount " + strdiscount[i].ToString() + "%";
                            stringToPrint = stringToPrint + (temp.PadRight(32) + Convert.ToDouble(dbldiscount[i]).ToString("0.00").PadLeft(10) + '\n');
                        }
                    }
                    // Zero tax amounts are skipped. Descriptions pad to 32 and amounts to 10 here.
                    for (int i = 0; i <= strtaxdesc.Count - 1; i++)
                    {
                        if (Convert.ToDouble(dbltax[i]) != 0)
                            stringToPrint = stringToPrint + (strtaxdesc[i].ToString().PadRight(32)+ Convert.ToDouble(dbltax[i]).ToString("0.00").PadLeft(10) + '\n');
                    }
                    stringToPrint = stringToPrint + ("------------------------------------------" + '\n');
                    // As in the other layout, the raw Gross Amount line is 12 plus 9 characters
                    // with its own mode byte.
                    if (ShowFlag)
                        stringToPrint = stringToPrint + (("Gross Amount".PadRight(32)) + billamt.ToString("0.00").PadLeft(10) + '\n');
                    else
                        stringToPrint = stringToPrint + (AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(32).ToString() +"Gross Amount".PadRight(12)+ billamt.ToString("0.00").PadLeft(9)  + '\n');
                    if (ShowFlag)
                        stringToPrint = stringToPrint + ("------------------------------------------" + '\n');
                    else
                        stringToPrint = stringToPrint + (AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(0).ToString() + "------------------------------------------" + '\n');

                    if (totalbillamount != 0)
                    {
                        if (ShowFlag)
                            stringToPrint = stringToPrint + "Total of Bills".PadRight(30) + totalbillamount.ToString("0.00").PadLeft(10) + '\n';
                        else
                            stringToPrint = stringToPrint + AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(16).ToString() + "Total of Bills".PadRight(30) + totalbillamount.ToString("0.00").PadLeft(10) + '\n';
                    }
                    // Paid and Return lines print only for a non-zero tender on a bill with no
                    // card. Return is tender minus billamt, so 500 against 432.50 gives 67.50, and
                    // a tender below the bill gives a negative value.
                    if (tender != 0 && cardno == "") 
                    {
                        stringToPrint = stringToPrint + ("Paid Amount".PadRight(30) + tender.ToString("0.00").PadLeft(10) + '\n');
                        stringToPrint = stringToPrint + ("Return Amount".PadRight(30) + (tender - billamt).ToString("0.00").PadLeft(10) + '\n');
                        stringToPrint = stringToPrint + ("------------------------------------------" + '\n');
                    }
                    bool flag = false;
                    // Payment rows come from arpaymode and arpayamt by the same index. Room No is
                    // printed before the separator that closes the rows.
                    for (int i = 0; i <= arpaymode.Count - 1; i++)
                    {
                        flag = true;
                        stringToPrint = stringToPrint + arpaymode[i].ToString().PadRight(30) + Convert.ToDouble(arpayamt[i]).ToString("0.00").PadLeft(10) + '\n';
                    }
                    if (RoomNo != "")
                    {
                        stringToPrint = stringToPrint + ("Room No: "+RoomNo.PadRight(31) + '\n');
                    }
                    if(flag)
                        stringToPrint = stringToPrint + ("------------------------------------------" + '\n');


                    // With no GSTIN and a guest name, all four guest lines print, blank ones
                    // included.
                    if ((gstin == "" && GuestName != ""))
                    {
                        stringToPrint = stringToPrint +"Name : "+ GuestName.PadRight(33) + '\n';
                        stringToPrint = stringToPrint + "Address : " + GuestAddress1.PadRight(30) + "\n";
                        stringToPrint = stringToPrint + GuestAddress2.PadRight(40) + "\n";
                        stringToPrint = stringToPrint + "Phone : " + guestPhone.PadRight(32) + '\n';
                    }
                    if (billstatus == "Q" || billstatus == "C")
                    {
                        stringToPrint = stringToPrint + "Comp. Guest: " + billreason  + '\n';
                    }
                    if (billremark != "")
                        stringToPrint = stringToPrint + billremark + '\n';
                    // A cardbalance that cannot be parsed drops only the Balance line, and the
                    // earlier card lines remain.
                    if (cardno != "")
                    {
                        try
                        {
                            stringToPrint = stringToPrint + ("Card No : " + (cardno + "/" + session).PadRight(30) + '\n');
                            stringToPrint = stringToPrint + ("Refundable :         " + depositrefundable.ToString("0.00").PadRight(19) + '\n');
                            stringToPrint = stringToPrint + ("Balance : " + (Convert.ToDouble(cardbalance) - depositrefundable).ToString("0.00").PadRight(30) + '\n');
                        }
                        catch
                        { }
                    }
                    if (billstatus == "Q")
                    {
                        stringToPrint = stringToPrint + '\n';
                        stringToPrint = stringToPrint + '\n';
                        stringToPrint = stringToPrint + "                    Auth. Signature\n";
                    }
                    //Print footer


                    if (ShowFlag)
                        stringToPrint = stringToPrint + (Footer + '\n');
                    else
                        stringToPrint = stringToPrint + AsciiControlChars.Escape.ToString() + "!" + Convert.ToChar(8).ToString() + Footer + '\n';

                    // The first text chunk goes into the stream here; the QR writes follow it.
                    bw.Write(stringToPrint.ToCharArray());

                    string myupiid = "";
                    string mymrntname = "";
                    // The UPI QR rule is the same as in the other layout: raw mode only, both
                    // values from the last POS_Config row must be non-empty, and the amount is
                    // billamt with two decimals.
                    if (!ShowFlag)
                    {
                        DataSet dsfeed = global.GetDataset("select Merchant_Name,UPI_ID from POS_Config", "tbl");
                        foreach (DataRow dr in dsfeed.Tables[0].Rows)
                        {
                            mymrntname = dr["Merchant_Name"].ToString();
                            myupiid = dr["UPI_ID"].ToString();
                        }
                        if (myupiid != "" && mymrntname != "")
                        {
                            String q = "upi://pay?pa=" + myupiid + "&pn=" + mymrntname + "&am=" + billamt.ToString("0.00") + "&cu=INR";
                            printqrpayment(q);
                            RenderQR(bw);
                        }
                    }
                    // FURL from the last POS_Config row replaces mymrntname and, when non-empty,
                    // produces a second QR.
                    if (!ShowFlag)
                    {
                        DataSet dsfeed = global.GetDataset("select FURL from POS_Config", "tbl");
                        foreach (DataRow dr in dsfeed.Tables[0].Rows)
                        {
                            mymrntname = dr["FURL"].ToString();
                        }
                        if (mymrntname != "")
                        {
                            printqrpayment(mymrntname);
                            RenderQR(bw);
                        }
                    }
                    // The trailing newlines and closing sequence are written last, after any QR
                    // output.
                    stringToPrint = "";
                    for (int i = 0; i <= billAfter; i++)
                    {
                        stringToPrint = stringToPrint + '\n';
                    }
                    if (!ShowFlag)
                        stringToPrint = stringToPrint + AsciiControlChars.Escape.ToString() + "i";
                    bw.Write(stringToPrint.ToCharArray());
                    bw.Flush();
                }
                if (!ShowFlag)
                {
                    SqlCommand cmd = new SqlCommand();
                    DataSet dsconfig = global.GetDataset("Select D_Port from POS_Config", "tbl");
                    foreach (DataRow idr in dsconfig.Tables[0].Rows)
                    {
                        if (idr["D_Port"].ToString() == "LPT1")
                        {
                            string myprt = "";
                            cmd.CommandText = "select * from POS_Printer where Flag='B' and MachineName=@MachineName";
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@MachineName", global.MachineName ?? "");
                            cmd.Connection = global.conn;
                            SqlDataReader dr = cmd.ExecuteReader();
                            while (dr.Read())
                            {
                                myprt = dr["Printer"].ToString();
                            }
                            dr.Dispose();
                            cmd.Dispose();
                        }
                    }
                    // Parameters are cleared before @MachineName is added again. A second
                    // parameter with the same name on the reused command would otherwise make the
                    // query fail.
                    cmd.CommandText = "select * from POS_Printer where Flag='B' and MachineName=@MachineName";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@MachineName", global.MachineName ?? "");
                    cmd.Connection = global.conn;
                    SqlDataReader dr1 = cmd.ExecuteReader();
                    using (dr1)
                    while (dr1.Read())
                    {
                        // Every matching printer row gets a full copy of the buffer. An exception
                        // partway through leaves the earlier printers already printed and returns
                        // false.
                        Print(dr1["Printer"].ToString(), ms.ToArray());
                    }
                    dr1.Dispose();
                    cmd.Dispose();
                }
                return true;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message, "Print Error");
                return false;
            }
        }
    }
}
