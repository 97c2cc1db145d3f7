/*
 * Entity behind DiamAccountEntities.temptbls: per-party invoice rows with carat, terms, due day
 * and due date, outstanding amount and remark. finalamount and recpayamount are the only nullable
 * columns.
 */
namespace DiamondAccountWeb
{
    using System;
    
    public partial class temptbl
    {
        public int id { get; set; }
        public int dueday { get; set; }
        public System.DateTime invoicedate { get; set; }
        public string partyname { get; set; }
        public double carat { get; set; }
        public System.DateTime duedate { get; set; }
        public double outstandingamount { get; set; }
        public int terms { get; set; }
        public string remark { get; set; }
        public Nullable<double> finalamount { get; set; }
        public Nullable<double> recpayamount { get; set; }
    }
}
