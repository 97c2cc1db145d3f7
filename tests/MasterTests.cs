/*
 * Checks the master-data actions. These cover the token-row secret check, parties (next id,
 * duplicate names, edit, rename, and delete refused while a purchase names the party) and the
 * header-echo and Guid actions. They also cover purchases through add, list, edit, update and
 * delete, including the refusals once a purchase has a sold lot or a payment. Expected ids rest on
 * the identity restart in the Api constructor, so a number such as next party id 3 counts only
 * rows added in the same test.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DiamondAccountWeb.Tests
{
    public class MasterTests : Api
    {
        [Fact]
        public async Task SecretIsCheckedAgainstTheFirstTokenRow()
        {
            // Both rows exist, but only the secret in row 1 is accepted.
            Sql("INSERT INTO tokentbl (id, secredid) VALUES (1, 'abc'), (2, 'xyz')");
            Assert.Equal("Valid", (string)await Post("Token/Get", new { id = "abc" }));
            Assert.Equal("Sorry", (string)await Post("Token/Get", new { id = "xyz" }));
        }

        [Fact]
        public async Task PartiesAreAddedOnceListedAndUpdated()
        {
            // The next id on an empty table is 1.
            Assert.Equal(1, (int)(await Post("Party/Getpartyid"))["party_id"]);
            Assert.Equal("Party Add Successfully", (string)await AddParty("Ravi", "BUYER"));
            // The clash is found whatever the party type, and the message, double space included,
            // is compared exactly.
            Assert.Equal("Ravi  name Is Exist", (string)await AddParty("Ravi", "SELLER"));
            await AddParty("Mohan", "SELLER");
            // Two parties were added and the rejected one is not counted, so the next id is 3.
            Assert.Equal(3, (int)(await Post("Party/Getpartyid"))["party_id"]);
            Assert.Equal(new[] { "Mohan", "Ravi" }, (await Post("Party/Allparty")).Values<string>().OrderBy(n => n));

            // Edit returns the row for an existing id and a message string for a missing one.
            Assert.Equal("SELLER", (string)(await Post("Party/Edit", new { id = 2 }))["party_type"]);
            Assert.Equal("Not Id Exits", (string)await Post("Party/Edit", new { id = 9 }));
            Assert.Equal("Record Upadte", (string)await Post("Party/Update", new { party_id = 2, party_name = "Mohanlal", party_type = "SELLER" }));
            // The rename also shows up in the party lists of the uchina and all-uchina actions.
            Assert.Equal(new[] { "Mohanlal", "Ravi" }, (await Post("uchina/Getallparty")).Values<string>().OrderBy(n => n));
            Assert.Equal(new[] { "Mohanlal", "Ravi" }, (await Post("Alluchinapayrec/Getparty", new { alluchinapayrec = "guchina", transactiontype = "Payment" })).Values<string>().OrderBy(n => n));
        }

        [Fact]
        public async Task PartyNamedByAPurchaseIsNotDeleted()
        {
            await AddParty("Ravi", "BUYER");
            await AddParty("Mohan", "SELLER");
            await AddPurchase(1, "Ravi", 30, 2);
            // Party 1 is named by purchase 1, so its delete is refused; party 2 is named nowhere
            // and is deleted.
            Assert.Equal("Party In Use", (string)await Post("Party/Delete", new { delete_data_id = 1 }));
            Assert.Equal("Party Not Exits", (string)await Post("Party/Delete", new { delete_data_id = 9 }));
            Assert.Equal("Record Delete SuccesfullY", (string)await Post("Party/Delete", new { delete_data_id = 2 }));
            Assert.Equal("Ravi", (string)(await Post("Party/Getallparty")).Single()["party_name"]);
            // Getdata takes a purchase id and returns the single row of that purchase.
            Assert.Equal("P1", (string)(await Post("Party/Getdata", new { set_id_p_id = 1 })).Single()["invoice_no"]);
        }

        [Fact]
        public async Task HeaderIsEchoedAndTokensAreNew()
        {
            // The action answers with the value of the num header as a JSON string, so 42 comes
            // back quoted.
            var request = new HttpRequestMessage(HttpMethod.Post, "api/Party/getdat") { Content = new StringContent("") };
            request.Headers.Add("num", "42");
            Assert.Equal("\"42\"", await (await Client.SendAsync(request)).Content.ReadAsStringAsync());
            // Two calls give two different Guids.
            Guid first = Guid.Parse((string)await Get("Party/Gettoken"));
            Assert.NotEqual(first, Guid.Parse((string)await Get("Purchase/Gettoken")));
        }

        [Fact]
        public async Task PurchaseIsSavedListedUpdatedAndDeleted()
        {
            await AddParty("Ravi", "BUYER");
            await AddParty("Mohan", "SELLER");
            var next = await Post("Purchase/GetParty");
            // Only the buyer-type party is offered for purchases, and with no purchases yet the
            // next id is 1.
            Assert.Equal(new[] { "Ravi" }, next["partyname"].Values<string>());
            Assert.Equal(1, (int)next["max"]);
            Assert.Equal("Record Add Successfully", (string)await AddPurchase(1, "Ravi", 30, 2, 3));
            await AddStock("Ravi");
            // With stock id 72 present the next id is 73: one past the highest p_id, not one past
            // the row count.
            Assert.Equal(73, (int)(await Post("Purchase/GetParty"))["max"]);

            var edit = await Post("Purchase/Edit", new { id = 1 });
            Assert.Equal(5, (double)edit["purchases"]["total_carat"]);
            Assert.Equal(new[] { 1, 2 }, edit["subpurchases"].Select(l => (int)l["lot_id"]));
            // Getlist holds both purchases, stock included, while Getfinallist leaves the stock
            // out.
            Assert.Equal(2, (await Post("Purchase/Getlist")).Count());
            Assert.Equal(1, (int)(await Post("Purchase/Getfinallist")).Single()["p_id"]);
            Assert.Equal(new[] { "Ravi", "Ravi" }, (await Get("Purchase/Getdata")).Values<string>());

            // The edited header goes back with one new lot, lot 3 of 7 carats at 700; the update
            // replaces lots 1 and 2 with it.
            var purchase = (JObject)edit["purchases"];
            purchase["total_carat"] = 7;
            var lot = new { p_id = 1, invoice_no = "P1", extra = "E", type = "T", artical = "A", party_name = "Ravi", lot_id = 3, carat = 7, price = 100, amount = 700, sell_lot = false, is_delete = false };
            Assert.Equal("Record Update Succesfully", (string)await Post("Purchase/Update", new { id = 1, lot_data = new[] { lot }, purchase_data = purchase }));
            edit = await Post("Purchase/Edit", new { id = 1 });
            Assert.Equal(7, (double)edit["purchases"]["total_carat"]);
            Assert.Equal(new[] { 3 }, edit["subpurchases"].Select(l => (int)l["lot_id"]));

            Assert.Equal("Record Delete SuccesfullY", (string)await Post("Purchase/Delete", new { delete_data_id = 1 }));
            // Only the stock is still listed, while one lot row of purchase 1 stays in the table
            // with is_delete set.
            Assert.Equal(72, (int)(await Post("Purchase/Getlist")).Single()["p_id"]);
            Assert.Equal(1, Scalar<long>("SELECT count(*) FROM subpurchase WHERE p_id = 1 AND is_delete"));
        }

        [Fact]
        public async Task PurchaseWithASoldLotOrAPaymentIsNotEditedOrDeleted()
        {
            await AddParty("Ravi", "BUYER");
            await AddStock("Ravi");
            await AddPurchase(1, "Ravi", 30, 2);
            await AddPurchase(2, "Ravi", 30, 2);
            // Sells purchase 1's only lot, which has lot id 2 because the stock's lot took id 1.
            await AddSale(5, "Mohan", 1, 2, 300, 100);
            // Part-pays purchase 2: 100 paid of a 200 invoice.
            await Pay("buy", 2, "Payment", 100, 100);
            foreach (int id in new[] { 1, 2 })
            {
                // A sold lot and a payment each block both edit and delete, with the messages
                // compared exactly.
                Assert.Equal("invoice use transaction", (string)await Post("Purchase/Edit", new { id }));
                Assert.Equal("Ivoice in Transaction", (string)await Post("Purchase/Delete", new { delete_data_id = id }));
            }
            // The stock has neither a sold lot nor a payment, so it can still be edited.
            Assert.Equal(1, (int)(await Post("Purchase/Edit", new { id = 72 }))["res"]);
        }
    }
}
