/*
 * Holds a bank name paired with a balance and has no DbSet in DiamAccountEntities.
 */
namespace DiamondAccountWeb.Models
{
    using System.Web;

    public class demobank
    {
        public string bankName { get; set; }
        public double banaBalance { get; set; }
    }
}
