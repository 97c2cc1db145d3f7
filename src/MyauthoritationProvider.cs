/*
 * OAuth provider for the password grant: every client is accepted, and a token is issued only when
 * the user name and password equal the AdminUserName and AdminPassword app settings.
 */
using Microsoft.Owin.Security.OAuth;
using System.Configuration;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;

namespace DiamondAccountWeb
{
    public class MyauthoritationProvider : OAuthAuthorizationServerProvider
    {
        public override async Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            
            // No client id or secret is inspected, so every token request goes on to the resource
            // owner check below.
            context.Validated();
        }
        public override async Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            ClaimsIdentity ident = new ClaimsIdentity(context.Options.AuthenticationType);
            if(context.UserName == ConfigurationManager.AppSettings["AdminUserName"] && context.Password == ConfigurationManager.AppSettings["AdminPassword"])
            {
                // A match yields an identity with the admin role, a username claim and a display
                // name; any other pair sets an error and no token is issued.
                ident.AddClaim(new Claim( ClaimTypes.Role, "admin"));
                ident.AddClaim(new Claim("username", "user"));
                ident.AddClaim(new Claim(ClaimTypes.Name, "Sample Admin"));
                context.Validated(ident);
            }
            else
            {
                context.SetError("Invalig Grand", "provid username and passower");
            }
        }
    }
}
