/*
 * Partial class whose only property here is an integer id.
 */
namespace DiamondAccountWeb
{
    public partial class usermst
    {
        public int id { get; set; }
    }
}
