/*
 * Entity behind DiamAccountEntities.partymsts, holding a party's name and type and a non-nullable
 * is_delete flag.
 */
namespace DiamondAccountWeb
{
    public partial class partymst
    {
        public int party_id { get; set; }
        public string party_name { get; set; }
        public string party_type { get; set; }
        public bool is_delete { get; set; }
    }
}
