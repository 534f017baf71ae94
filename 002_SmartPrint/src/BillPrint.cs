/*
 * Gathers one bill's data from the database and hands it to a format-specific printing method. It
 * also turns images into ESC/POS raster commands. PrintBill runs parameterized selects through
 * Query and lookup helpers. Each item, tax, discount, payment and item group is collected in
 * parallel ArrayLists sharing one index, and PrintBill calls BillPrintFormat26 or
 * BillPrintFormat25 with them. The payment lists and qrData are instance fields that outlive one
 * call. printqrpayment must run before RenderQR, which writes the qrData it left. RenderLogo and
 * RenderQR both pack their dots through RenderRaster.
 */
namespace SmartPrint
{
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Drawing.Printing;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;

    partial class BillPrint
    {
        // Payment Modes
        ArrayList arpaymode = new ArrayList();
        ArrayList arpayamt = new ArrayList();
        /// <summary>
        /// Set by printqrpayment and read by RenderQR; it is null until printqrpayment has run on
        /// this instance.
        /// </summary>
        BitmapData qrData;

        /// <summary>
        /// A one-bit image: Dots is row-major, index y * Width + x, and a true bit is a printed
        /// dot.
        /// </summary>
        private class BitmapData
        {
            public BitArray Dots { get; set; }

            public int Height { get; set; }

            public int Width { get; set; }
        }

        /// <summary>
        /// Fills a DataSet from one select and returns its first table, which has zero rows when
        /// nothing matches. SqlDataAdapter.Fill opens global.conn if it is closed and closes it
        /// again afterwards.
        /// </summary>
        private static DataTable Query(string sql, params SqlParameter[] parameters)
        {
            SqlDataAdapter da = new SqlDataAdapter(sql, global.conn);
            da.SelectCommand.Parameters.AddRange(parameters);
            DataSet ds = new DataSet();
            da.Fill(ds);
            return ds.Tables[0];
        }

        /// <summary>
        /// Loads one bill of the outlet and prints it in the outlet's bill format (26, else 25) on this
        /// machine's bill printers. totalbillamount is printed as "Total of Bills" when it is not 0.
        /// </summary>
        public bool PrintBill(DateTime dt, string poscode, string BillNo, bool ShowFlag, double totalbillamount)
        {
            // Each item row adds one entry at the same index to itemcode, itemname, itemqty,
            // itemrate and variants. The tax lists are indexed per tax, strdiscount/dbldiscount
            // per discount percentage, and catName/catAmt per item group name.
            ArrayList itemcode = new ArrayList(), itemname = new ArrayList(), itemqty = new ArrayList(), itemrate = new ArrayList();
            ArrayList variants = new ArrayList(), strtaxdesc = new ArrayList(), dbltaxable = new ArrayList(), dbltax = new ArrayList();
            ArrayList strdiscount = new ArrayList(), dbldiscount = new ArrayList(), catName = new ArrayList(), catAmt = new ArrayList();
            string posName = "", header = "", footer = "", postype = "", time = "", uid = "", pax = "", tbl = "", stw = "";
            string guestid = "", GuestName = "", GuestAddress1 = "", GuestAddress2 = "", gstin = "", state = "", statename = "";
            string guestPhone = "", companyname = "", billstatus = "", billremark = "", billreason = "", KOT = "", RoomNo = "";
            string compguest = "", cardno = "", session = "", cardbalance = "";
            int billformat = 0, billBefore = 0, billAfter = 0;
            double billamt = 0, tender = 0, refundable = 0;
            // Builds a new parameter array on each call. A SqlParameter already held by one
            // command's collection cannot be added to another, so the queries below cannot share
            // one array. The date is passed as text in yyyy/MM/dd form.
            SqlParameter[] bill() => new[] { new SqlParameter("@dt", dt.ToString("yyyy/MM/dd")), new SqlParameter("@poscode", poscode ?? ""), new SqlParameter("@billno", BillNo ?? "") };

            // If POS_Comp has several rows, the last one wins.
            foreach (DataRow dr in global.GetDataset("select comp_Name from POS_Comp", "tbl").Tables[0].Rows)
                global.CompName = dr[0].ToString();
            // Without a matching outlet row, billformat stays 0 and the bill goes to format 25.
            foreach (DataRow dr in Query("Select * from POS_POS_MST where ID=@poscode", new SqlParameter("@poscode", poscode ?? "")).Rows)
            {
                posName = dr["POS_DESC"].ToString();
                header = dr["Header"].ToString();
                footer = dr["Footer"].ToString();
                postype = dr["POS_TYP"].ToString();
                billformat = Convert.ToInt32(dr["bill_Format"]);
                billBefore = Convert.ToInt32(dr["Bill_Before"]);
                billAfter = Convert.ToInt32(dr["Bill_After"]);
            }
            // Empty or null Total and Tender read as "" and leave the amounts at 0. If several
            // rows match, each field keeps the value from the last row.
            foreach (DataRow dr in Query("select * from POS_BILL_TRN where dt=@dt and POSID=@poscode and BILL_NO=@billno", bill()).Rows)
            {
                billremark = dr["Remark"].ToString();
                billreason = dr["reason"].ToString();
                billstatus = dr["STS"].ToString();
                uid = dr["UID"].ToString();
                pax = dr["pax"].ToString();
                time = Convert.ToDateTime(dr["Time"]).ToString("HH:mm:ss");
                if (dr["Total"].ToString() != "")
                    billamt = Convert.ToDouble(dr["Total"]);
                if (dr["Tender"].ToString() != "")
                    tender = Convert.ToDouble(dr["Tender"]);
                guestid = dr["Guest"].ToString();
            }
            // Guest details are looked up only when the bill names a guest. The state code is then
            // replaced by the geography row's Nationality value, and statename takes its State
            // value.
            if (guestid != "")
            {
                foreach (DataRow dr in Query("Select * from POS_Guest where ID=@guest", new SqlParameter("@guest", guestid)).Rows)
                {
                    GuestName = dr["GuestName"].ToString();
                    GuestAddress1 = dr["Address_Line1"].ToString();
                    GuestAddress2 = dr["Address_Line2"].ToString();
                    gstin = dr["gstin_no"].ToString();
                    guestPhone = dr["Phone"].ToString();
                    state = dr["State"].ToString();
                    companyname = findcompanyName(dr["Company"].ToString());
                }
                if (state != "")
                    foreach (DataRow dr in Query("select * from POS_geography where ID=@state and Flag='S'", new SqlParameter("@state", state)).Rows)
                    {
                        state = dr["Nationality"].ToString();
                        statename = dr["State"].ToString();
                    }
            }
            // One row per tax in prnord order. The taxable base and tax sums are kept as text at
            // matching indexes.
            foreach (DataRow dr in Query("Select sum(taxonamt),sum(taxamt),a.taxID,b.prnord,B.TAXNAME from POS_TAX_TRN a,POS_taxCode b where a.taxID=b.ID and dt=@dt and POSID=@poscode and BILL_No=@billno group by prnord,a.taxID,B.TAXNAME order by prnord", bill()).Rows)
            {
                strtaxdesc.Add(dr[4].ToString());
                dbltaxable.Add(dr[0].ToString());
                dbltax.Add(dr[1].ToString());
            }
            // Every settlement row adds to the payment lists. Only a type 'P' settlement with a
            // card number also looks up the card session for this bill, then that card's balance
            // and its type's Refundable value. With several matches, the last one wins.
            foreach (DataRow dr in Query("Select a.CC_No,b.Sett_Typ,b.SETT_DESC,a.Amount from POS_REC_TRN a, POS_SETTLEMENT_MST b where a.SETTID=b.ID and dt=@dt and POSID=@poscode and BILL_NO=@billno", bill()).Rows)
            {
                arpaymode.Add(dr["SETT_DESC"].ToString());
                arpayamt.Add(dr["Amount"].ToString());
                if (dr["CC_No"].ToString() != "" && dr["Sett_Typ"].ToString() == "P")
                {
                    cardno = dr["CC_No"].ToString();
                    foreach (DataRow dc in Query("select session from POS_card_trn_DATA where c_no=@cno and trn_refno=@billno and dt=@dt", new SqlParameter("@cno", cardno), new SqlParameter("@billno", BillNo ?? ""), new SqlParameter("@dt", dt.ToString("yyyy/MM/dd"))).Rows)
                    {
                        session = dc["session"].ToString();
                        foreach (DataRow dm in Query("select * from POS_card_master_DATA where Card_No=@cardno and Session=@session", new SqlParameter("@cardno", cardno), new SqlParameter("@session", session)).Rows)
                        {
                            cardbalance = dm["Balance"].ToString();
                            foreach (DataRow dt1 in Query("select Refundable from POS_CARD_TYPE_MST where Code=@type", new SqlParameter("@type", dm["Type"].ToString())).Rows)
                                refundable = Convert.ToDouble(dt1["Refundable"]);
                        }
                    }
                }
            }
            // Orders with STS 'C' are left out. KOT joins order numbers with commas, e.g. orders
            // 12 and 15 give "12,15". Table, steward, room and Comp_Guest come from the last order
            // read.
            foreach (DataRow dord in Query("Select * from POS_Order_trn where Bill_No=@billno and POSID=@poscode and STS<>'C' and dt=@dt", bill()).Rows)
            {
                KOT = KOT + (KOT == "" ? "" : ",") + dord["Order_No"].ToString();
                tbl = dord["tbl"].ToString();
                stw = dord["stw"].ToString();
                RoomNo = dord["Room"].ToString();
                compguest = dord["Comp_Guest"].ToString();
                foreach (DataRow dr in Query("Select * from POS_Item_trn where Order_No=@orderno and POSID=@poscode and dt=@dt order by Main_Item,S_No", new SqlParameter("@orderno", dord["Order_No"].ToString()), new SqlParameter("@poscode", poscode ?? ""), new SqlParameter("@dt", dt.ToString("yyyy/MM/dd"))).Rows)
                {
                    // Item_DISC is a percentage: quantity 2 at rate 150 gives amount 300, and
                    // Item_DISC 10 gives disc 30.
                    double amount = Convert.ToDouble(dr["Item_Qty"]) * Convert.ToDouble(dr["Item_Rate"]);
                    double disc = amount * Convert.ToDouble(dr["Item_DISC"]) / 100;
                    string name = dr["Item_Desc"].ToString();
                    // For open items, a deviation row for this order, item and serial number
                    // replaces the printed name.
                    foreach (DataRow dn in Query("select a.Item_Desc from POS_Item_Deviation a,POS_Item_Mst b where a.ItemID=b.ID and b.Item_Open=@open and a.Posid=@poscode and a.Order_No=@orderno and a.ItemID=@itemid and a.S_No=@sno", new SqlParameter("@open", true), new SqlParameter("@poscode", poscode ?? ""), new SqlParameter("@orderno", dord["Order_No"].ToString()), new SqlParameter("@itemid", dr["ItemID"].ToString()), new SqlParameter("@sno", dr["S_No"].ToString())).Rows)
                        name = dn[0].ToString();
                    string strvariants = "";
                    foreach (DataRow dv in Query("Select * from POS_Variant_Trn a,POS_Variant b where a.variant_Code=b.Variant_Code and POSid=@poscode and Order_No=@orderno and a.ITEMid=@itemid and S_No=@sno", new SqlParameter("@poscode", poscode ?? ""), new SqlParameter("@orderno", dord["Order_No"].ToString()), new SqlParameter("@itemid", dr["ItemID"].ToString()), new SqlParameter("@sno", dr["S_No"].ToString())).Rows)
                        strvariants = strvariants + dv["Variant_Name"].ToString() + "/";
                    itemcode.Add(dr["ItemID"].ToString());
                    itemname.Add(name);
                    itemqty.Add(dr["Item_Qty"].ToString());
                    itemrate.Add(dr["Item_Rate"].ToString());
                    variants.Add(strvariants);
                    // Discounts are grouped by their percentage.
                    if (disc != 0)
                    {
                        // The key is the percentage as text: items at 10% with discounts 30 and 20
                        // give one entry "10" worth 50. The texts "10" and "10.00" would form
                        // separate entries.
                        if (!strdiscount.Contains(dr["Item_DISC"].ToString()))
                        {
                            strdiscount.Add(dr["Item_DISC"].ToString());
                            dbldiscount.Add(0.0);
                        }
                        int d = strdiscount.IndexOf(dr["Item_DISC"].ToString());
                        dbldiscount[d] = (double)dbldiscount[d] + disc;
                    }
                    // Taxable amount per item group.
                    string cat = findcatName(dr["GrpID"].ToString());
                    if (!catName.Contains(cat))
                    {
                        catName.Add(cat);
                        catAmt.Add(0.0);
                    }
                    int c = catName.IndexOf(cat);
                    catAmt[c] = (double)catAmt[c] + amount - disc;
                }
            }
            // The steward code is kept as-is when no employee matches it.
            stw = findstewardname(stw);
            // Only the value 26 selects format 26, and that call gets no KOT, guest id or group
            // totals. Every other value, 0 included, goes to format 25.
            if (billformat == 26)
                return BillPrintFormat26(header, footer, billBefore, billAfter, posName, BillNo, dt, time, uid, itemcode, itemname, itemrate, itemqty, ShowFlag, strtaxdesc, dbltaxable, dbltax, billamt, postype, tbl, stw, tender, strdiscount, dbldiscount, GuestName, GuestAddress1, GuestAddress2, guestPhone, gstin, state, statename, billstatus, billremark, billreason, cardbalance, cardno, session, variants, compguest, refundable, pax, arpaymode, arpayamt, RoomNo, companyname, totalbillamount);
            return BillPrintFormat25(header, footer, billBefore, billAfter, posName, BillNo, dt, time, uid, itemcode, itemname, itemrate, itemqty, ShowFlag, strtaxdesc, dbltaxable, dbltax, billamt, postype, tbl, stw, tender, strdiscount, dbldiscount, GuestName, GuestAddress1, GuestAddress2, guestPhone, gstin, state, statename, billstatus, billremark, billreason, cardbalance, cardno, session, variants, compguest, refundable, pax, arpaymode, arpayamt, KOT, RoomNo, companyname, guestid, totalbillamount, catName, catAmt);
        }

        private string findstewardname(string stwcode)
        {
            string name = stwcode;
            // With several matching employees, the last name read is used.
            foreach (DataRow dr in Query("select Name from POS_EMP_MST where userid=@stw", new SqlParameter("@stw", stwcode ?? "")).Rows)
                name = dr[0].ToString();
            return name;
        }

        private static void Print(string printerName, byte[] document)
        {
            // Sends the finished byte stream unchanged to OrderPrint.Print for the named printer.
            OrderPrint.Print(printerName, document);
        }

        /// <summary>Prints logo.bmp from the program's folder, if there is one.</summary>
        private void RenderLogo(BinaryWriter bw)
        {
            // The logo is looked for beside global.apppath.
            string file = Path.Combine(Path.GetDirectoryName(global.apppath), "logo.bmp");
            if (!File.Exists(file))
                return;
            using (Bitmap bmp = new Bitmap(file))
            {
                // A pixel becomes a dot when its alpha is above 127 and its weighted brightness is
                // below 127. Pure black scores 0 and prints; grey (128,128,128) scores 128 and
                // does not.
                BitArray dots = new BitArray(bmp.Width * bmp.Height);
                for (int y = 0; y < bmp.Height; y++)
                    for (int x = 0; x < bmp.Width; x++)
                    {
                        Color c = bmp.GetPixel(x, y);
                        dots[y * bmp.Width + x] = c.A > 127 && (c.R * 0.3 + c.G * 0.59 + c.B * 0.11) < 127;
                    }
                RenderRaster(bw, new BitmapData { Dots = dots, Width = bmp.Width, Height = bmp.Height });
            }
        }

        /// <summary>Makes the QR code of text, four dots a module, for RenderQR.</summary>
        private void printqrpayment(string text)
        {
            // Each QR module becomes a 4 by 4 block of dots. A 25-module code gives a 100 by 100
            // dot image, which RenderRaster sends as 13 bytes a row.
            const int scale = 4;
            QRCoder.QRCodeData code = new QRCoder.QRCodeGenerator().CreateQrCode(text, QRCoder.QRCodeGenerator.ECCLevel.M);
            int size = code.ModuleMatrix.Count;
            BitArray dots = new BitArray(size * scale * size * scale);
            for (int y = 0; y < size * scale; y++)
                for (int x = 0; x < size * scale; x++)
                    dots[y * size * scale + x] = code.ModuleMatrix[y / scale][x / scale];
            // Each call replaces the previous QR image.
            qrData = new BitmapData { Dots = dots, Width = size * scale, Height = size * scale };
        }

        private void RenderQR(BinaryWriter bw)
        {
            // Writes whatever the last printqrpayment call built; before any such call qrData is
            // null.
            RenderRaster(bw, qrData);
        }

        // GS v 0: a raster bit image, one bit a dot, rows padded to whole bytes.
        private static void RenderRaster(BinaryWriter bw, BitmapData image)
        {
            // Rounds the width up to whole bytes: width 100 gives (100 + 7) / 8 = 13 bytes. The
            // last byte's low four bits are padding and stay zero.
            int bytesPerRow = (image.Width + 7) / 8;
            // ESC a 1 centres the image. GS v 0 with mode 0 follows, then bytes per row and height
            // in dots, each as low byte then high byte: a height of 300 is sent as 0x2C, 0x01.
            bw.Write(new byte[] { 0x1B, 0x61, 1, 0x1D, 0x76, 0x30, 0, (byte)bytesPerRow, (byte)(bytesPerRow >> 8), (byte)image.Height, (byte)(image.Height >> 8) });
            for (int y = 0; y < image.Height; y++)
                for (int b = 0; b < bytesPerRow; b++)
                {
                    byte v = 0;
                    for (int bit = 0; bit < 8; bit++)
                    {
                        int x = b * 8 + bit;
                        if (x < image.Width && image.Dots[y * image.Width + x])
                            v |= (byte)(0x80 >> bit);
                    }
                    bw.Write(v);
                }
            // A line feed after the raster data.
            bw.Write((byte)'\n');
        }
        private string findcompanyName(string company)
        {
            string companyname = "";
            // The id is placed in the SQL text with single quotes doubled. When nothing matches,
            // "" is returned; with several rows, the last name wins.
            DataSet set = global.GetDataset("select name from fo_company_master where ID='" + (company ?? "").Replace("'", "''") + "'", "tbl");
            foreach (DataRow rw in set.Tables[0].Rows)
            {
                companyname = rw[0].ToString();
            }
            return companyname;
        }
        private string findcatName(string catid)
        {
            string catname = "";
            // Built the same way as the company lookup. It returns "" for an unknown group, and
            // PrintBill then totals such items under an empty group name.
            DataSet set = global.GetDataset("select Grp_Desc from POS_Group_Mst where ID='" + (catid ?? "").Replace("'", "''") + "'", "tbl");

            foreach (DataRow rw in set.Tables[0].Rows)
            {
                catname = rw[0].ToString();
            }

            return catname;
        }
    }

}
