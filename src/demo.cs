/*
 * Entity behind DiamAccountEntities.demoes, holding a party name, contact and surname.
 */
namespace DiamondAccountWeb
{
    public partial class demo
    {
        public int id { get; set; }
        public string partyname { get; set; }
        public string contact { get; set; }
        public string surname { get; set; }
    }
}
