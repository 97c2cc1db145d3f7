/*
 * Entity behind DiamAccountEntities.sells: a sales invoice header with party, dates, terms, carat
 * and amount totals, payment state, sell-side carat, price and invoice figures, and adjustments.
 * subsell, tradinguchina and viauchina declare an int s_id, and stockloss declares a nullable one.
 */
namespace DiamondAccountWeb
{
    using System;
    
    public partial class sell
    {
        public int s_id { get; set; }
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
        public double final_amount { get; set; }
        public double receive_amount { get; set; }
        public double outstanding_amount { get; set; }
        public double sell_carat { get; set; }
        public double sell_price { get; set; }
        public double sell_invoice { get; set; }
        public double sell_differnt_amount { get; set; }
        public bool is_delete { get; set; }
        public string remark { get; set; }
        /// <summary>
        /// Each of the four numbered vai slots pairs a name with a nullable amount; a slot that is
        /// never set leaves both null.
        /// </summary>
        public string vai_1 { get; set; }
        public Nullable<double> vai_1_amount { get; set; }
        public string vai_2 { get; set; }
        public Nullable<double> vai_2_amount { get; set; }
        public string vai_3 { get; set; }
        public Nullable<double> vai_3_amount { get; set; }
        public string vai_4 { get; set; }
        public Nullable<double> vai_4_amount { get; set; }
        public Nullable<double> plus { get; set; }
        public Nullable<double> minus { get; set; }
        /// <summary>
        /// add_carat and less_carat are non-nullable here, while stockloss declares nullable
        /// properties with the same names.
        /// </summary>
        public double add_carat { get; set; }
        public double less_carat { get; set; }
        public Nullable<bool> Is_stock { get; set; }
    }
}
