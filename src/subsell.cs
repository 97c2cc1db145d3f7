/*
 * Entity behind DiamAccountEntities.subsells: one lot line carrying s_id along with p_id and a
 * nullable sub_p_id, of the same types used by sell, purchase and subpurchase.
 */
namespace DiamondAccountWeb
{
    using System;
    
    public partial class subsell
    {
        public int sub_s_id { get; set; }
        public string invoice_no { get; set; }
        public int s_id { get; set; }
        public string extra { get; set; }
        public string type { get; set; }
        public string artical { get; set; }
        public string party_name { get; set; }
        public int lot_id { get; set; }
        public double carat { get; set; }
        public double price { get; set; }
        public double amount { get; set; }
        public Nullable<bool> is_delete_lot { get; set; }
        public int p_id { get; set; }
        /// <summary>
        /// Each row keeps the original price and amount next to new_price and new_amount, with
        /// add_percent and addfixamount stored as nullable values.
        /// </summary>
        public Nullable<double> add_percent { get; set; }
        public double new_price { get; set; }
        public double new_amount { get; set; }
        public Nullable<int> sub_p_id { get; set; }
        public Nullable<double> addfixamount { get; set; }
    }
}
