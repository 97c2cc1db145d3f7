/*
 * OWIN entry point, chosen through the OwinStartup attribute. It builds the pipeline in order: an
 * OAuth token server at /token, then bearer authentication, then Web API configured by
 * WebApiConfig.Register.
 */
using Microsoft.Owin;
using Owin;
using System;
using Microsoft.Owin.Security.OAuth;

[assembly: OwinStartup(typeof(DiamondAccountWeb.Startup))]
namespace DiamondAccountWeb
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            MyauthoritationProvider myprovider = new MyauthoritationProvider();
            // Tokens expire one minute after issue, and because AllowInsecureHttp is false the
            // token endpoint accepts only HTTPS requests.
            OAuthAuthorizationServerOptions options = new OAuthAuthorizationServerOptions
            {
                AllowInsecureHttp = false,
                TokenEndpointPath = new Microsoft.Owin.PathString("/token"),
                AccessTokenExpireTimeSpan = TimeSpan.FromMinutes(1),
                Provider = myprovider
            };
            // The authentication middlewares are added before UseWebApi so that requests reach the
            // controllers with their bearer identity already set.
            app.UseOAuthAuthorizationServer(options);
            app.UseOAuthBearerAuthentication(new OAuthBearerAuthenticationOptions());
            System.Web.Http.HttpConfiguration config = new System.Web.Http.HttpConfiguration();
            WebApiConfig.Register(config);
            app.UseWebApi(config);
        }
    }
}
