/*
 * Entity behind DiamAccountEntities.uchinas: a dated, bank-linked amount per party and transaction
 * type. receive_amount is nullable and outstanding_amount is not, and uchinapayrec declares a u_id
 * of the same type.
 */
namespace DiamondAccountWeb
{
    using System;
    
    public partial class uchina
    {
        public int u_id { get; set; }
        public System.DateTime tdate { get; set; }
        public string partyname { get; set; }
        public string transactiontype { get; set; }
        public string bankname { get; set; }
        public double amount { get; set; }
        public string remark { get; set; }
        public Nullable<double> receive_amount { get; set; }
        public double outstanding_amount { get; set; }
    }
}
