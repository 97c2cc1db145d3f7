/*
 * Checks the middleware Startup puts around the API. This covers issuing and checking bearer
 * tokens, token lifetime, the scheme the token endpoint needs, and which actions answer
 * cross-origin requests. Requests go straight through the shared client, or through a fresh
 * plain-http one, so status codes and headers are read without Api.Read's success assertion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DiamondAccountWeb.Tests
{
    public class PipelineTests : Api
    {
        static async Task<HttpResponseMessage> GetProtected(string token)
        {
            // This action needs a bearer token; a null token sends the request with no
            // Authorization header.
            var request = new HttpRequestMessage(HttpMethod.Get, "api/Data/GetforAutotication");
            if (token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return await Client.SendAsync(request);
        }

        [Fact]
        public async Task DataGetAnswersWithTheTime()
        {
            Assert.StartsWith("Now data", (string)await Get("Data/Get"));
        }

        [Fact]
        public async Task AdminSignsInAndCallsTheProtectedAction()
        {
            await AddParty("Ravi", "BUYER");
            // Without a token, the protected action answers 401.
            Assert.Equal(HttpStatusCode.Unauthorized, (await GetProtected(null)).StatusCode);
            var answer = await RequestToken(Client, "admin", "admin");
            var body = JObject.Parse(await answer.Content.ReadAsStringAsync());
            Assert.Equal("bearer", (string)body["token_type"]);
            // The token lifetime is sixty seconds.
            Assert.Equal(60, (int)body["expires_in"]);
            var rows = JArray.Parse(await (await GetProtected((string)body["access_token"])).Content.ReadAsStringAsync());
            // Signed in, the action returns the party rows, here the one party added above.
            Assert.Equal("Ravi", (string)rows.Single()["party_name"]);
            // A token the server never issued is refused the same way as no token.
            Assert.Equal(HttpStatusCode.Unauthorized, (await GetProtected("not-issued")).StatusCode);
        }

        [Fact]
        public async Task OtherCredentialsGetTheProvidersError()
        {
            var answer = await RequestToken(Client, "admin", "wrong");
            // Wrong credentials get a 400 carrying the provider's own error and description texts,
            // compared exactly.
            Assert.Equal(HttpStatusCode.BadRequest, answer.StatusCode);
            var body = JObject.Parse(await answer.Content.ReadAsStringAsync());
            Assert.Equal("Invalig Grand", (string)body["error"]);
            Assert.Equal("provid username and passower", (string)body["error_description"]);
        }

        [Fact]
        public async Task TokenRequestOverPlainHttpIsIgnored()
        {
            // A second pipeline built for a plain-http base address; there the token path is not
            // served and answers 404.
            var answer = await RequestToken(Create("http://localhost/"), "admin", "admin");
            Assert.Equal(HttpStatusCode.NotFound, answer.StatusCode);
        }

        [Fact]
        public async Task TokenExpiresAfterOneMinute()
        {
            var body = JObject.Parse(await (await RequestToken(Client, "admin", "admin")).Content.ReadAsStringAsync());
            // Waits one second past the sixty-second lifetime, so this test alone takes over a
            // minute.
            await Task.Delay(TimeSpan.FromSeconds(61));
            Assert.Equal(HttpStatusCode.Unauthorized, (await GetProtected((string)body["access_token"])).StatusCode);
        }

        static async Task<HttpResponseMessage> Send(HttpMethod method, string action, string requestedMethod = null)
        {
            var request = new HttpRequestMessage(method, "api/" + action);
            // Origin makes the request cross-origin; adding the request-method and request-headers
            // headers turns an OPTIONS request into a preflight.
            request.Headers.Add("Origin", "http://client.test");
            if (requestedMethod != null)
            {
                request.Headers.Add("Access-Control-Request-Method", requestedMethod);
                request.Headers.Add("Access-Control-Request-Headers", "content-type");
            }
            return await Client.SendAsync(request);
        }

        static string Header(HttpResponseMessage response, string name)
        {
            IEnumerable<string> values;
            // The single value of a response header, or null when it is absent.
            return response.Headers.TryGetValues(name, out values) ? values.Single() : null;
        }

        [Fact]
        public async Task CorsFollowsTheEnableCorsMarks()
        {
            // A preflight for POST to an action that allows any origin gets 200, and the answer
            // echoes the method and header asked for.
            var preflight = await Send(HttpMethod.Options, "Party/Allparty", "POST");
            Assert.Equal(HttpStatusCode.OK, preflight.StatusCode);
            Assert.Equal("*", Header(preflight, "Access-Control-Allow-Origin"));
            Assert.Equal("POST", Header(preflight, "Access-Control-Allow-Methods"));
            Assert.Equal("content-type", Header(preflight, "Access-Control-Allow-Headers"));
            // PartyController.Gettoken is marked only through its controller; PurchaseController.Gettoken and DataController not at all.
            Assert.Equal("*", Header(await Send(HttpMethod.Get, "Party/Gettoken"), "Access-Control-Allow-Origin"));
            Assert.Null(Header(await Send(HttpMethod.Get, "Purchase/Gettoken"), "Access-Control-Allow-Origin"));
            var data = await Send(HttpMethod.Get, "Data/Get");
            Assert.Equal(HttpStatusCode.OK, data.StatusCode);
            Assert.Null(Header(data, "Access-Control-Allow-Origin"));
            // A preflight to an action with no CORS mark is refused with 400, even though a plain
            // GET to it succeeds.
            Assert.Equal(HttpStatusCode.BadRequest, (await Send(HttpMethod.Options, "Data/Get", "GET")).StatusCode);
        }
    }
}
