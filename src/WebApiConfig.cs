/*
 * Configures Web API with CORS support, attribute routes and a convention route that takes the
 * action name from the URL.
 */
using System.Web;
using System.Web.Http;

namespace DiamondAccountWeb
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // Web API configuration and services
            config.EnableCors();

            // Web API routes
            config.MapHttpAttributeRoutes();

            // For example, api/sample/get/5 selects controller sample, action get and id 5; the id
            // segment may be left out.
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
