/*
 * Entity behind DiamAccountEntities.viauchinas: for each invoice, a via party and amount alongside
 * the party, transaction type, and pay, receive and difference figures.
 */
namespace DiamondAccountWeb
{
    using System;
    
    public partial class viauchina
    {
        public int v_id { get; set; }
        public string invoice_no { get; set; }
        public string artical { get; set; }
        public System.DateTime invoice_date { get; set; }
        public int s_id { get; set; }
        /// <summary>
        /// Unlike in tradinguchina, sell_differnt_amount, payamount and recamount are nullable
        /// here, while outstandingamount is not.
        /// </summary>
        public Nullable<double> sell_differnt_amount { get; set; }
        public Nullable<double> payamount { get; set; }
        public Nullable<double> recamount { get; set; }
        public double outstandingamount { get; set; }
        public string vaipartyname { get; set; }
        public Nullable<double> viaamount { get; set; }
        public string partyname { get; set; }
        public string transactiontype { get; set; }
    }
}
