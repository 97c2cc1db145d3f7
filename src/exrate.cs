/*
 * Entity behind DiamAccountEntities.exrates, holding one diramexrate value per row.
 */
namespace DiamondAccountWeb
{
    public partial class exrate
    {
        public int id { get; set; }
        public double diramexrate { get; set; }
    }
}
