/*
 * Exercises the uchina endpoints end to end: general entries added through AddUchina, their
 * settlements through Uchinapayrec, settlements of the guchina, tuchina and vuchina kinds through
 * Alluchinapayrec, and the report queries. Settle and SettleAll post a settlement for one row
 * together with an outstanding amount the caller has already worked out. Entry and direct SQL
 * reads through Scalar then check the figures each row ends up with. Each test builds its own rows
 * with helpers from Api and asserts ids numbered from 1 in insertion order.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DiamondAccountWeb.Tests
{
    public class UchinaTests : Api
    {
        /// <summary>
        /// Posts a settlement against entry id. The outstanding amount is taken from the caller,
        /// not computed here, so tests pass the already reduced value.
        /// </summary>
        static Task<JToken> Settle(int id, double amount, double outstanding)
        {
            return Post("Uchinapayrec/Add", new { tdate = Today, partyname = "Ravi", bankname = "HDFC", transactiontype = "Payment", amount, u_id = id, outstandingamount = outstanding });
        }

        static async Task<string> Entry(int id)
        {
            // Single throws, failing the test, if no row or more than one row has this u_id.
            var entry = (await Get("uchina/Getalllist")).Single(u => (int)u["u_id"] == id);
            // Packs both figures into one string such as "0 500" so one assertion checks them
            // together.
            return entry["receive_amount"] + " " + entry["outstanding_amount"];
        }

        /// <summary>Two settled sales of purchase 1 (Ravi's): one by trading (a tradinguchina Receive row), one through via party V1.</summary>
        static async Task AddSaleUchinaRows()
        {
            await AddStock("Ravi");
            await AddPurchase(1, "Ravi", 30, 10);
            await AddSale(5, "Mohan", 1, 2, 1000, 150);
            await AddSale(6, "Mohan", 1, 2, 1000, 150);
            await Pay("sell", 5, "Receive", 1000, 0, "t");
            // Only this second payment passes via1: 50, and the later tests expect one open
            // vuchina Payment row for party V1.
            await Pay("sell", 6, "Receive", 1000, 0, "r", via1: 50);
        }

        [Fact]
        public async Task UchinaIsDeletedOnlyUntilSettled()
        {
            Assert.Equal("Record save", (string)await AddUchina("Ravi", "Payment", "HDFC", 500));
            await AddUchina("Mohan", "Receive", "HDFC", 300);
            // A new entry starts with nothing received and the full 500 outstanding.
            Assert.Equal("0 500", await Entry(1));
            // Entries are added and deleted by a signed-in caller alone.
            Assert.Equal(HttpStatusCode.Unauthorized, (await Call(HttpMethod.Post, "uchina/Add", new { tdate = Today, partyname = "Ravi", transactiontype = "Payment", bankname = "HDFC", amount = 1, remark = "" })).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await Call(HttpMethod.Post, "uchina/Delete", new { delete_data_id = 2 })).StatusCode);
            // Settling entry 1 ties it to a transaction, which blocks its deletion next. Entry 2,
            // never settled, can still be deleted.
            await Settle(1, 200, 300);
            Assert.Equal("Sorry Use in Transaction", (string)await Post("uchina/Delete", new { delete_data_id = 1 }, true));
            Assert.Equal("Record Delete", (string)await Post("uchina/Delete", new { delete_data_id = 2 }, true));
            // Only entry 1 survives, showing that the refused delete left it in place.
            Assert.Equal(1, (int)(await Get("uchina/Getalllist")).Single()["u_id"]);
        }

        [Fact]
        public async Task SettlementsUpdateTheirEntryAndDeleteResetsIt()
        {
            await AddUchina("Ravi", "Payment", "HDFC", 500);
            await AddUchina("Mohan", "Receive", "HDFC", 300);
            await AddUchina("Ravi", "Payment", "HDFC", 100);
            // One name per matching entry, with duplicates kept: both Ravi Payment entries appear.
            Assert.Equal(new[] { "Ravi", "Ravi" }, (await Get("Uchinapayrec/Paymentparty")).Values<string>());
            Assert.Equal(new[] { "Mohan" }, (await Get("Uchinapayrec/Receiveparty")).Values<string>());
            Assert.Equal(new[] { "Mohan" }, (await Post("Uchinapayrec/Getparty", new { transactiontype = "Receive" })).Values<string>());

            Assert.Equal("Record Saved", (string)await Settle(1, 200, 300));
            await Settle(1, 100, 200);
            await Settle(3, 100, 0);
            // Entry 1 received 200 then 100, so it reads 300 received, and its outstanding equals
            // the 200 posted with the last settlement.
            Assert.Equal("300 200", await Entry(1));
            // Entry 3 was settled down to 0 outstanding, so only entry 1 is still listed for
            // Ravi's payments.
            Assert.Equal(1, (int)(await Post("Uchinapayrec/GetuchinaList", new { transactiontype = "Payment", partyname = "Ravi" })).Single()["u_id"]);
            Assert.Equal(2, (await Post("Uchinapayrec/Getselectedinvoice", new { u_id = 1 })).Count());

            // Deleting with id 1 removes both settlements of entry 1 at once and restores its
            // original 0 received and 500 outstanding.
            Assert.Equal("Record Delete", (string)await Post("Uchinapayrec/Delete", new { delete_data_id = 1 }));
            Assert.Equal("0 500", await Entry(1));
            Assert.Empty(await Post("Uchinapayrec/Getselectedinvoice", new { u_id = 1 }));
        }

        static async Task<int> Open(string kind, string direction, string party)
        {
            // Counts the rows of a kind still listed for the direction and party. A row settled to
            // zero outstanding drops out, as the vuchina check shows.
            return (await Post("Alluchinapayrec/Getalluchinalist", new { alluchinapayrec = kind, transactiontype = direction, partyname = party })).Count();
        }

        static Task<JToken> SettleAll(string kind, string direction, int id, double amount, double outstanding)
        {
            // all_id picks the row within its kind, so id 1 names a different row in each of
            // guchina, tuchina and vuchina.
            return Post("Alluchinapayrec/Add", new { all_id = id, uchina_type = kind, partyname = "Ravi", tdate = Today, transactiontype = direction, bankname = "HDFC", amount, outstandingamount = outstanding });
        }

        [Fact]
        public async Task SettlementsOfEveryKindUpdateTheirRow()
        {
            await AddUchina("Ravi", "Payment", "HDFC", 500);
            await AddSaleUchinaRows();
            Assert.Equal(1, await Open("guchina", "Payment", "Ravi"));
            // The only general entry is a Ravi Payment, so the Receive query finds none.
            Assert.Equal(0, await Open("guchina", "Receive", "Ravi"));
            Assert.Equal(1, await Open("tuchina", "Receive", "Ravi"));
            Assert.Equal(1, await Open("vuchina", "Payment", "V1"));

            Assert.Equal("Saved", (string)await SettleAll("guchina", "Payment", 1, 200, 300));
            await SettleAll("tuchina", "Receive", 1, 100, 50);
            await SettleAll("vuchina", "Receive", 1, 50, 0);
            Assert.Equal("200 300", await Entry(1));
            // The tuchina row starts with recamount 150 and outstanding 150. The 100 Receive
            // settlement lands in payamount, and the outstanding becomes the posted 50.
            Assert.Equal("100 150 50", Scalar<string>("SELECT concat_ws(' ', payamount, recamount, outstandingamount) FROM tradinguchina WHERE t_id = 1"));
            // The vuchina row was settled to 0 outstanding, so it no longer appears as open.
            Assert.Equal(0, await Open("vuchina", "Payment", "V1"));
            Assert.Equal("50 0", Scalar<string>("SELECT concat_ws(' ', recamount, outstandingamount) FROM viauchina WHERE v_id = 1"));
            var settlements = await Post("Alluchinapayrec/Getuchinaalltransaction", new { all_id = 1, alluchinapayrec = "tuchina" });
            // Only the tuchina settlement of all_id 1 comes back, though a guchina and a vuchina
            // settlement share that id.
            Assert.Equal(100, (double)settlements.Single()["amount"]);

            // Each delete resets its own row and removes the settlements of its own kind alone.
            await Post("Alluchinapayrec/Delete", new { delete_data_id = 1, uchina_type = "guchina" });
            Assert.Equal("0 500", await Entry(1));
            // Only the guchina settlement is gone, and the other two kinds keep theirs.
            Assert.Equal("tuchina vuchina", Scalar<string>("SELECT string_agg(uchina_type, ' ' ORDER BY id) FROM alluchinapayrec"));
            await Post("Alluchinapayrec/Delete", new { delete_data_id = 1, uchina_type = "vuchina" });
            // The delete sets recamount back to 0 and the outstanding back to 50.
            Assert.Equal("0 50", Scalar<string>("SELECT concat_ws(' ', recamount, outstandingamount) FROM viauchina WHERE v_id = 1"));
            Assert.Equal("tuchina", Scalar<string>("SELECT string_agg(uchina_type, ' ' ORDER BY id) FROM alluchinapayrec"));
            await Post("Alluchinapayrec/Delete", new { delete_data_id = 1, uchina_type = "tuchina" });
            // The row is back to its starting figures: payamount 0 and outstanding 150.
            Assert.Equal("0 150 150", Scalar<string>("SELECT concat_ws(' ', payamount, recamount, outstandingamount) FROM tradinguchina WHERE t_id = 1"));
        }

        [Fact]
        public async Task UchinaReportListsPartiesAndOpenRowsByKind()
        {
            await AddUchina("Ravi", "Payment", "HDFC", 500);
            await AddUchina("Mohan", "Receive", "HDFC", 300);
            await AddSaleUchinaRows();
            // General entries list each party once, in entry order. For the sale-derived kinds the
            // name is Ravi, the party of purchase 1, even for the row settled via V1.
            Assert.Equal(new[] { "Ravi", "Mohan" }, (await Post("Report/Selectuchinadetail", new { uchina_Type = "guchina" })).Values<string>());
            Assert.Equal(new[] { "Ravi" }, (await Post("Report/Selectuchinadetail", new { uchina_Type = "tuchina" })).Values<string>());
            Assert.Equal(new[] { "Ravi" }, (await Post("Report/Selectuchinadetail", new { uchina_Type = "vuchina" })).Values<string>());

            // The party name all turns off the party filter.
            Assert.Equal(2, (await Post("Report/Getselecteddetail", new { uchina_Type = "guchina", party_name = "all" })).Count());
            Assert.Equal(2, (int)(await Post("Report/Getselecteddetail", new { uchina_Type = "guchina", party_name = "Mohan" })).Single()["u_id"]);
            // The unsettled tuchina row still shows 150 outstanding.
            Assert.Equal(150, (double)(await Post("Report/Getselecteddetail", new { uchina_Type = "tuchina", party_name = "Ravi" })).Single()["outstandingamount"]);
            Assert.Equal(2, (await Post("Report/Getselecteddetail", new { uchina_Type = "vuchina", party_name = "all" })).Count());
            // No vuchina row is listed under Mohan, though Mohan is the party of both sales.
            Assert.Empty(await Post("Report/Getselecteddetail", new { uchina_Type = "vuchina", party_name = "Mohan" }));
        }
    }
}
