/*
 * Plain data holders with no behaviour: request and response shapes for orders and bills with
 * their lines and variant choices, master-list rows, and tax and variant configuration rows.
 * Controllers fill them from database rows and return them for ASP.NET Core to serialize. Many
 * numeric values travel as strings converted from database text, so consumers must parse them.
 */
using System.Diagnostics.CodeAnalysis;

namespace MobileApi.Model
{
    public class HappyHour
    {
        public int ID { get; set; }
        public int ItemID { get; set; }
        public double Disc_Per { get; set; }
        public int Billed_Qty { get; set; }
        public int Free_Qty { get; set; }
        public int F_Item_Code { get; set; }
        public double H_rate { get; set; }
        public DateTime fromtime { get; set; }
        public DateTime totime { get; set; }
    }

    /// <summary>
    /// All values are strings, including the rate and flag-like fields; only grpord, catord and
    /// itmord are integers.
    /// </summary>
    public class ItemMaster
    {
        public string pos { get; set; }
        public string itemcode { get; set;}
        public string itemname { get; set;}
        public string group { get; set;}
        public string category { get; set;}
        public string taxstru { get; set;}
        public string decimalqty { get; set;}
        public string uom { get; set;}
        public string vegnonveg { get; set;}
        public string openitem { get; set;}
        public string aboutitem { get; set;}
        public string itemrate { get; set;}
        public string backcolor { get; set;}
        public string forcolor { get; set;}
        public string catbakcolor { get; set;}
        public string catforcolor { get; set;}
        public string grpbakcolor { get; set;}
        public string grpforcolor { get; set;}
        public string status { get; set;}
        public string groupcode { get; set;}
        public int grpord { get; set;}
        public int catord { get; set;}
        public int itmord { get; set;}
    }

    public class trnstatus
    {
        public string status { get; set;}
        public string message { get; set;}
    }

    /// <summary>
    /// Order payload keyed by property, pos code and table; its lines use the same OrderItem shape
    /// that bill responses return.
    /// </summary>
    public class OrderGeneration
    {
        public int propertyid { get; set; }
        public string pos { get; set; }
        public string tbl { get; set; }
        public string cvr { get; set; }
        public string stw { get; set; }
        public string guestid { get; set; }
        public string guestname { get; set; }
        public string orderremark { get; set; }
        public string orderno { get; set; }
        public List<OrderItem> item { get; set; }
        public string uid { get; set; }
        public string date { get; set; }
        public string printflag { get; set; }
        public string compguest { get; set; }
        public string cardNo { get; set; }
    }

    /// <summary>
    /// Has the same fields as OrderGeneration plus four totals. GetBillItemsController sets
    /// propertyid, pos, tbl, stw, cvr, item and the totals, each total formatted to two decimals;
    /// the other fields stay null in that response.
    /// </summary>
    public class BillGeneration
    {
        public int propertyid { get; set; }
        public string pos { get; set; }
        public string tbl { get; set; }
        public string cvr { get; set; }
        public string stw { get; set; }
        public string guestid { get; set; }
        public string guestname { get; set; }
        public string orderremark { get; set; }
        public string orderno { get; set; }
        public List<OrderItem> item { get; set; }
        public string uid { get; set; }
        public string date { get; set; }
        public string printflag { get; set; }
        public string compguest { get; set; }
        public string cardNo { get; set; }
        public string SubTotal { get; set; }
        public string Discount { get; set; }
        public string Taxes { get; set; }
        public string Total { get; set; }

    }

    /// <summary>
    /// One order line. In bill responses itemamount is rate times quantity before discount, and
    /// itemdisc is the line's discount percentage as text. itemqty stays text even though it is
    /// parsed as a number for the totals.
    /// </summary>
    public class OrderItem
    {
        public int SN { get; set; }
        public string itemcode { get; set; }
        public string itemname { get; set; }
        public string itemqty { get; set; }
        public double itemrate { get; set; }
        public string itemtaxstru { get; set; }
        public string itemremark { get; set; }
        public double itemamount { get; set; }
        public string orderno { get; set; }
        public string disccode { get; set; }
        public string groupcode { get; set; }
        public string itemdisc { get; set; }
        /// <summary>
        /// Set only for open items, to the same deviation-row text as itemname; Extra2 carries the
        /// Main_Item value.
        /// </summary>
        public string Extra1 { get; set; }
        public string Extra2 { get; set; }
        public string comptype { get; set; }
        public string sts { get; set; }
        public string itemtype { get; set; }

        public List<ItemGroups> itemgroups { get; set; }
    }

    public class ItemGroups
    {
        public List<Variants> variants { get; set; }
    }

    /// <summary>
    /// A variant choice on a line; rate is text and Qty is a number, unlike the configuration row
    /// Variant, whose Qty is a flag.
    /// </summary>
    public class Variants
    {
        public string variantcode { get; set; }
        public string variantname { get; set; }
        public string rate { get; set; }

        public double Qty { get; set; }
    }

    public class Orders
    {
        public int cvr { get; set; }
        public string stw { get; set; }
        public List<string> order { get; set; }
    }

    public class PosMaster
    {
        public string poscode { get; set; }
        public string posdesc { get; set; }
        public string postype { get; set; }
    }

    public class steward
    {
        public string code { get; set; }
        public string name { get; set; }
    }

    public class TableMaster
    {
        public string pos { get; set; }
        public string table { get; set; }
        public string status { get; set; }
        public string stw { get; set; }
        public string section { get; set; }
    }

    /// <summary>
    /// Mirrors the ID, taxname and Taxtype columns of POS_taxcode that the tax helper reads.
    /// </summary>
    public class TaxCode
    {
        public int id { get; set; }
        public string taxname { get; set; }
        public string taxtype { get; set; }
    }
    public class TaxStr
    {
        public int id { get; set; }
        public string taxstruname { get;set; }
    }
    public class TaxStrTrn
    {
        public int TaxStruId { get; set; }
        public int TaxSrNo { get; set; }
        public int TaxCodeId { get; set; }  
        public string CalcType { get; set; }
        /// <summary>
        /// The tax helper applies this as a percentage, except that a TaxOn of Amount with a zero
        /// item amount uses it as a fixed tax.
        /// </summary>
        public double Factor { get; set; }
        /// <summary>
        /// The tax helper handles Val (the gross amount), Disc (the amount net of discount), Amount
        /// and Tax; any other value yields no tax.
        /// </summary>
        public string TaxOn { get; set; }
        /// <summary>
        /// For TaxOn Tax, names the TaxSrNo of the step whose tax becomes this step's base.
        /// </summary>
        public int TaxNo { get; set; }
        /// <summary>
        /// B and S choose how a Tax step combines the net amount, the Base percentage and the
        /// referenced tax; any other value taxes the referenced tax alone.
        /// </summary>
        public string CalculatedOn { get; set; }
        public string TaxOnDisc { get; set; }
        public double BASE { get; set; }
    }
    public class Variant
    {
        public int Grp_Code { get; set; }
        public int Variant_Code { get; set; }
        public string Variant_Name { get; set; }
        public bool Qty { get; set; }
        public bool Is_Defa { get; set; }
        public double Rate { get; set; }
    }
    public class VariantGroup
    {
        public int Item_Code { get; set; }
        public int Grp_Code { get; set; }
        public string Grp_Name { get; set; }
        public int Max_Item { get; set; }
        public int Min_Item { get; set; }
    }
}
