// Stand-in for Microsoft.AspNet.WebApi.Cors, which no registry serves here: the EnableCors attribute and
// config.EnableCors(), a message handler that answers preflight requests and adds
// Access-Control-Allow-Origin for actions or controllers that carry the attribute.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Controllers;
using System.Web.Http.Cors;

namespace System.Web.Http.Cors
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public class EnableCorsAttribute : Attribute
    {
        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            Origins = origins;
            Headers = headers;
            Methods = methods;
        }

        public string Origins { get; private set; }
        public string Headers { get; private set; }
        public string Methods { get; private set; }

        internal bool Allows(string origin)
        {
            return Origins == "*" || Origins.Split(',').Any(o => o.Trim().Equals(origin, StringComparison.OrdinalIgnoreCase));
        }
    }
}

namespace System.Web.Http
{
    public static class CorsHttpConfigurationExtensions
    {
        public static void EnableCors(this HttpConfiguration httpConfiguration)
        {
            httpConfiguration.MessageHandlers.Add(new CorsMessageHandler());
        }

        class CorsMessageHandler : DelegatingHandler
        {
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                string origin = First(request, "Origin");
                if (origin == null)
                    return await base.SendAsync(request, cancellationToken);
                string requestedMethod = First(request, "Access-Control-Request-Method");
                bool preflight = request.Method == HttpMethod.Options && requestedMethod != null;
                EnableCorsAttribute policy = FindPolicy(request, preflight ? new HttpMethod(requestedMethod) : request.Method);
                if (policy != null && !policy.Allows(origin))
                    policy = null;
                // This stub answers a preflight with 200 whenever the origin matches, even if the
                // requested method or headers are not in the policy's lists. The library's CORS
                // engine checks both and rejects a preflight that fails either check.
                HttpResponseMessage response = preflight
                    ? new HttpResponseMessage(policy == null ? HttpStatusCode.BadRequest : HttpStatusCode.OK)
                    : await base.SendAsync(request, cancellationToken);
                if (policy == null)
                    return response;
                response.Headers.Add("Access-Control-Allow-Origin", policy.Origins == "*" ? "*" : origin);
                if (preflight)
                {
                    response.Headers.Add("Access-Control-Allow-Methods", policy.Methods == "*" ? requestedMethod : policy.Methods);
                    string requestedHeaders = First(request, "Access-Control-Request-Headers");
                    if (requestedHeaders != null)
                        response.Headers.Add("Access-Control-Allow-Headers", policy.Headers == "*" ? requestedHeaders : policy.Headers);
                }
                return response;
            }

            static string First(HttpRequestMessage request, string header)
            {
                return request.Headers.Contains(header) ? request.Headers.GetValues(header).FirstOrDefault() : null;
            }

            /// <summary>The EnableCors attribute of the action (else its controller) that the request selects with the method given.</summary>
            static EnableCorsAttribute FindPolicy(HttpRequestMessage request, HttpMethod method)
            {
                HttpMethod original = request.Method;
                try
                {
                    request.Method = method;
                    var configuration = request.GetConfiguration();
                    var routeData = configuration.Routes.GetRouteData(request);
                    if (routeData == null)
                        return null;
                    request.SetRouteData(routeData);
                    var controller = configuration.Services.GetHttpControllerSelector().SelectController(request);
                    var context = new HttpControllerContext(configuration, routeData, request) { ControllerDescriptor = controller };
                    var action = configuration.Services.GetActionSelector().SelectAction(context);
                    return action.GetCustomAttributes<EnableCorsAttribute>().FirstOrDefault()
                        ?? controller.GetCustomAttributes<EnableCorsAttribute>().FirstOrDefault();
                }
                catch (HttpResponseException)
                {
                    return null;
                }
                finally
                {
                    request.Method = original;
                }
            }
        }
    }
}
