/*
 * Entity behind DiamAccountEntities.expenseentries: a dated, bank-linked amount with a remark and
 * the kharchname and kharchgroupt values.
 */
namespace DiamondAccountWeb
{
    using System;
    
    public partial class expenseentry
    {
        public int id { get; set; }
        public System.DateTime tdate { get; set; }
        public string transactiontype { get; set; }
        public string bankname { get; set; }
        public double amount { get; set; }
        public string remark { get; set; }
        public double receive_amount { get; set; }
        /// <summary>
        /// Only outstanding_amount is nullable; receive_amount reads as zero when it is unset.
        /// </summary>
        public Nullable<double> outstanding_amount { get; set; }
        public string kharchname { get; set; }
        public string kharchgroupt { get; set; }
    }
}
