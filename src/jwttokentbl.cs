/*
 * Partial class whose only property here is an integer id.
 */
namespace DiamondAccountWeb
{
    public partial class jwttokentbl
    {
        public int id { get; set; }
    }
}
