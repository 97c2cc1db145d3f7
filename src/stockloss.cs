/*
 * Entity behind DiamAccountEntities.stocklosses: nullable carat additions and reductions for an
 * invoice and party. s_id is a nullable int, so it may be left unset.
 */
namespace DiamondAccountWeb
{
    using System;
    
    public partial class stockloss
    {
        public int Id { get; set; }
        public string Invoice_no { get; set; }
        public string party_name { get; set; }
        public Nullable<double> add_carat { get; set; }
        public Nullable<double> less_carat { get; set; }
        public Nullable<int> s_id { get; set; }
    }
}
