/*
 * Carries only a party name and has no DbSet in DiamAccountEntities.
 */
namespace DiamondAccountWeb.Models
{
    using System.Web;

    public class uchinpartyVM
    {
        public string partyname { get; set; }
    }
}
