/*
 * Partial class holding an integer id and a string secredid.
 */
namespace DiamondAccountWeb
{
    public partial class tokentbl
    {
        public int id { get; set; }
        public string secredid { get; set; }
    }
}
