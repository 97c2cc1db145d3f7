/*
 * Flat view model that combines the header fields of purchase with the lot fields of subpurchase,
 * so one object carries an invoice together with one of its lines. It has no DbSet in
 * DiamAccountEntities, so values are copied into it property by property.
 */
using System;
using System.Web;

namespace DiamondAccountWeb.Models
{
    public class purchasesubpurchaseVM
    {
        public int p_id { get; set; }
        public string invoice_no { get; set; }
        public string extra { get; set; }
        public string type { get; set; }
        public string artical { get; set; }
        public string party_name { get; set; }
        public System.DateTime invoice_date { get; set; }
        public int terms { get; set; }
        public System.DateTime due_date { get; set; }
        public double total_carat { get; set; }
        public double total_amount { get; set; }
        public Nullable<double> plus { get; set; }
        public Nullable<double> minus { get; set; }
        public double final_amount { get; set; }
        public Nullable<double> receive_amount { get; set; }
        public double outstanding_amount { get; set; }
        public bool is_delete { get; set; }
        /// <summary>
        /// current_date has no counterpart in purchase; if nobody sets it, it stays
        /// DateTime.MinValue.
        /// </summary>
        public System.DateTime current_date { get; set; }

        public string remark { get; set; }
        public int sub_p_id { get; set; }
        public int lot_id { get; set; }
        public double carat { get; set; }
        public double price { get; set; }
        public double amount { get; set; }
        public bool sell_lot { get; set; }
        /// <summary>
        /// partyname is separate from party_name above, and nothing here keeps the two equal.
        /// </summary>
        public string partyname { get; set; }
    }
}
