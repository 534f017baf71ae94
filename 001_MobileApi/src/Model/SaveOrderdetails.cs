/*
 * Defines the request and reply shapes for saving orders. OrderGeneration is the posted order the
 * save controller reads: its OrderItem entries nest ItemGroups, which nest Variants, and trnstatus
 * is the reply. orderstatus and orderdetails, together with OrderItem2, ItemGroups2 and Variants2,
 * form a parallel order shape that adds listing fields and omits SN and variant Qty. Every class
 * holds only string or array properties over private backing fields, with no validation, so
 * numeric meaning is imposed by whoever consumes the values. The XmlSerializer attributes set
 * element names when these types are read or written as XML; other serializers ignore them.
 */
using System.Xml.Serialization;

namespace MobileApi.Model
{


    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class OrderGeneration
    {

        /// <summary>
        /// Backing fields for the posted order all start null. Any element missing from the request
        /// stays null unless the controller defaults it, which it does only for cvr, orderremark,
        /// guestid and stw.
        /// </summary>
        private string propertyidField;

        private string tblField;

        private string uidField;

        private string posField;

        private string orderremarkField;

        private string stwField;

        private string cvrField;

        private string guestidField;

        private string compguestField;

        private string printflagField;

        /// <summary>
        /// This is null when the request has no item collection, in which case the controller's
        /// item loop throws and the save is reported as failed.
        /// </summary>
        private OrderItem[] itemField;



        public string propertyid
        {
            get
            {
                return this.propertyidField;
            }
            set
            {
                this.propertyidField = value;
            }
        }

        public string tbl
        {
            get
            {
                return this.tblField;
            }
            set
            {
                this.tblField = value;
            }
        }
        public string uid
        {
            get
            {
                return this.uidField;
            }
            set
            {
                this.uidField = value;
            }
        }

        public string pos
        {
            get
            {
                return this.posField;
            }
            set
            {
                this.posField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "normalizedString")]
        public string orderremark
        {
            get
            {
                return this.orderremarkField;
            }
            set
            {
                this.orderremarkField = value;
            }
        }

        public string stw
        {
            get
            {
                return this.stwField;
            }
            set
            {
                this.stwField = value;
            }
        }

        public string cvr
        {
            get
            {
                return this.cvrField;
            }
            set
            {
                this.cvrField = value;
            }
        }

        public string guestid
        {
            get
            {
                return this.guestidField;
            }
            set
            {
                this.guestidField = value;
            }
        }

        public string compguest
        {
            get
            {
                return this.compguestField;
            }
            set
            {
                this.compguestField = value;
            }
        }

        public string printflag
        {
            get
            {
                return this.printflagField;
            }
            set
            {
                this.printflagField = value;
            }
        }

        /// <summary>
        /// In XML the array is an item wrapper holding one orderitem element per entry.
        /// IsNullable=false means null entries are left out rather than written as nil elements.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("orderitem", IsNullable = false)]
        public OrderItem[] item
        {
            get
            {
                return this.itemField;
            }
            set
            {
                this.itemField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class OrderItem
    {

        /// <summary>
        /// Backing fields for one order line are all strings. The controller writes them into typed
        /// DataTable columns, and that is where type conversion happens.
        /// </summary>
        private string itemcodeField;

        private string itemqtyField;

        private string itemrateField;

        /// <summary>
        /// Defaults to "0" so that a line without a discount element still carries one. Only an
        /// explicit null reaches the controller's own check, which also stores 0.
        /// </summary>
        private string itemdiscField = "0";

        private string itemtaxstruField;

        private string itemremarkField;

        private string groupcodeField;

        /// <summary>
        /// Null when the line has no groups; the controller then adds no variant rows for that
        /// line.
        /// </summary>
        private ItemGroups[] itemgroupsField;

        private string Extra1Field;

        /// <summary>
        /// Copied onto the item row and onto every variant row under it, which is how the two
        /// tables are linked.
        /// </summary>
        private string SNField;

        /// <summary>
        /// Written as ITEMID on the item row and on every variant row under it.
        /// </summary>
        public string itemcode
        {
            get
            {
                return this.itemcodeField;
            }
            set
            {
                this.itemcodeField = value;
            }
        }

        /// <summary>
        /// Becomes ITEM_QTY and must convert to that column's type, or the row assignment throws.
        /// </summary>
        public string itemqty
        {
            get
            {
                return this.itemqtyField;
            }
            set
            {
                this.itemqtyField = value;
            }
        }

        /// <summary>
        /// Written twice, as ITEM_RATE and as ACT_RATE.
        /// </summary>
        public string itemrate
        {
            get
            {
                return this.itemrateField;
            }
            set
            {
                this.itemrateField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "normalizedString")]
        public string itemdisc
        {
            get
            {
                return this.itemdiscField;
            }
            set
            {
                this.itemdiscField = value;
            }
        }

        /// <summary>
        /// Becomes the TAXID column.
        /// </summary>
        public string itemtaxstru
        {
            get
            {
                return this.itemtaxstruField;
            }
            set
            {
                this.itemtaxstruField = value;
            }
        }

        /// <summary>
        /// Becomes the line's Remark column, which is separate from the order-level orderremark.
        /// </summary>
        public string itemremark
        {
            get
            {
                return this.itemremarkField;
            }
            set
            {
                this.itemremarkField = value;
            }
        }

        /// <summary>
        /// Becomes the Grp column.
        /// </summary>
        public string groupcode
        {
            get
            {
                return this.groupcodeField;
            }
            set
            {
                this.groupcodeField = value;
            }
        }

        public ItemGroups[] itemgroups
        {
            get
            {
                return this.itemgroupsField;
            }
            set
            {
                this.itemgroupsField = value;
            }
        }

        /// <summary>
        /// Written only when it is not null; otherwise the column keeps the table default.
        /// </summary>
        public string Extra1
        {
            get
            {
                return this.Extra1Field;
            }
            set
            {
                this.Extra1Field = value;
            }
        }

        public string SN
        {
            get
            {
                return this.SNField;
            }
            set
            {
                this.SNField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class ItemGroups
    {

        /// <summary>
        /// One group's variant list. A null list inside a non-null itemgroups array makes the
        /// controller's inner loop throw.
        /// </summary>
        private Variants[] variantsField;

        /// <summary>
        /// In XML this is a variants wrapper with one variant element per entry.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("variant", IsNullable = false)]
        public Variants[] variants
        {
            get
            {
                return this.variantsField;
            }
            set
            {
                this.variantsField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class Variants
    {

        /// <summary>
        /// Each variant becomes one variant-table row: variantcode as VARIANTID, rate as ITEM_RATE
        /// and Qty as QTY, alongside the parent line's ITEMID and SN.
        /// </summary>
        private string variantcodeField;

        private string rateField;

        private string qtyField;

       
        public string variantcode
        {
            get
            {
                return this.variantcodeField;
            }
            set
            {
                this.variantcodeField = value;
            }
        }

        public string rate
        {
            get
            {
                return this.rateField;
            }
            set
            {
                this.rateField = value;
            }
        }

        /// <summary>
        /// The property is spelled Qty with a capital Q, so that is also its element name.
        /// </summary>
        public string Qty
        {
            get
            {
                return this.qtyField;
            }
            set
            {
                this.qtyField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class orderstatus
    {

        /// <summary>
        /// Listing fields for one order, all held as free text with no line array.
        /// </summary>
        private string orderidField;

        private string guestnameField;

        private string gueststatusField;

        private string orderstatusField;

        private string tableField;

        private string complimentaryField;

        private string doneField;

        private string againField;

        /// <summary>
        /// Property names keep their underscores, so the element names are order_id, guest_status
        /// and order_status.
        /// </summary>
        public string order_id
        {
            get
            {
                return this.orderidField;
            }
            set
            {
                this.orderidField = value;
            }
        }

        public string guestname
        {
            get
            {
                return this.guestnameField;
            }
            set
            {
                this.guestnameField = value;
            }
        }

        public string guest_status
        {
            get
            {
                return this.gueststatusField;
            }
            set
            {
                this.gueststatusField = value;
            }
        }

        public string order_status
        {
            get
            {
                return this.orderstatusField;
            }
            set
            {
                this.orderstatusField = value;
            }
        }

        public string table
        {
            get
            {
                return this.tableField;
            }
            set
            {
                this.tableField = value;
            }
        }

        public string complimentary
        {
            get
            {
                return this.complimentaryField;
            }
            set
            {
                this.complimentaryField = value;
            }
        }

        public string done
        {
            get
            {
                return this.doneField;
            }
            set
            {
                this.doneField = value;
            }
        }

        /// <summary>
        /// Capitalised unlike its siblings, so the element is named Again.
        /// </summary>
        public string Again
        {
            get
            {
                return this.againField;
            }
            set
            {
                this.againField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class orderdetails
    {

        /// <summary>
        /// Repeats the orderstatus listing fields and adds uid, pos, guest, compguest and printflag
        /// as in OrderGeneration. It has no propertyid, tbl, cvr or remark, and its line array is
        /// named orderitem rather than item.
        /// </summary>
        private string orderidField;

        private string guestnameField;

        private string gueststatusField;

        private string orderstatusField;

        private string tableField;

        private string complimentaryField;

        private string doneField;

        private string againField;

        private string uidField;

        private string posField;

        /// <summary>
        /// Named guest here, where OrderGeneration uses guestid.
        /// </summary>
        private string guestField;

        private string compguestField;

        private string printflagField;

        private OrderItem2[] orderitemField;

        public string order_id
        {
            get
            {
                return this.orderidField;
            }
            set
            {
                this.orderidField = value;
            }
        }

        public string guestname
        {
            get
            {
                return this.guestnameField;
            }
            set
            {
                this.guestnameField = value;
            }
        }

        public string guest_status
        {
            get
            {
                return this.gueststatusField;
            }
            set
            {
                this.gueststatusField = value;
            }
        }

        public string order_status
        {
            get
            {
                return this.orderstatusField;
            }
            set
            {
                this.orderstatusField = value;
            }
        }

        public string table
        {
            get
            {
                return this.tableField;
            }
            set
            {
                this.tableField = value;
            }
        }

        public string complimentary
        {
            get
            {
                return this.complimentaryField;
            }
            set
            {
                this.complimentaryField = value;
            }
        }

        public string done
        {
            get
            {
                return this.doneField;
            }
            set
            {
                this.doneField = value;
            }
        }

        public string Again
        {
            get
            {
                return this.againField;
            }
            set
            {
                this.againField = value;
            }
        }

        public string uid
        {
            get
            {
                return this.uidField;
            }
            set
            {
                this.uidField = value;
            }
        }

        public string pos
        {
            get
            {
                return this.posField;
            }
            set
            {
                this.posField = value;
            }
        }

        public string guest
        {
            get
            {
                return this.guestField;
            }
            set
            {
                this.guestField = value;
            }
        }

        public string compguest
        {
            get
            {
                return this.compguestField;
            }
            set
            {
                this.compguestField = value;
            }
        }

        public string printflag
        {
            get
            {
                return this.printflagField;
            }
            set
            {
                this.printflagField = value;
            }
        }

        /// <summary>
        /// Serialized as an orderitem wrapper whose children are also named orderitem.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("orderitem", IsNullable = false)]
        public OrderItem2[] orderitem
        {
            get
            {
                return this.orderitemField;
            }
            set
            {
                this.orderitemField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class OrderItem2
    {

        /// <summary>
        /// Mirrors OrderItem's line fields except SN.
        /// </summary>
        private string itemcodeField;

        private string itemqtyField;

        private string itemrateField;

        /// <summary>
        /// Uses the same "0" default as OrderItem's discount.
        /// </summary>
        private string itemdiscField = "0";

        private string itemtaxstruField;

        private string itemremarkField;

        private string groupcodeField;

        /// <summary>
        /// Holds ItemGroups2, whose variants have no Qty.
        /// </summary>
        private ItemGroups2[] itemgroupsField;

        private string Extra1Field;

        public string itemcode
        {
            get
            {
                return this.itemcodeField;
            }
            set
            {
                this.itemcodeField = value;
            }
        }

        public string itemqty
        {
            get
            {
                return this.itemqtyField;
            }
            set
            {
                this.itemqtyField = value;
            }
        }

        public string itemrate
        {
            get
            {
                return this.itemrateField;
            }
            set
            {
                this.itemrateField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType = "normalizedString")]
        public string itemdisc
        {
            get
            {
                return this.itemdiscField;
            }
            set
            {
                this.itemdiscField = value;
            }
        }

        public string itemtaxstru
        {
            get
            {
                return this.itemtaxstruField;
            }
            set
            {
                this.itemtaxstruField = value;
            }
        }

        public string itemremark
        {
            get
            {
                return this.itemremarkField;
            }
            set
            {
                this.itemremarkField = value;
            }
        }

        public string groupcode
        {
            get
            {
                return this.groupcodeField;
            }
            set
            {
                this.groupcodeField = value;
            }
        }

        public ItemGroups2[] itemgroups
        {
            get
            {
                return this.itemgroupsField;
            }
            set
            {
                this.itemgroupsField = value;
            }
        }

        public string Extra1
        {
            get
            {
                return this.Extra1Field;
            }
            set
            {
                this.Extra1Field = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class ItemGroups2
    {

        /// <summary>
        /// The XML form matches ItemGroups: a variants wrapper with variant children.
        /// </summary>
        private Variants2[] variantsField;

        [System.Xml.Serialization.XmlArrayItemAttribute("variant", IsNullable = false)]
        public Variants2[] variants
        {
            get
            {
                return this.variantsField;
            }
            set
            {
                this.variantsField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class Variants2
    {

        /// <summary>
        /// Only a code and a rate; unlike Variants, there is no quantity field.
        /// </summary>
        private string variantcodeField;

        private string rateField;

        public string variantcode
        {
            get
            {
                return this.variantcodeField;
            }
            set
            {
                this.variantcodeField = value;
            }
        }

        public string rate
        {
            get
            {
                return this.rateField;
            }
            set
            {
                this.rateField = value;
            }
        }
    }

    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class trnstatus
    {

        private string statusField;

        private string messageField;

        /// <summary>
        /// Carries the text "true" or "false", not a boolean, so clients compare strings.
        /// </summary>
        public string status
        {
            get
            {
                return this.statusField;
            }
            set
            {
                this.statusField = value;
            }
        }

        /// <summary>
        /// On success this holds the comma-joined order numbers from OrdTrn, such as "A12,A13",
        /// which may be empty. On failure it holds the exception message.
        /// </summary>
        public string message
        {
            get
            {
                return this.messageField;
            }
            set
            {
                this.messageField = value;
            }
        }
    }
}
