// Stand-in for the OWIN packages that no registry serves here (Owin, Microsoft.Owin,
// Microsoft.Owin.Hosting, Microsoft.Owin.Security.OAuth, Microsoft.AspNet.WebApi.Owin): an app builder
// whose pipeline runs over HttpRequestMessage, the OAuth password-grant token endpoint, bearer
// authentication, UseWebApi, and a host WebApp.Start that serves the pipeline on HttpListener.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using Microsoft.Owin;
using Microsoft.Owin.Security.OAuth;
using Newtonsoft.Json.Linq;

namespace Owin
{
    /// <summary>One step of the pipeline: answers the request itself or hands it to the next step.</summary>
    public delegate Task<HttpResponseMessage> Middleware(HttpRequestMessage request, Func<Task<HttpResponseMessage>> next);

    public interface IAppBuilder
    {
        IAppBuilder Use(Middleware middleware);
    }

    public class AppBuilder : IAppBuilder
    {
        readonly List<Middleware> steps = new List<Middleware>();

        public IAppBuilder Use(Middleware middleware)
        {
            steps.Add(middleware);
            return this;
        }

        /// <summary>The built pipeline as a message handler; requests that no step answers get 404.</summary>
        public HttpMessageHandler Build()
        {
            return new Pipeline(steps.ToArray());
        }

        class Pipeline : HttpMessageHandler
        {
            readonly Middleware[] steps;

            public Pipeline(Middleware[] steps)
            {
                this.steps = steps;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (request.GetRequestContext() == null)
                    request.SetRequestContext(new HttpRequestContext { IsLocal = true, VirtualPathRoot = "/" });
                return Invoke(request, 0);
            }

            Task<HttpResponseMessage> Invoke(HttpRequestMessage request, int index)
            {
                if (index == steps.Length)
                    return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound));
                return steps[index](request, () => Invoke(request, index + 1));
            }
        }
    }

    public static class OAuthAuthorizationServerExtensions
    {
        public static IAppBuilder UseOAuthAuthorizationServer(this IAppBuilder app, OAuthAuthorizationServerOptions options)
        {
            return app.Use(async (request, next) =>
            {
                bool secure = request.RequestUri.Scheme == Uri.UriSchemeHttps || options.AllowInsecureHttp;
                if (!secure || request.Method != HttpMethod.Post || request.RequestUri.AbsolutePath != options.TokenEndpointPath.Value)
                    return await next();
                var form = new FormDataCollection(request.Content == null ? "" : await request.Content.ReadAsStringAsync());
                // Any grant type other than password gets unsupported_grant_type here, while the
                // library also passes client_credentials, refresh_token and custom grants to the
                // provider.
                if (form.Get("grant_type") != "password")
                    return Answer(HttpStatusCode.BadRequest, new JObject { ["error"] = "unsupported_grant_type" });
                var client = new OAuthValidateClientAuthenticationContext();
                await options.Provider.ValidateClientAuthentication(client);
                if (!client.IsValidated)
                    return Answer(HttpStatusCode.BadRequest, new JObject { ["error"] = "invalid_client" });
                var grant = new OAuthGrantResourceOwnerCredentialsContext(options, form.Get("username"), form.Get("password"));
                await options.Provider.GrantResourceOwnerCredentials(grant);
                if (grant.Identity == null)
                {
                    var error = new JObject { ["error"] = grant.Error ?? "invalid_grant" };
                    if (grant.ErrorDescription != null)
                        error["error_description"] = grant.ErrorDescription;
                    return Answer(HttpStatusCode.BadRequest, error);
                }
                // The token is a random key into this process's AccessTokens table rather than the
                // library's data-protected ticket. It is therefore honoured only by this process
                // and is lost when the process restarts.
                return Answer(HttpStatusCode.OK, new JObject
                {
                    ["access_token"] = AccessTokens.Issue(grant.Identity, options.AccessTokenExpireTimeSpan),
                    ["token_type"] = "bearer",
                    ["expires_in"] = (long)options.AccessTokenExpireTimeSpan.TotalSeconds
                });
            });
        }

        static HttpResponseMessage Answer(HttpStatusCode status, JObject body)
        {
            return new HttpResponseMessage(status) { Content = new StringContent(body.ToString(Newtonsoft.Json.Formatting.None), Encoding.UTF8, "application/json") };
        }
    }

    public static class OAuthBearerAuthenticationExtensions
    {
        public static IAppBuilder UseOAuthBearerAuthentication(this IAppBuilder app, OAuthBearerAuthenticationOptions options)
        {
            return app.Use((request, next) =>
            {
                var header = request.Headers.Authorization;
                if (header != null && string.Equals(header.Scheme, "Bearer", StringComparison.OrdinalIgnoreCase))
                {
                    ClaimsIdentity identity = AccessTokens.Find(header.Parameter);
                    if (identity != null)
                        request.GetRequestContext().Principal = new ClaimsPrincipal(identity);
                }
                return next();
            });
        }
    }

    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            var server = new HttpMessageInvoker(new HttpServer(configuration));
            return app.Use(async (request, next) =>
            {
                var context = request.GetRequestContext();
                var policy = configuration.IncludeErrorDetailPolicy;
                context.IncludeErrorDetail = policy == IncludeErrorDetailPolicy.Always || (policy != IncludeErrorDetailPolicy.Never && context.IsLocal);
                HttpResponseMessage response = await server.SendAsync(request, CancellationToken.None);
                // The answer is written out before the request's resources, its controller among them, are disposed.
                if (response.Content != null)
                    await response.Content.LoadIntoBufferAsync();
                request.DisposeRequestResources();
                return response;
            });
        }
    }

    /// <summary>The access tokens this process has issued, each with its identity and its expiry.</summary>
    static class AccessTokens
    {
        static readonly ConcurrentDictionary<string, Tuple<ClaimsIdentity, DateTime>> issued = new ConcurrentDictionary<string, Tuple<ClaimsIdentity, DateTime>>();

        public static string Issue(ClaimsIdentity identity, TimeSpan lifetime)
        {
            var bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            string token = Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            issued[token] = Tuple.Create(identity, DateTime.UtcNow + lifetime);
            return token;
        }

        public static ClaimsIdentity Find(string token)
        {
            Tuple<ClaimsIdentity, DateTime> entry;
            if (token == null || !issued.TryGetValue(token, out entry))
                return null;
            if (entry.Item2 > DateTime.UtcNow)
                return entry.Item1;
            issued.TryRemove(token, out entry);
            return null;
        }
    }
}

namespace Microsoft.Owin
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class OwinStartupAttribute : Attribute
    {
        public OwinStartupAttribute(Type startupType)
        {
            StartupType = startupType;
        }

        public Type StartupType { get; private set; }
    }

    public struct PathString
    {
        public PathString(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        /// <summary>Runs TStartup's Configuration and serves the built pipeline at the url until disposed.</summary>
        public static IDisposable Start<TStartup>(string url)
        {
            var app = new global::Owin.AppBuilder();
            typeof(TStartup).GetMethod("Configuration").Invoke(Activator.CreateInstance<TStartup>(), new object[] { app });
            return new ListenerHost(new HttpMessageInvoker(app.Build()), url.EndsWith("/") ? url : url + "/");
        }

        class ListenerHost : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            readonly HttpMessageInvoker pipeline;

            public ListenerHost(HttpMessageInvoker pipeline, string prefix)
            {
                this.pipeline = pipeline;
                listener.Prefixes.Add(prefix);
                listener.Start();
                new Thread(Listen) { IsBackground = true }.Start();
            }

            void Listen()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                        return;
                    }
                    Task.Run(() => Serve(context));
                }
            }

            async Task Serve(HttpListenerContext context)
            {
                var inbound = context.Request;
                var outbound = context.Response;
                try
                {
                    var request = new HttpRequestMessage(new HttpMethod(inbound.HttpMethod), inbound.Url) { Content = new StreamContent(inbound.InputStream) };
                    foreach (string name in inbound.Headers)
                    {
                        string[] values = inbound.Headers.GetValues(name);
                        if (!request.Headers.TryAddWithoutValidation(name, values))
                            request.Content.Headers.TryAddWithoutValidation(name, values);
                    }
                    request.SetRequestContext(new HttpRequestContext { IsLocal = inbound.IsLocal, VirtualPathRoot = "/" });
                    using (var response = await pipeline.SendAsync(request, CancellationToken.None))
                    {
                        outbound.StatusCode = (int)response.StatusCode;
                        // Only the response headers and the content type are copied. The library's
                        // host also sends the other content headers, such as Content-Disposition.
                        foreach (var header in response.Headers)
                            outbound.AddHeader(header.Key, string.Join(", ", header.Value));
                        byte[] body = response.Content == null ? new byte[0] : await response.Content.ReadAsByteArrayAsync();
                        if (response.Content != null && response.Content.Headers.ContentType != null)
                            outbound.ContentType = response.Content.Headers.ContentType.ToString();
                        outbound.ContentLength64 = body.Length;
                        outbound.OutputStream.Write(body, 0, body.Length);
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    outbound.StatusCode = 500;
                }
                finally
                {
                    outbound.Close();
                }
            }

            public void Dispose()
            {
                listener.Close();
            }
        }
    }
}

namespace Microsoft.Owin.Security.OAuth
{
    public class OAuthAuthorizationServerOptions
    {
        public OAuthAuthorizationServerOptions()
        {
            AuthenticationType = "Bearer";
            AccessTokenExpireTimeSpan = TimeSpan.FromMinutes(20);
            Provider = new OAuthAuthorizationServerProvider();
        }

        public string AuthenticationType { get; set; }
        public bool AllowInsecureHttp { get; set; }
        public PathString TokenEndpointPath { get; set; }
        public TimeSpan AccessTokenExpireTimeSpan { get; set; }
        public OAuthAuthorizationServerProvider Provider { get; set; }
    }

    /// <summary>
    /// Carries none of the library's settings, such as Provider or AccessTokenFormat, so the bearer
    /// step always looks tokens up in AccessTokens.
    /// </summary>
    public class OAuthBearerAuthenticationOptions
    {
    }

    /// <summary>Decides the token endpoint's requests; by default it validates no client and grants nothing.</summary>
    public class OAuthAuthorizationServerProvider
    {
        public virtual Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            return Task.FromResult(0);
        }

        public virtual Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            return Task.FromResult(0);
        }
    }

    /// <summary>
    /// Unlike the library's context, this stub has no ClientId or credential accessors, and
    /// Validated() only marks the request as valid.
    /// </summary>
    public class OAuthValidateClientAuthenticationContext
    {
        public bool IsValidated { get; private set; }

        public bool Validated()
        {
            IsValidated = true;
            return true;
        }
    }

    public class OAuthGrantResourceOwnerCredentialsContext
    {
        public OAuthGrantResourceOwnerCredentialsContext(OAuthAuthorizationServerOptions options, string userName, string password)
        {
            Options = options;
            UserName = userName;
            Password = password;
        }

        public OAuthAuthorizationServerOptions Options { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }
        public ClaimsIdentity Identity { get; private set; }
        public string Error { get; private set; }
        public string ErrorDescription { get; private set; }

        public bool Validated(ClaimsIdentity identity)
        {
            Identity = identity;
            return true;
        }

        public void SetError(string error, string errorDescription)
        {
            Identity = null;
            Error = error;
            ErrorDescription = errorDescription;
        }
    }
}
