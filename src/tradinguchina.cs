/*
 * Entity behind DiamAccountEntities.tradinguchinas. It holds s_id, p_id and t_id together with
 * invoice, article, party and transaction type fields, and its sell difference, pay, receive and
 * outstanding amounts are all non-nullable.
 */
namespace DiamondAccountWeb
{
    using System;
    
    public partial class tradinguchina
    {
        public string buypartyname { get; set; }
        public string invoice_no { get; set; }
        public string artical { get; set; }
        public System.DateTime invoice_date { get; set; }
        public int s_id { get; set; }
        public double sell_differnt_amount { get; set; }
        public double payamount { get; set; }
        public double recamount { get; set; }
        public double outstandingamount { get; set; }
        public int p_id { get; set; }
        public int t_id { get; set; }
        public string transactiontype { get; set; }
    }
}
