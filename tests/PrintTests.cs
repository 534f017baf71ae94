/*
 * End-to-end printing tests. The Printer fixture starts the MobilePrint service through its start
 * script, with PRINTER_SPOOL pointing at a temporary folder that has one subfolder per printer.
 * Each test saves orders or bills through the Pos fixture's API, or inserts rows into
 * POS_Print_Que directly. Printed runs that action, waits until the queue table is empty and the
 * spool stops growing, and then returns each printer's new files as text for the tests to search.
 * Tests that change shared configuration rows put them back in finally blocks.
 */
using System.Diagnostics;
using System.Text;
using Xunit;

/// <summary>MobilePrint.exe started as the README does, printing into a spool folder of its own.</summary>
public class Printer : IDisposable
{
    /// <summary>
    /// A fixed path, so a folder left from an earlier run is deleted and rebuilt in the
    /// constructor.
    /// </summary>
    public readonly string Spool = Path.Combine(Path.GetTempPath(), "pos-spool-test");
    /// <summary>
    /// Both the spool subfolders and the keys that Printed returns; files under any other name are
    /// never reported.
    /// </summary>
    public static readonly string[] Printers = { "KOT-MAIN", "KOT-BAR", "ORDER-SLIP", "BILL", "TG-BAR", "TBL-F3" };

    public Printer()
    {
        // The earlier instance is stopped before its spool folder is deleted and recreated.
        Stop();
        if (Directory.Exists(Spool)) Directory.Delete(Spool, true);
        foreach (var p in Printers) Directory.CreateDirectory(Path.Combine(Spool, p));
        var start = new ProcessStartInfo("bash", "stubs/start-smartprint.sh") { WorkingDirectory = Pos.Root };
        start.Environment["PRINTER_SPOOL"] = Spool;
        // The process is not awaited; the first test polls Running before it relies on the
        // service.
        Process.Start(start);
    }

    // MobilePrint's command line as the start script runs it: Mono's copy named MobilePrint.
    const string CommandLine = "-f \"^[^ ]*/MobilePrint MobilePrint.exe\"";

    /// <summary>
    /// pgrep exits with 0 when at least one process's full command line matches the pattern.
    /// </summary>
    public static bool Running()
    {
        var pgrep = Process.Start("pgrep", CommandLine);
        pgrep.WaitForExit();
        return pgrep.ExitCode == 0;
    }

    // Only one MobilePrint runs at a time (it checks at its start), so the last one must be gone first.
    static void Stop()
    {
        // pkill's exit code is ignored, so finding nothing to stop is not an error. The loop then
        // waits at most about 10 seconds (100 × 100 ms) for the process to vanish.
        Process.Start("pkill", CommandLine).WaitForExit();
        for (int i = 0; i < 100 && Running(); i++) Thread.Sleep(100);
    }

    /// <summary>Waits until the print queue is empty and printing has stopped; returns what each printer printed.</summary>
    public Dictionary<string, List<string>> Printed(Action queue)
    {
        // Files already in the spool are recorded, so only files written during this call are
        // returned.
        var before = Directory.GetFiles(Spool, "*", SearchOption.AllDirectories).ToHashSet();
        queue();
        // The test fails if the queue has not emptied within 120 seconds.
        var until = DateTime.Now.AddSeconds(120);
        while (Convert.ToInt32(Pos.Scalar("select count(*) from POS_Print_Que")) > 0)
        {
            Assert.True(DateTime.Now < until, "the print queue was not emptied");
            Thread.Sleep(250);
        }
        // A queue row is deleted with every row of the same order and kind, maybe before they are printed.
        int count;
        // Counts the files, waits 1.5 s and counts again, repeating until both counts agree.
        // Printing counts as finished only after a whole interval with no new file.
        do
        {
            count = Directory.GetFiles(Spool, "*", SearchOption.AllDirectories).Length;
            Thread.Sleep(1500);
        } while (count != Directory.GetFiles(Spool, "*", SearchOption.AllDirectories).Length);
        // Each printer's new files are sorted by path, so the ticket order follows file naming.
        // Latin-1 maps every byte to one char, which keeps control bytes intact for the Contains
        // checks.
        return Printers.ToDictionary(p => p, p => Directory.GetFiles(Path.Combine(Spool, p)).Where(f => !before.Contains(f))
            .OrderBy(f => f).Select(f => Encoding.Latin1.GetString(File.ReadAllBytes(f))).ToList());
    }

    public void Dispose() => Stop();
}

[Collection("pos")]
public class PrintTests : IClassFixture<Printer>
{
    readonly Pos pos;
    readonly Printer printer;
    /// <summary>
    /// Written as machinename in the POS_Printer rows these tests insert.
    /// </summary>
    static readonly string Machine = System.Net.Dns.GetHostName();
    public PrintTests(Pos pos, Printer printer) { this.pos = pos; this.printer = printer; }

    /// <summary>
    /// Returns the message of a successful SaveOrder reply, which the tests then use as the order
    /// number in their SQL.
    /// </summary>
    string SaveOrder(string outlet, string tbl, string printflag, params object[] items)
    {
        var r = pos.Post("SaveOrder", new { propertyid = 1, pos = outlet, tbl, cvr = "2", stw = "S1", uid = "S1", guestid = "1", printflag, item = items });
        Assert.Equal("true", (string)r["status"]);
        return (string)r["message"];
    }

    /// <summary>
    /// Item(sn, code, qty, rate, stru, grp): item 1 (Paneer Tikka) ×2 at 250 in tax structure and
    /// group 1, item 8 (Cola) ×2 at 60 in group 2, and item 5 ×1 at 300 with the Large variant.
    /// </summary>
    static readonly object Paneer = Pos.Item(1, "1", "2", 250, "1", "1");
    static readonly object Cola = Pos.Item(2, "8", "2", 60, "2", "2");
    static readonly object Pizza = Pos.Item(3, "5", "1", 300, "1", "1", variants: Pos.Large);

    [Fact]
    public void A_second_start_writes_the_autostart_entry_and_exits_while_the_first_goes_on_printing()
    {
        // The autostart value file that Mono's registry emulation keeps under HOME. Deleting it
        // first proves that the second start writes it again.
        string run = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".mono/registry/CurrentUser/software/microsoft/windows/currentversion/run/values.xml");
        // Waits up to 60 s for the fixture's instance, so the second start really meets a running
        // one.
        for (int i = 0; i < 600 && !Printer.Running(); i++) Thread.Sleep(100);
        File.Delete(run);
        var start = new ProcessStartInfo("bash", "stubs/start-smartprint.sh") { WorkingDirectory = Pos.Root };
        start.Environment["PRINTER_SPOOL"] = printer.Spool;
        // The second instance must exit within 30 s. The order printed afterwards shows that the
        // first instance still serves the queue.
        Assert.True(Process.Start(start).WaitForExit(30000), "the second MobilePrint is still running");
        Assert.Contains("AutoPrint", File.ReadAllText(run));
        var printed = printer.Printed(() => SaveOrder("1", "D1", null, Paneer));
        Assert.Contains("Table : D1", Assert.Single(printed["ORDER-SLIP"]));
        Assert.Single(printed["KOT-MAIN"]);
    }

    [Fact]
    public void A_new_order_prints_a_ticket_per_kitchen_and_the_order_slip()
    {
        string order = null;
        var printed = printer.Printed(() => order = SaveOrder("1", "K1", null, Paneer, Cola));
        var slip = Assert.Single(printed["ORDER-SLIP"]);
        Assert.Contains("Paneer Tikka", slip);
        Assert.Contains("Cola", slip);
        Assert.Contains("Table : K1", slip);
        var main = Assert.Single(printed["KOT-MAIN"]);
        Assert.Contains("Department : Main Kitchen", main);
        Assert.Contains("Paneer Tikka", main);
        Assert.DoesNotContain("Cola", main);
        var bar = Assert.Single(printed["KOT-BAR"]);
        Assert.Contains("Cola", bar);
        Assert.DoesNotContain("Paneer", bar);
        // Once printing is done, no queue row may remain for this order.
        Assert.Empty(Pos.Sql("select * from POS_Print_Que where REF_No=@o", ("@o", order)).Rows);
    }

    [Fact]
    public void Order_formats_choose_their_printers_and_layout()
    {
        // Each case sets the outlet's order_Format and saves the same three items at a new table.
        // The printers value lists, in Printers order, every folder that must receive something,
        // and the text value must appear in at least one ticket.
        var cases = new (int format, string outlet, string tbl, string printers, string text)[]
        {
            (2, "2", "B1", "ORDER-SLIP TG-BAR", "Cola"),
            (3, "1", "F3", "TBL-F3", "Paneer Tikka"),
            (4, "1", "F4", "KOT-MAIN KOT-BAR", "Paneer Tikka"),
            (6, "1", "F6", "KOT-MAIN KOT-BAR ORDER-SLIP", "PACKING"),
            (8, "1", "F8", "KOT-MAIN KOT-BAR ORDER-SLIP", "Asha Rao"),
            (9, "1", "F9", "KOT-MAIN KOT-BAR", "Large"),
            (12, "1", "F12", "KOT-MAIN KOT-BAR", "Gross Amount:" + "136.95".PadLeft(27)),
            (99, "1", "F99", "KOT-MAIN KOT-BAR", "Paneer Tikka"),
        };
        // Adds a printer row bound to table F3 for the format 3 case, which must print only to
        // TBL-F3.
        Pos.Sql("insert into POS_Printer (printer,flag,machinename,posid,pos_code,kit_code,id,tbl) values ('TBL-F3','T',@m,'1','1','1','','F3') returning 1", ("@m", Machine));
        try
        {
            foreach (var c in cases)
            {
                Pos.Sql("update POS_POS_MST set order_Format=@f where ID=@o returning 1", ("@f", c.format), ("@o", c.outlet));
                var printed = printer.Printed(() => SaveOrder(c.outlet, c.tbl, null, Paneer, Cola, Pizza));
                // The format prefix shows which case failed; only printers that got at least one
                // file are listed.
                Assert.Equal(c.format + " " + c.printers, c.format + " " + string.Join(" ", printed.Where(p => p.Value.Count > 0).Select(p => p.Key)));
                Assert.True(printed.Values.SelectMany(v => v).Any(t => t.Contains(c.text)), "format " + c.format + " prints " + c.text);
            }
        }
        finally
        {
            // Sets outlet 1 back to format 1 and every other outlet to format 2.
            Pos.Sql("update POS_POS_MST set order_Format=case when ID='1' then 1 else 2 end returning 1");
        }
    }

    [Fact]
    public void Queue_flags_print_void_running_and_modified_tickets()
    {
        // Saved with printflag N; the queue rows are then inserted by hand so each kind prints in
        // a known order.
        string order = SaveOrder("1", "M1", "N", Paneer, Cola);
        // Modification rows for this order: Paneer Tikka at 1, Cola in two rows (2 and 1) and Veg
        // Soup at 1.
        Pos.Sql("insert into POS_ITEM_TRN_MOD (posid,dt,order_no,sn,s_no,itemid,item_desc,item_qty,item_rate) values " +
            "('1',current_date,@o,1,1,1,'Paneer Tikka',1,250),('1',current_date,@o,1,2,8,'Cola',2,60),('1',current_date,@o,1,3,2,'Veg Soup',1,120),('1',current_date,@o,1,4,8,'Cola',1,60) returning 1", ("@o", order));
        // Switched on only for this test and switched off in finally, because the config row is
        // shared.
        Pos.Sql("update POS_Config set MODDEL_ORD=true returning 1");
        try
        {
            // Queue kinds C, R and M for one order; the three slips must come out as VOID, RUNNING
            // TABLE and MODIFIED, in that file order.
            var printed = printer.Printed(() => Pos.Sql("insert into POS_Print_Que values ('1',@o,'O','C',current_date),('1',@o,'O','R',current_date),('1',@o,'O','M',current_date) returning 1", ("@o", order)));
            var slips = printed["ORDER-SLIP"];
            // If the count is wrong, the message shows every printed ticket, separated by =====
            // lines.
            Assert.True(slips.Count == 3, string.Join("\n=====\n", printed.Values.SelectMany(v => v)));
            Assert.Contains("VOID", slips[0]);
            Assert.Contains("RUNNING TABLE", slips[1]);
            Assert.Contains("MODIFIED", slips[2]);
            Assert.Contains("Paneer Tikka(+)", slips[2]);
            Assert.Contains("Veg Soup(-)", slips[2]);
            Assert.DoesNotContain("Cola", slips[2]);
        }
        finally
        {
            Pos.Sql("update POS_Config set MODDEL_ORD=false returning 1");
        }
    }

    [Fact]
    public void Bills_print_in_format_25_and_26_with_payments_card_and_QR()
    {
        // A discount of 10 on 2 × 250 = 500 gives the 50.00 and the Food Taxable 450.00 asserted
        // below.
        SaveOrder("1", "BL1", "N", Pos.Item(1, "1", "2", 250, "1", "1", disc: "10"), Cola);
        // These bill items are posted back to SaveBill unchanged, and their total is later matched
        // in the printed bill.
        var shown = pos.Get("GetBillItems?propertyid=1&poscode=1&tbl=BL1");
        var card = pos.Post("OrderBill", Pos.Order("2", "B2", new[] { Pizza }, "CARD100"));
        Assert.Equal("true", (string)card["status"]);
        // The card bill number is taken from the "Bill No: <digits>" part of the OrderBill
        // message.
        string cardBill = System.Text.RegularExpressions.Regex.Match((string)card["message"], @"Bill No: (\d+)").Groups[1].Value;
        // Read after OrderBill; the card bill must print a balance 100 below this value.
        double balance = Convert.ToDouble(Pos.Scalar("select balance from POS_Card_Master_Data where card_no='CARD100'"));
        double total = Convert.ToDouble(Pos.Scalar("select total from POS_Bill_Trn where posid='2' and bill_no=@b", ("@b", cardBill)));
        Pos.Sql("update POS_Config set UPI_ID='shop@upi', Merchant_Name='Sample' returning 1");
        try
        {
            var printed = printer.Printed(() =>
            {
                Assert.Equal("OK", (string)pos.Post("SaveBill", shown)["status"]);
                // The card bill at outlet 2 is queued by hand as kind B/O, so both bills print
                // within the same wait.
                Pos.Sql("insert into POS_Print_Que values ('2',@b,'B','O',current_date) returning 1", ("@b", cardBill));
            });
            Assert.Equal(2, printed["BILL"].Count);
            // The two bills are told apart by outlet text that only one of them carries.
            string b25 = printed["BILL"].Single(t => t.Contains("MG Road"));
            Assert.Contains("Paneer Tikka          2  250.00     500.00", b25);
            Assert.Contains("10                                   50.00", b25);
            Assert.Contains("Food Taxable                        450.00", b25);
            Assert.Contains("CGST                                 15.80", b25);
            // The SaveBill total must follow Gross Amount, right-aligned in 9 characters.
            Assert.Contains("Gross Amount" + ((string)shown["total"]).PadLeft(9), b25);
            string b26 = printed["BILL"].Single(t => t.Contains("Rooftop Bar"));
            Assert.Contains("Large/", b26);
            // The card total is printed with two decimals, right-aligned in 28 characters after
            // the label.
            Assert.Contains("Prepaid Card" + total.ToString("0.00").PadLeft(28), b26);
            Assert.Contains("Card No : CARD100/1", b26);
            Assert.Contains("Balance : " + (balance - 100).ToString("0.00"), b26);
            // The card bill must contain this escape sequence; the first bill must not contain it
            // before its Gross Amount line.
            Assert.Contains("\x1Dv0", b26);
            Assert.DoesNotContain("\x1Dv0", b25.Substring(0, b25.IndexOf("Gross Amount")));
        }
        finally
        {
            Pos.Sql("update POS_Config set UPI_ID='', Merchant_Name='' returning 1");
        }
    }

    [Fact]
    public void An_unknown_printer_gets_nothing_and_printing_goes_on()
    {
        Pos.Sql("insert into POS_Printer (printer,flag,machinename,posid,pos_code,kit_code,id,tbl) values ('NO-SUCH','K',@m,'1','1','1','','') returning 1", ("@m", Machine));
        // The service's log file for today, named with the date as ddMMyyyy.
        string log = Path.Combine(Pos.Root, "002_SmartPrint/bin/Debug/net48/Doc/SmartPrint" + DateTime.Now.ToString("ddMMyyyy") + ".txt");
        int errors() => File.Exists(log) ? File.ReadAllLines(log).Count(l => l.EndsWith(" Invalid printer name")) : 0;
        // Counted beforehand, so the test demands exactly one new error rather than counting lines
        // that earlier runs wrote.
        int before = errors();
        try
        {
            string second = null;
            // The unknown printer must get no spool folder and cause one logged error, while both
            // orders still print their slips and U2 its bar ticket.
            var printed = printer.Printed(() => { SaveOrder("1", "U1", null, Paneer); second = SaveOrder("1", "U2", null, Cola); });
            Assert.False(Directory.Exists(Path.Combine(printer.Spool, "NO-SUCH")));
            Assert.Equal(before + 1, errors());
            Assert.Contains(printed["KOT-BAR"], t => t.Contains("Table : U2"));
            Assert.Equal(2, printed["ORDER-SLIP"].Count);
        }
        finally
        {
            // The row is deleted so it does not stay in the shared database for later tests.
            Pos.Sql("delete from POS_Printer where printer='NO-SUCH' returning 1");
        }
    }
}
