/*
 * Entity behind DiamAccountEntities.uchinapayrecs: a dated amount per party, transaction type and
 * bank, with a u_id of the same type as uchina.u_id.
 */
namespace DiamondAccountWeb
{
    using System;
    
    public partial class uchinapayrec
    {
        public int id { get; set; }
        public System.DateTime tdate { get; set; }
        public string partyname { get; set; }
        public string transactiontype { get; set; }
        public string bankname { get; set; }
        public double amount { get; set; }
        public int u_id { get; set; }
    }
}
