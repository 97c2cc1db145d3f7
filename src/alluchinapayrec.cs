/*
 * Entity behind DiamAccountEntities.alluchinapayrecs: a dated amount for a party with transaction
 * type and bank. all_id and uchina_type are plain values with no navigation property.
 */
namespace DiamondAccountWeb
{
    using System;
    
    public partial class alluchinapayrec
    {
        public int id { get; set; }
        public string partyname { get; set; }
        public System.DateTime tdate { get; set; }
        public string transactiontype { get; set; }
        public string bankname { get; set; }
        public double amount { get; set; }
        public int all_id { get; set; }
        public string uchina_type { get; set; }
    }
}
