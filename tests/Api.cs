/*
 * Runs the API tests against the app's OWIN pipeline through one shared in-process HttpClient, and
 * resets the database before each test. Helpers build request bodies for parties, purchases,
 * sales, payments and uchina entries and send them through Call. Read then asserts success and
 * parses the answer as JSON, so a failing action fails the test with the response body as the
 * message. Sql and Scalar reach the database directly, both for setup the API gives no action for
 * and for checks on rows it does not return. Every test truncates the same tables, so runs are
 * serialized for the whole assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Owin;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DiamondAccountWeb.Tests
{
    /// <summary>Calls through the pipeline that Startup builds, as the program joins it, over an empty database.</summary>
    public abstract class Api
    {
        /// <summary>
        /// Built once and shared by every test. The https base address matters because the pipeline
        /// tests show the token endpoint is not served over plain http.
        /// </summary>
        protected static readonly HttpClient Client = Create("https://localhost/");
        /// <summary>
        /// Read once, so every date a test sends and every due day it expects is measured from the
        /// same day, even if a run crosses midnight.
        /// </summary>
        protected static readonly DateTime Today = DateTime.Today;

        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test. It empties
        /// every table the tests touch and restarts their identity counters. That is why tests can
        /// count on ids such as party 1 or transfer 1, and on next-id answers of 1.
        /// </summary>
        protected Api()
        {
            Sql("TRUNCATE demo, purchase, subpurchase, partymst, sell, subsell, kharchamst, bankbalance, banktransfer, exrate, paymentreceive_, " +
                "uchina, uchinapayrec, temptbl, tradinguchina, tokentbl, jwttokentbl, usermst, alluchinapayrec, viauchina, stockloss, expenseentry RESTART IDENTITY");
        }

        /// <summary>
        /// Runs Startup's configuration on a fresh AppBuilder and gives the built pipeline to
        /// HttpClient as its handler, so requests reach the app in process. The base address
        /// decides the scheme the pipeline sees.
        /// </summary>
        protected static HttpClient Create(string baseAddress)
        {
            var app = new AppBuilder();
            new Startup().Configuration(app);
            return new HttpClient(app.Build()) { BaseAddress = new Uri(baseAddress) };
        }

        /// <summary>
        /// Opens a fresh entity context for each call and disposes it afterwards; the parameters go
        /// to ExecuteSqlCommand with the SQL.
        /// </summary>
        protected static void Sql(string sql, params object[] parameters)
        {
            using (var db = new DiamAccountEntities())
                db.Database.ExecuteSqlCommand(sql, parameters);
        }

        /// <summary>
        /// Returns the first value the query yields, or default(T) when it yields nothing, for
        /// example 0 for a numeric type or null for string.
        /// </summary>
        protected static T Scalar<T>(string sql, params object[] parameters)
        {
            using (var db = new DiamAccountEntities())
                return db.Database.SqlQuery<T>(sql, parameters).FirstOrDefault();
        }

        /// <summary>
        /// Password grant sent as form fields. It returns the raw response, so callers can also
        /// check failing status codes and error bodies.
        /// </summary>
        protected static Task<HttpResponseMessage> RequestToken(HttpClient client, string user, string password)
        {
            return client.PostAsync("token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "password", ["username"] = user, ["password"] = password
            }));
        }

        /// <summary>Calls an action, with a new token of the built-in account when signed in; POST bodies are JSON.</summary>
        protected static async Task<HttpResponseMessage> Call(HttpMethod method, string action, object body = null, bool signedIn = false)
        {
            // Every action lives under api/.
            var request = new HttpRequestMessage(method, "api/" + action);
            // Only POST gets a body, and a null body is sent as an empty JSON object rather than
            // as no content.
            if (method == HttpMethod.Post)
                request.Content = new StringContent(JsonConvert.SerializeObject(body ?? new { }), Encoding.UTF8, "application/json");
            if (signedIn)
            {
                // Asks for a new token on each signed-in call, so no test sends a token past the
                // sixty-second lifetime the pipeline tests assert.
                var token = JObject.Parse(await (await RequestToken(Client, "admin", "admin")).Content.ReadAsStringAsync());
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", (string)token["access_token"]);
            }
            return await Client.SendAsync(request);
        }

        protected static async Task<JToken> Post(string action, object body = null, bool signedIn = false)
        {
            return await Read(await Call(HttpMethod.Post, action, body, signedIn));
        }

        protected static async Task<JToken> Get(string action, bool signedIn = false)
        {
            return await Read(await Call(HttpMethod.Get, action, null, signedIn));
        }

        /// <summary>
        /// Asserts a success status with the body text as the failure message. An empty or missing
        /// body gives null rather than a parse error; any other body must be valid JSON, a bare
        /// quoted string included.
        /// </summary>
        static async Task<JToken> Read(HttpResponseMessage response)
        {
            string text = response.Content == null ? "" : await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, text);
            return text.Length == 0 ? null : JToken.Parse(text);
        }

        /// <summary>
        /// New parties are always sent as not deleted; the answer is the server's message string.
        /// </summary>
        protected static Task<JToken> AddParty(string name, string type)
        {
            return Post("Party/Add", new { party_name = name, party_type = type, is_delete = false });
        }

        /// <summary>A purchase with one lot per carat value, each at price 100, due after the terms given.</summary>
        protected static Task<JToken> AddPurchase(int id, string party, int terms, params double[] lots)
        {
            // One lot row per carat value, numbered 1, 2 and so on in order. For example, lots (2,
            // 3) give lot 1 of 2 carats at 200 and lot 2 of 3 carats at 300.
            var data = new object[lots.Length];
            for (int i = 0; i < lots.Length; i++)
                data[i] = new { sub_p_id = 0, p_id = id, invoice_no = "P" + id, extra = "E", type = "T", artical = "A", party_name = party, lot_id = i + 1, carat = lots[i], price = 100, amount = lots[i] * 100, sell_lot = false, is_delete = false };
            // Header totals are the lot sums: for (2, 3), total_carat is 5 and the total, final
            // and outstanding amounts are 500, with nothing received. The due date is today plus
            // terms, so negative terms put it in the past.
            double carat = 0;
            foreach (double lot in lots)
                carat += lot;
            return Post("Purchase/Add", new
            {
                p_id = id, invoice_no = "P" + id, extra = "E", type = "T", artical = "A", party_name = party, invoice_date = Today, terms,
                due_date = Today.AddDays(terms), total_carat = carat, total_amount = carat * 100, plus = 0, minus = 0, final_amount = carat * 100,
                receive_amount = 0, outstanding_amount = carat * 100, is_delete = false, remark = "", data
            });
        }

        /// <summary>The stock purchase (p_id 72) that every sale adjusts, holding 100 carats in one lot.</summary>
        protected static async Task AddStock(string party)
        {
            // The purchase row must exist before the flag is set by SQL, because the purchase body
            // carries no stock field. When added before other purchases, its single lot takes lot
            // id 1, which is why sales of purchase 1's first lot use lot id 2.
            await AddPurchase(72, party, 0, 100);
            Sql("UPDATE purchase SET is_stock = true WHERE p_id = 72");
        }

        /// <summary>The body of a sale of one purchase lot at the amount and sell difference given.</summary>
        protected static JObject Sale(int id, string party, int purchaseId, int lotId, double amount, double difference, double addCarat = 0, double lessCarat = 0)
        {
            // One lot of 1 carat whose price, amount, new price and new amount all equal the sale
            // amount. sub_p_id picks the purchase lot being sold, while lot_id is 1 within the
            // sale.
            var lot = new { sub_s_id = 0, invoice_no = "S" + id, s_id = id, extra = "E", type = "T", artical = "A", party_name = party, lot_id = 1, carat = 1, price = amount, amount, is_delete_lot = false, p_id = purchaseId, new_price = amount, new_amount = amount, sub_p_id = lotId, add_percent = 0, add_fixamount = 0 };
            // Returned as a JObject so tests can edit or extend it, such as cloning the lot into a
            // second one. Header totals match the single lot and the sale is fully outstanding;
            // only the first via name is set, and all via amounts are 0.
            return JObject.FromObject(new
            {
                s_id = id, invoice_no = "S" + id, extra = "E", type = "T", artical = "A", party_name = party, invoice_date = Today, terms = 0, due_date = Today,
                total_carat = 1, total_amount = amount, final_amount = amount, receive_amount = 0, outstanding_amount = amount, sell_carat = 1, sell_price = amount,
                sell_invoice = amount, sell_differnt_amount = difference, plus = 0, minus = 0, is_delete = false, remark = "", vai_1 = "V1", vai_1_amount = 0,
                vai_2 = "", vai_2_amount = 0, vai_3 = "", vai_3_amount = 0, vai_4 = "", vai_4_amount = 0, add_carat = addCarat, less_carat = lessCarat, data = new[] { lot }
            });
        }

        protected static Task<JToken> AddSale(int id, string party, int purchaseId, int lotId, double amount, double difference, double addCarat = 0, double lessCarat = 0)
        {
            return Post("Sell/Add", Sale(id, party, purchaseId, lotId, amount, difference, addCarat, lessCarat));
        }

        /// <summary>A payment or receipt through HDFC on a purchase ("buy") or sale ("sell"), leaving the outstanding given.</summary>
        protected static Task<JToken> Pay(string mode, int id, string direction, double amount, double outstanding, string type = "T", double via1 = 0, double via4 = 0)
        {
            // The party name is fixed, and invoice_amount is amount plus outstanding. So
            // Pay("buy", 1, "Payment", 400, 600) describes a 1000 invoice with 400 paid. The
            // uchina tests vary the type and the first and fourth via amounts.
            return Post("Payrec/Add", new
            {
                extra = "E", type, artical = "A", transctiontype = direction, partyname = "Ravi", p_s_id = id, tdate = Today, bankname = "HDFC", amount, carat = 1,
                invoice_amount = amount + outstanding, tmode = mode, outstandingamount = outstanding, vai_1 = "V1", vai_1_amount = via1, vai_2 = "", vai_2_amount = 0,
                vai_3 = "", vai_3_amount = 0, vai_4 = "V4", vai_4_amount = via4
            });
        }

        protected static Task<JToken> AddUchina(string party, string direction, string bank, double amount)
        {
            // Sent signed in, with a fresh bearer token.
            return Post("uchina/Add", new { tdate = Today, partyname = party, transactiontype = direction, bankname = bank, amount, remark = "" }, true);
        }
    }
}
