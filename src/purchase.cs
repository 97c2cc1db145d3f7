/*
 * Entity behind DiamAccountEntities.purchases: one invoice header per row, with party, dates,
 * terms, carat and amount totals, adjustments and payment state. subpurchase and subsell each
 * declare a p_id property of the same type.
 */
namespace DiamondAccountWeb
{
    using System;
    
    public partial class purchase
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
        /// <summary>
        /// plus, minus and receive_amount are nullable, so arithmetic on them must handle null;
        /// final_amount and outstanding_amount are not nullable.
        /// </summary>
        public Nullable<double> plus { get; set; }
        public Nullable<double> minus { get; set; }
        public double final_amount { get; set; }
        public Nullable<double> receive_amount { get; set; }
        public double outstanding_amount { get; set; }
        public bool is_delete { get; set; }
        public string remark { get; set; }
        /// <summary>
        /// Is_stock is nullable, unlike is_delete.
        /// </summary>
        public Nullable<bool> Is_stock { get; set; }
    }
}
