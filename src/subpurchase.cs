/*
 * Entity behind DiamAccountEntities.subpurchases: one lot line per row with carat, price and
 * amount, plus a p_id of the same type as purchase.p_id and repeated invoice and party fields.
 * sell_lot and is_delete are both non-nullable flags.
 */
namespace DiamondAccountWeb
{
    public partial class subpurchase
    {
        public int sub_p_id { get; set; }
        public int p_id { get; set; }
        public string invoice_no { get; set; }
        public string extra { get; set; }
        public string type { get; set; }
        public string artical { get; set; }
        public string party_name { get; set; }
        public int lot_id { get; set; }
        public double carat { get; set; }
        public double price { get; set; }
        public double amount { get; set; }
        public bool sell_lot { get; set; }
        public bool is_delete { get; set; }
    }
}
