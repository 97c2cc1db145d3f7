/*
 * Entity behind DiamAccountEntities.bankbalances, pairing a bank name with a non-nullable balance.
 */
namespace DiamondAccountWeb
{
    public partial class bankbalance
    {
        public int id { get; set; }
        public string bankname { get; set; }
        public double balance { get; set; }
    }
}
