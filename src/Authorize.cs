namespace DiamondAccountWeb
{
    /// <summary>
    /// The project's authorize attribute: Web API's check that the caller's principal is authenticated.
    /// </summary>
    public class AuthorizeAttribute : System.Web.Http.AuthorizeAttribute
    {
    }
}
