/*
 * Drives the mobile API over HTTP through the shared Pos fixture and checks the exact JSON or text
 * it returns against seeded data. It then reads tables directly with Pos.Sql and Pos.Scalar to
 * confirm what was stored, queued or left untouched. Tests that change shared rows, such as an
 * employee's status or the rounding settings, put them back in finally blocks.
 */
using System.Net;
using System.Text.Json.Nodes;
using Xunit;

/// <summary>
/// Tests in one xUnit collection share the Pos fixture instance and never run in parallel with each
/// other. These tests need that, because several of them change and then restore the same database
/// rows.
/// </summary>
[Collection("pos")]
public class ApiTests
{
    readonly Pos pos;
    public ApiTests(Pos pos) { this.pos = pos; }

    static string Login(Pos pos, string uid, string pwd, string device) =>
        pos.Get($"LoginApi?propertyid=1&uid={uid}&pwd={pwd}&deviceid={device}").ToJsonString();

    [Fact]
    public void Login_checks_device_user_and_password()
    {
        Assert.Equal("{\"status\":\"OK\",\"token\":\"False#True\"}", Login(pos, "S1", "1234", "PHONE1"));
        Assert.Equal("{\"status\":\"OK\",\"token\":\"True#False\"}", Login(pos, "S2", "1234", "PHONE1"));
        Assert.Contains("Incorrect Password", Login(pos, "S1", "4321", "PHONE1"));
        Assert.Contains("Incorrect User ID", Login(pos, "S9", "1234", "PHONE1"));
        Assert.Contains("Device Not Found", Login(pos, "S1", "1234", "PHONE2"));
        Assert.Contains("Device Not Found", Login(pos, "S1", "1234", "NEWPHONE"));
        Assert.Equal(1, Pos.Sql("select * from POS_Device_Setup where DeviceID='NEWPHONE'").Rows.Count);
        try
        {
            // Setting S2's status to 'I' makes login answer as it does for an unknown user. The
            // finally block sets it back to 'A' even when the assert fails, so later runs start
            // from the active status.
            Pos.Sql("update POS_EMP_MST set status='I' where userid='S2' returning 1");
            Assert.Contains("Incorrect User ID", Login(pos, "S2", "1234", "PHONE1"));
        }
        finally
        {
            Pos.Sql("update POS_EMP_MST set status='A' where userid='S2' returning 1");
        }
    }

    [Fact]
    public void PosApi_lists_the_outlets_of_the_device()
    {
        // Order() sorts the serialized rows, so the check does not depend on the row order the API
        // returns. PHONE2 has no outlets and gets an empty array rather than an error.
        Assert.Equal(new[] { "{\"poscode\":\"1\",\"posdesc\":\"Restaurant\",\"postype\":\"0\"}", "{\"poscode\":\"2\",\"posdesc\":\"Bar\",\"postype\":\"0\"}" },
            pos.Get("PosApi?id=1&deviceid=PHONE1").AsArray().Select(p => p.ToJsonString()).Order());
        Assert.Empty(pos.Get("PosApi?id=1&deviceid=PHONE2").AsArray());
    }

    [Fact]
    public void Property_masters()
    {
        Assert.Equal("Sample Restaurant", pos.Http.GetStringAsync("api/GetCompName?propertyid=1").Result);
        // An unknown property must give an empty body with a success status, because
        // GetStringAsync throws on a non-success code.
        Assert.Equal("", pos.Http.GetStringAsync("api/GetCompName?propertyid=9").Result);
        Assert.Equal("{\"tso\":false,\"viewOrderPopUp\":true}", pos.Get("GetConfig").ToJsonString());
        Assert.Equal("[{\"description\":\"Staff Meal\"},{\"description\":\"Owner Guest\"}]", pos.Get("CompTypeApi").ToJsonString());
        Assert.Equal("[{\"code\":\"S1\",\"name\":\"Ravi\"},{\"code\":\"S2\",\"name\":\"Meena\"}]", pos.Get("GetSteward?id=1").ToJsonString());
    }

    [Fact]
    public void Item_variant_tax_discount_and_card_masters()
    {
        var items = pos.Get("GetItem?propertyid=1&deviceid=PHONE1").AsArray();
        Assert.Equal(24, items.Count);
        // Each row carries its outlet in pos, so the Fresh Lime lookup filters on both itemcode 7
        // and pos 2 before the joined fields are compared; openitem arrives as the text True or
        // False.
        var lime = items.First(i => (string)i["itemcode"] == "7" && (string)i["pos"] == "2");
        Assert.Equal("Fresh Lime|Beverages|Drinks|80.00|2|False|3", $"{lime["itemname"]}|{lime["group"]}|{lime["category"]}|{lime["itemrate"]}|{lime["taxstru"]}|{lime["openitem"]}|{lime["catord"]}");
        Assert.Equal("True", (string)items.First(i => (string)i["itemcode"] == "6")["openitem"]);
        Assert.Empty(pos.Get("GetItem?propertyid=1&deviceid=PHONE2").AsArray());
        var variants = pos.Get("GetVariant?propertyid=1&deviceid=PHONE1").AsArray();
        Assert.Contains(variants, v => (int)v["variant_Code"] == 3 && (double)v["rate"] == 30 && (bool)v["qty"] && !(bool)v["is_Defa"]);
        Assert.Equal("[{\"item_Code\":5,\"grp_Code\":1,\"grp_Name\":\"Size\",\"max_Item\":1,\"min_Item\":1},{\"item_Code\":5,\"grp_Code\":2,\"grp_Name\":\"Topping\",\"max_Item\":2,\"min_Item\":0}]",
            pos.Get("GetVariantGroup").ToJsonString());
        Assert.Equal(3, pos.Get("GetTaxCode").AsArray().Count);
        Assert.Equal("Service Charge + GST", (string)pos.Get("GetTaxStru")[1]["taxstruname"]);
        var trn = pos.Get("GetTaxStrTrn").AsArray();
        // trn[4] relies on GetTaxStrTrn returning its rows in a fixed order: the fifth row is tax
        // number 1, calculated on S with base 50.
        Assert.Equal("Tax|1|S|50", $"{trn[4]["taxOn"]}|{trn[4]["taxNo"]}|{trn[4]["calculatedOn"]}|{trn[4]["base"]}");
        var happy = pos.Get("GetHappyHour?deviceid=PHONE1").AsArray();
        Assert.Equal(8, (int)happy.Single()["itemID"]);
        Assert.Equal(54, (double)happy.Single()["h_rate"]);
        Assert.Empty(pos.Get("GetHappyHour?deviceid=PHONE2").AsArray());
        Assert.Equal("0", pos.Http.GetStringAsync("api/GetCardBalance?cardno=NOCARD").Result);
    }

    [Fact]
    public void SaveOrder_opens_the_table_and_queues_the_kitchen_ticket()
    {
        var r = pos.Post("SaveOrder", Pos.Order("1", "T2", new[] {
            Pos.Item(1, "5", "1", 300, "1", "1", variants: Pos.Large),
            Pos.Item(2, "6", "1", 150, "1", "1", name: "Chef Special"),
            Pos.Item(3, "8", "2", 60, "2", "2") }));
        Assert.Equal("true", (string)r["status"]);
        string orderno = (string)r["message"];
        Assert.Equal("{\"cvr\":2,\"stw\":\"S1\",\"order\":[\"" + orderno + "\"]}", pos.Get("OrderPullApi?tbl=T2&pos=1&propertyid=1").ToJsonString());
        var lines = pos.Get("GetTableOrders?tbl=T2&pos=1&propertyid=1").AsArray();
        // Cola is item 8, quantity 2 at 60, which gives 120.00 among the table's order lines; the
        // Pizza line shows 300.00 with the Large variant passed in.
        Assert.Equal("Pizza 300.00|Chef Special 150.00|Cola 120.00", string.Join("|", lines.Select(l => l["itemname"] + " " + l["itemamt"])));
        Assert.Equal(3, pos.Get("GetItemOrders?tbl=T2&pos=1&propertyid=1").AsArray().Count);
        // Tables are indexed by position: T2 is expected at index 1 and marked O once ordered,
        // while the table at index 0 has an empty status.
        Assert.Equal("O", (string)pos.Get("GetTable?propertyid=1&poscode=1")[1]["status"]);
        Assert.Equal("O", (string)pos.Get("GetTableBySection?propertyid=1&poscode=1&section=Main Hall")[1]["status"]);
        Assert.Equal("", (string)pos.Get("GetTableBySection?propertyid=1&poscode=1&section=Main Hall")[0]["status"]);
        // Saving queues one POS_Print_Que row, with OB and Flag both O, that references the order
        // number, and stores variant code 1 for item 5 on serial 1.
        Assert.Equal(1, Pos.Sql("select * from POS_Print_Que where POS_CODE='1' and REF_No=@o and OB='O' and Flag='O'", ("@o", orderno)).Rows.Count);
        Assert.Equal("1", Pos.Scalar("select variant_code from POS_Variant_Trn where order_no=@o and itemid=5 and s_no=1", ("@o", orderno)).ToString());
    }

    // Structure 1: CGST and SGST 2.5 % on the value (discount ignored). Structure 2: service charge 10 % on the
    // discounted value; CGST 2.5 % on it calculated on B (net + service charge), SGST 2.5 % calculated on S with
    // base 50. Structure 3: a fixed amount of 5 for a zero-rated line.
    // Paneer 2 x 250, 10 % off: 12.50 + 12.50. Fresh Lime 2 x 80, 10 % off: 14.40 + 3.96 + 1.98. Open item at 0: 5.
    [Fact]
    public void GetBillItems_works_out_taxes_and_round_off()
    {
        // Gives structure 3 a tax row with factor 5 on Amount, for the open item ordered at rate 0
        // under tax structure 3.
        Pos.Sql("insert into POS_TAXSTRUTRN (taxstruid,taxsrno,taxcodeid,factor,taxon,taxno,base) values (3,1,3,5,'Amount',0,100) returning 1");
        // For Fresh Lime, 160 less 10 % is 144. The service charge of 14.40 makes 158.40, CGST at
        // 2.5 % of that is 3.96, and SGST on base 50 is 2.5 % of half, 1.98.
        var r = pos.Post("SaveOrder", Pos.Order("1", "TX1", new[] {
            Pos.Item(1, "1", "2", 250, "1", "1", disc: "10"),
            Pos.Item(2, "7", "2", 80, "2", "2", disc: "10"),
            Pos.Item(3, "6", "1", 0, "3", "1", name: "Water") }));
        Assert.Equal("true", (string)r["status"]);
        var bill = pos.Get("GetBillItems?propertyid=1&poscode=1&tbl=TX1");
        // Sub-total 500 + 160 + 0 = 660; discount 10 % of 660 = 66; taxes 25 + 20.34 + 5 = 50.34;
        // total 660 - 66 + 50.34 = 644.34, which the N/1 setting restored in finally rounds to
        // 644.00.
        Assert.Equal("660.00|66.00|50.34|644.00", $"{bill["subTotal"]}|{bill["discount"]}|{bill["taxes"]}|{bill["total"]}");
        Assert.Equal("Water", (string)bill["item"][2]["itemname"]);
        // A non-numeric propertyid must come back as HTTP 500, not as an empty bill.
        Assert.Equal(HttpStatusCode.InternalServerError, pos.Http.GetAsync("api/GetBillItems?propertyid=one&poscode=1&tbl=TX1").Result.StatusCode);
        try
        {
            string Total(string by, double dbl)
            {
                Pos.Sql("update POS_Config set Round_By=@by, Round_Dbl=@dbl returning 1", ("@by", by), ("@dbl", dbl));
                return (string)pos.Get("GetBillItems?propertyid=1&poscode=1&tbl=TX1")["total"];
            }
            // Round_By and Round_Dbl give the direction and step applied to 644.34: up to 1 gives
            // 645, down gives 644, nearest 0.5 gives 644.50, and a step of 0 leaves 644.34
            // unrounded.
            Assert.Equal("645.00", Total("U", 1));
            Assert.Equal("644.00", Total("D", 1));
            Assert.Equal("644.50", Total("N", 0.5));
            Assert.Equal("644.34", Total("U", 0));
        }
        finally
        {
            Pos.Sql("update POS_Config set Round_By='N', Round_Dbl=1 returning 1");
        }
    }

    [Fact]
    public void SaveBill_bills_the_table_with_the_taxes_it_was_shown()
    {
        pos.Post("SaveOrder", Pos.Order("1", "T3", new[] { Pos.Item(1, "1", "2", 250, "1", "1", disc: "10"), Pos.Item(2, "7", "2", 80, "2", "2") }));
        var shown = pos.Get("GetBillItems?propertyid=1&poscode=1&tbl=T3");
        // The GetBillItems response is posted back unchanged as the bill, so the stored total and
        // the stored tax sum must equal, to two decimals, what was shown.
        var r = pos.Post("SaveBill", shown);
        Assert.Equal("OK", (string)r["status"]);
        string billno = ((string)r["message"]).Replace("Bill Saved With Bill No.: ", "").TrimEnd(',');
        // T3, at index 2, turns B once billed and no longer has an order to pull; a print queue
        // row with OB='B' then references the bill.
        Assert.Equal("B", (string)pos.Get("GetTable?propertyid=1&poscode=1")[2]["status"]);
        Assert.Empty(pos.Get("OrderPullApi?tbl=T3&pos=1&propertyid=1")["order"].AsArray());
        var saved = Pos.Sql("select total, (select sum(taxamt) from POS_TAX_TRN t where t.bill_no=b.bill_no and t.posid=b.posid) from POS_BILL_TRN b where posid='1' and bill_no=@b", ("@b", billno)).Rows[0];
        Assert.Equal((string)shown["total"], Convert.ToDouble(saved[0]).ToString("0.00"));
        Assert.Equal((string)shown["taxes"], Convert.ToDouble(saved[1]).ToString("0.00"));
        Assert.Equal(1, Pos.Sql("select * from POS_Print_Que where POS_CODE='1' and REF_No=@b and OB='B'", ("@b", billno)).Rows.Count);
    }

    [Fact]
    public void OrderBill_returns_the_bill_text_and_charges_the_card()
    {
        double before = double.Parse(pos.Http.GetStringAsync("api/GetCardBalance?cardno=CARD100").Result);
        var r = pos.Post("OrderBill", Pos.Order("1", "TX3", new[] { Pos.Item(1, "5", "1", 300, "1", "1", variants: Pos.Large), Pos.Item(2, "8", "2", 60, "2", "2") }, "CARD100"));
        Assert.Equal("true", (string)r["status"]);
        string text = (string)r["message"];
        // 300 + 120; taxes 7.50 + 7.50 + 12.00 + 3.30 + 1.65 = 31.95; 451.95 rounds to 452.
        Assert.Contains("Sample Restaurant", text);
        Assert.Contains("Pizza                  1  300.00", text);
        Assert.Contains("Service Charge             12.00", text);
        Assert.Contains("Gross Amount              452.00", text);
        // Only the order that names CARD100 is charged, by its gross of 452; the order without a
        // card leaves the balance as it was.
        Assert.Equal(before - 452, double.Parse(pos.Http.GetStringAsync("api/GetCardBalance?cardno=CARD100").Result));
        var plain = pos.Post("OrderBill", Pos.Order("1", "TX4", new[] { Pos.Item(1, "3", "1", 40, "1", "1") }));
        // Item 3 at 40 under structure 1 gets 1.00 + 1.00 in tax, giving 42.00.
        Assert.Contains("Gross Amount               42.00", (string)plain["message"]);
        Assert.Equal(before - 452, double.Parse(pos.Http.GetStringAsync("api/GetCardBalance?cardno=CARD100").Result));
        // A plain Pizza after a Large one stays its own line, though a Butter Naan before them has no variants either.
        var twoPizzas = pos.Post("OrderBill", Pos.Order("1", "TX6", new[] { Pos.Item(1, "3", "1", 40, "1", "1"), Pos.Item(2, "5", "1", 300, "1", "1", variants: Pos.Large), Pos.Item(3, "5", "1", 300, "1", "1") }));
        Assert.Equal(2, ((string)twoPizzas["message"]).Split("Pizza                  1  300.00").Length - 1);
    }

    [Fact]
    public void A_malformed_quantity_saves_nothing()
    {
        object count() => Pos.Scalar("select count(*) from POS_ORDER_TRN");
        // Sessions are counted for the pos database in pg_stat_activity, so any PostgreSQL
        // connection that a failed save leaves open shows up.
        long sessions() => Convert.ToInt64(Pos.Scalar("select count(*) from pg_stat_activity where datname='pos'"));
        var before = count();
        var bad = Pos.Order("1", "TX5", new[] { Pos.Item(1, "1", "two", 250, "1", "1") });
        var r = pos.Post("SaveOrder", bad);
        Assert.Equal("false", (string)r["status"]);
        Assert.Contains("two", (string)r["message"]);
        // The baseline is taken after one failed save, so whatever connections the first call
        // leaves open are already counted, and three more failures must not add any.
        long open = sessions();
        for (int i = 0; i < 3; i++) pos.Post("SaveOrder", bad);
        Assert.Equal(open, sessions());
        Assert.Equal("false", (string)pos.Post("OrderBill", bad)["status"]);
        var bill = JsonNode.Parse("{\"propertyid\":1,\"pos\":\"1\",\"tbl\":\"TX5\",\"item\":[{\"SN\":1,\"itemcode\":\"1\",\"itemname\":\"Paneer Tikka\",\"itemqty\":\"two\",\"itemrate\":250,\"itemtaxstru\":\"1\",\"itemtype\":\"I\",\"orderno\":\"1\"}]}");
        Assert.Equal("Error", (string)pos.Post("SaveBill", bill)["status"]);
        // Order rows are counted before and after all the failed calls, and no bill may exist for
        // TX5, so no partial write survives any of the failures.
        Assert.Equal(before, count());
        Assert.Equal(0, Pos.Sql("select * from POS_BILL_TRN where tbl='TX5'").Rows.Count);
    }
}
