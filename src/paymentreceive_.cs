/*
 * Entity behind DiamAccountEntities.paymentreceive_, whose property name keeps the trailing
 * underscore of the class. Each row holds a dated amount for a party with bank and mode, plus a
 * carat value and an invoice amount. p_s_id is a plain integer with no navigation property.
 */
namespace DiamondAccountWeb
{
    using System;
    
    public partial class paymentreceive_
    {
        public int id { get; set; }
        public string extra { get; set; }
        public string type { get; set; }
        public string artical { get; set; }
        public string transctiontype { get; set; }
        public string partyname { get; set; }
        public System.DateTime tdate { get; set; }
        public string bankname { get; set; }
        public double amount { get; set; }
        public string tmode { get; set; }
        public int p_s_id { get; set; }
        public double carat { get; set; }
        public double invoice_amount { get; set; }
    }
}
