/*
 * Entity behind DiamAccountEntities.banktransfers: a dated transfer with paying and receiving bank
 * names and separate pay and receive amounts, neither of which is nullable.
 */
namespace DiamondAccountWeb
{
    using System;
    
    public partial class banktransfer
    {
        public int id { get; set; }
        public System.DateTime tdate { get; set; }
        public string paybankname { get; set; }
        public string recbankname { get; set; }
        public string remark { get; set; }
        public double payamount { get; set; }
        public double recamount { get; set; }
    }
}
