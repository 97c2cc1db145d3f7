/*
 * Checks bank balances built from opening rows, uchina entries, transfers, invoice payments and
 * receipts. It also checks saving, listing and deleting transfers, and the due-invoice and
 * invoice-detail reports. Each test seeds its data through the Api helpers, using direct SQL only
 * for bank and exchange-rate rows. Results are compared as joined strings, so one assertion covers
 * a whole set.
 */
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DiamondAccountWeb.Tests
{
    public class BankReportTests : Api
    {
        static Task<JToken> Transfer(string from, string to, double paid, double received)
        {
            // Paid and received amounts may differ: the source bank loses the paid amount and the
            // target bank gains the received one.
            return Post("Banktransfer/Add", new { tdate = Today, paybankname = from, recbankname = to, payamount = paid, recamount = received, remark = "" });
        }

        [Fact]
        public async Task BankBalanceSumsEveryMovementThroughTheBank()
        {
            // Opening balances have no API action here, so they are inserted directly.
            Sql("INSERT INTO bankbalance (bankname, balance) VALUES ('HDFC', 1000), ('SBI', 50)");
            Assert.Equal(new[] { "HDFC", "SBI" }, (await Post("Bank/Getbankname")).Values<string>());
            await AddUchina("Ravi", "Receive", "HDFC", 300);
            await AddUchina("Ravi", "Payment", "HDFC", 100);
            await AddUchina("Ravi", "Payment", "SBI", 5);
            await Transfer("HDFC", "SBI", 200, 190);
            await Post("Alluchinapayrec/Add", new { all_id = 1, uchina_type = "guchina", partyname = "Ravi", tdate = Today, transactiontype = "Receive", bankname = "HDFC", amount = 40, outstandingamount = 260 });
            await Post("Alluchinapayrec/Add", new { all_id = 2, uchina_type = "guchina", partyname = "Ravi", tdate = Today, transactiontype = "Payment", bankname = "HDFC", amount = 10, outstandingamount = 90 });
            await AddStock("Ravi");
            await AddPurchase(1, "Ravi", 30, 10);
            await AddSale(5, "Mohan", 1, 2, 1000, 0);
            await Pay("buy", 1, "Payment", 400, 600);
            await Pay("sell", 5, "Receive", 70, 930);

            // Opening 1000, uchina +300 and -100, transfer out 200, all-uchina receipt 40 and
            // payment 10, purchase payment 400 and sale receipt 70 give 700 for the first bank.
            Assert.Equal(1000 + 300 - 100 - 200 + 40 - 10 - 400 + 70, (double)await Post("Bank/Bankbalance", new { bankname = "HDFC" }));
            var all = await Get("Bank/Selectedbankbalance");
            // Second bank: opening 50, less the 5 uchina payment, plus the 190 received by
            // transfer, gives 235.
            Assert.Equal(new[] { "HDFC 700", "SBI 235" }, all["allbank"].Select(b => b["bankName"] + " " + b["banaBalance"]));
            // The expected 10 carats purchased is purchase 1 alone, without the 100-carat stock;
            // less the 1 carat sold, that leaves 9.
            Assert.Equal("10 1 9", all["pur"] + " " + all["sell"] + " " + all["balance"]);
        }

        [Fact]
        public async Task TransfersAreSavedListedAndDeleted()
        {
            Sql("INSERT INTO bankbalance (bankname, balance) VALUES ('HDFC', 1000); INSERT INTO exrate (diramexrate) VALUES (82.5)");
            var banks = await Post("Banktransfer/GetBankname");
            Assert.Equal("HDFC", (string)banks["bankBalance"].Single());
            Assert.Equal(82.5, (double)banks["exList"].Single()["diramexrate"]);
            Assert.Equal("Add data Succesfully", (string)await Transfer("HDFC", "SBI", 200, 190));
            Assert.Equal(190, (double)(await Get("Banktransfer/Getlist")).Single()["recamount"]);
            // With identities restarted, the one saved transfer has id 1 and id 9 does not exist.
            Assert.Equal("Id not Exits", (string)await Post("Banktransfer/Delete", new { delete_data_id = 9 }));
            Assert.Equal("Delete Record Succesfully", (string)await Post("Banktransfer/Delete", new { delete_data_id = 1 }));
            Assert.Empty(await Get("Banktransfer/Getlist"));
        }

        static async Task<string> Due(string transaction, string party, string chbox)
        {
            // The window runs from ten days back to forty days ahead, which covers every due date
            // the test creates (terms from -5 to 30). chbox chooses whether settled invoices are
            // included.
            return Rows(await Post("Report/Getdueinvoicedetail", new { extra = "E", type = "T", artical = "A", transaction, partyname = party, fromdate = Today.AddDays(-10), todate = Today.AddDays(40), chbox }));
        }

        static string Rows(JToken rows)
        {
            // Sorted as text so the server's row order does not matter; for example, 72:0 sorts
            // after 3:-10.
            return string.Join(" ", rows.Select(r => r["id"] + ":" + r["dueday"]).OrderBy(r => r));
        }

        [Fact]
        public async Task DueReportFollowsPartyAndSettledChoice()
        {
            await AddStock("Ravi");
            await AddPurchase(1, "Ravi", 30, 10);
            // Negative terms put this due date five days in the past.
            await AddPurchase(2, "Mohan", -5, 2);
            await AddPurchase(3, "Ravi", 10, 1);
            await Pay("buy", 3, "Payment", 100, 0);
            await AddSale(5, "Ravi", 1, 2, 1000, 0);
            await AddSale(6, "Mohan", 1, 2, 1000, 0);
            await Pay("sell", 6, "Receive", 1000, 0);

            // Due day counts days past due: purchase 1, due in 30 days, shows -30, and purchase 2,
            // due five days ago, shows 5. Purchase 3 is fully paid, so chbox T includes it and F
            // leaves it out.
            Assert.Equal("1:-30 2:5 3:-10 72:0", await Due("buy", "all", "T"));
            Assert.Equal("1:-30 2:5 72:0", await Due("buy", "all", "F"));
            Assert.Equal("1:-30 3:-10 72:0", await Due("buy", "Ravi", "T"));
            Assert.Equal("1:-30 72:0", await Due("buy", "Ravi", "F"));
            // Sales have terms 0, so their due day is 0; sale 6 is fully received and drops out
            // with F.
            Assert.Equal("5:0 6:0", await Due("sell", "all", "T"));
            Assert.Equal("5:0", await Due("sell", "all", "F"));
            Assert.Equal("6:0", await Due("sell", "Mohan", "T"));
            Assert.Equal("", await Due("sell", "Mohan", "F"));

            var due = new { extra = "E", type = "T", artical = "A", transaction = "buy", partyname = "all", fromdate = Today.AddDays(-10), todate = Today.AddDays(40) };
            // Without chbox, the report still lists settled purchase 3, and a party name narrows
            // it to that party's invoices.
            Assert.Equal("1:-30 2:5 3:-10 72:0", Rows(await Post("Report/Getdueinvoice", due)));
            Assert.Equal("2:5", Rows(await Post("Report/Getdueinvoice", new { due.extra, due.type, due.artical, due.transaction, partyname = "Mohan", due.fromdate, due.todate })));

            var buy = await Post("Report/SelectinvoicefullDetail", new { id = 3, ttype = "buy" });
            Assert.Equal("P3", (string)buy["b_p"].Single()["invoice_no"]);
            Assert.Equal(100, (double)buy["p_list"].Single()["amount"]);
            var sale = await Post("Report/SelectinvoicefullDetail", new { id = 6, ttype = "sell" });
            Assert.Equal("S6 1000", sale["p_s"].Single()["invoice_no"] + " " + sale["p_list"].Single()["amount"]);
            // A ttype other than buy or sell answers with a message instead of rows.
            Assert.Equal("No Data Found", (string)await Post("Report/SelectinvoicefullDetail", new { id = 6, ttype = "other" }));
        }
    }
}
