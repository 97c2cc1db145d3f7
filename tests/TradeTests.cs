/*
 * Checks sales and payments from end to end. A sale marks its purchase lots sold and moves the
 * stock purchase's carats by its add and less carats, and an update or delete undoes that.
 * Payments and receipts change their invoice's received and outstanding amounts, and a settled
 * sale writes uchina rows chosen by its type and sell difference. StockCarats and direct SQL read
 * rows the API does not return, while Invoices lists one party's open or settled invoices.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DiamondAccountWeb.Tests
{
    public class TradeTests : Api
    {
        /// <summary>
        /// Filter body for Selectlot, which lists the lots with these values that are not yet sold.
        /// </summary>
        static readonly object OpenLots = new { extra = "E", type = "T", artical = "A" };

        static double StockCarats()
        {
            // The stock purchase's total carats: 100 after AddStock, until sales change it.
            return Scalar<double>("SELECT total_carat FROM purchase WHERE p_id = 72");
        }

        [Fact]
        public async Task SaleMarksItsLotSoldAndAdjustsTheStock()
        {
            await AddParty("Ravi", "BUYER");
            await AddParty("Mohan", "SELLER");
            await AddStock("Ravi");
            // The stock's lot takes id 1, and purchase 1's lots take ids 2 and 3.
            await AddPurchase(1, "Ravi", 30, 2, 3);
            var next = await Post("Sell/Getsell");
            Assert.Equal(new[] { "Mohan" }, next["sellbroker"].Values<string>());
            // Only the seller-type party is offered as broker, and the next sale id is 1.
            Assert.Equal(1, (int)next["s_id"]);
            Assert.Equal(3, (await Post("Sell/Selectlot", OpenLots)).Count());
            // A lot that does not exist fails the sale, and nothing of it stays.
            Assert.Equal(HttpStatusCode.BadRequest, (await Call(HttpMethod.Post, "Sell/Add", Sale(1, "Mohan", 1, 9, 500, 100, lessCarat: 4))).StatusCode);
            // No lot row was saved and the stock is still 100, so the less carat of 4 was not
            // applied either.
            Assert.Equal("0 100", Scalar<string>("SELECT (SELECT count(*) FROM subsell) || ' ' || total_carat FROM purchase WHERE p_id = 72"));

            var sold = Sale(1, "Mohan", 1, 2, 500, 100, addCarat: 1, lessCarat: 4);
            // A second lot, copied from the first and pointed at purchase lot 3.
            var secondLot = (JObject)sold["data"][0].DeepClone();
            secondLot["sub_p_id"] = 3;
            ((JArray)sold["data"]).Add(secondLot);
            Assert.Equal("Record Add Successfully", (string)await Post("Sell/Add", sold));
            // Lots 2 and 3 are sold, so only the stock's lot 1 stays open.
            Assert.Equal(new[] { 1 }, (await Post("Sell/Selectlot", OpenLots)).Select(l => (int)l["sub_p_id"]));
            // 100 + 4 less carat - 1 add carat = 103.
            Assert.Equal(103, StockCarats());
            Assert.Equal(4, Scalar<double>("SELECT less_carat FROM stockloss WHERE s_id = 1"));
            Assert.Equal(2, (int)(await Post("Sell/Getsell"))["s_id"]);

            // The update replaces the sale's two lots and its carat adjustment.
            var sale = Sale(1, "Mohan", 1, 2, 600, 100, lessCarat: 2);
            Assert.Equal("Record Update Succesfully", (string)await Post("Sell/Update", new { id = 1, lot_data = sale["data"], sell_data = sale }));
            // 100 + 2 less carat - 0 add carat = 102; the earlier +3 no longer counts.
            Assert.Equal(102, StockCarats());
            Assert.Equal(1, Scalar<long>("SELECT count(*) FROM subsell WHERE s_id = 1"));
            Assert.Equal(2, Scalar<double>("SELECT less_carat FROM stockloss WHERE s_id = 1"));
            Assert.Equal(600, (double)(await Get("Sell/Getlist")).Single()["final_amount"]);

            Assert.Equal("Remove", (string)await Post("Sell/Removeselllot", new { id = 2 }));
            Assert.Equal(2, (await Post("Sell/Selectlot", OpenLots)).Count());
            Assert.Equal("Record Delete Succesfully", (string)await Post("Sell/Delete", new { delete_data_id = 1 }));
            Assert.Empty(await Get("Sell/Getlist"));
        }

        static async Task<int[]> Invoices(string transition, string outZero)
        {
            // out_zero picks settled (T) or still-outstanding (F) invoices, and transition picks
            // purchases or sales.
            var list = await Post("Payrec/Getinvoiceist", new { extra = "E", type = "T", artical = "A", transition, party_name = "Ravi", out_zero = outZero });
            // Purchase rows carry p_id and sale rows carry s_id, so whichever is present is read
            // as the id.
            return list.Select(i => (int)(i["p_id"] ?? i["s_id"])).OrderBy(n => n).ToArray();
        }

        [Fact]
        public async Task PaymentsUpdateTheirInvoiceAndBlockTheSaleDelete()
        {
            await AddParty("Ravi", "BUYER");
            await AddStock("Ravi");
            await AddPurchase(1, "Ravi", 30, 10);
            await AddSale(1, "Ravi", 1, 2, 8000, 100);
            // Both purchase 1 and the stock still have an amount outstanding.
            Assert.Equal(new[] { 1, 72 }, await Invoices("buy", "F"));

            Assert.Equal("Record save", (string)await Pay("buy", 1, "Payment", 400, 600));
            Assert.Equal("Record save", (string)await Pay("buy", 1, "Payment", 600, 0));
            // Payments of 400 and then 600 settle purchase 1's 1000, moving it from the open list
            // to the settled one; its receive_amount sums to 1000.
            Assert.Equal(new[] { 72 }, await Invoices("buy", "F"));
            Assert.Equal(new[] { 1 }, await Invoices("buy", "T"));
            Assert.Equal(1000, Scalar<double>("SELECT receive_amount FROM purchase WHERE p_id = 1"));

            // The sale shares id 1 with the purchase; each invoice counts its own payments.
            await Pay("sell", 1, "Receive", 3000, 5000);
            // 3000 of 8000 received leaves 5000, so the sale stays open, and its receipt blocks
            // the delete.
            Assert.Equal(new[] { 1 }, await Invoices("sell", "F"));
            Assert.Empty(await Invoices("sell", "T"));
            Assert.Equal(3000, Scalar<double>("SELECT receive_amount FROM sell WHERE s_id = 1"));
            Assert.Equal("ivoice use in Transaction", (string)await Post("Sell/Delete", new { delete_data_id = 1 }));
            // No row in either uchina table after a receipt that leaves an amount outstanding.
            Assert.Equal(0, Scalar<long>("SELECT (SELECT count(*) FROM tradinguchina) + (SELECT count(*) FROM viauchina)"));

            // Both purchase payments and the sale receipt carry id 1, so three rows come back.
            Assert.Equal(3, (await Post("Payrec/Getselectedinvoice", new { p_s_id = 1 })).Count());
            // Deleting record 2, the 600 payment, brings purchase 1 back to 400 received and 600
            // outstanding.
            Assert.Equal("Record Delete", (string)await Post("Payrec/Delete", new { delete_data_id = 1, record_id = 2 }));
            Assert.Equal("400 600", Scalar<string>("SELECT receive_amount || ' ' || outstanding_amount FROM purchase WHERE p_id = 1"));
            await Post("Payrec/Delete", new { delete_data_id = 1, record_id = 3 });
            // Deleting record 3, the 3000 receipt, brings the sale back to nothing received and
            // 8000 outstanding.
            Assert.Equal("0 8000", Scalar<string>("SELECT receive_amount || ' ' || outstanding_amount FROM sell WHERE s_id = 1"));
            Assert.Equal(30, (int)await Get("Payrec/dateshow"));
            // alldelete refuses unsigned calls; signed in, it removes the one payment row still
            // listed.
            Assert.Equal(HttpStatusCode.Unauthorized, (await Call(HttpMethod.Get, "Payrec/alldelete")).StatusCode);
            Assert.Single(await Get("Payrec/Detaildata"));
            await Get("Payrec/alldelete", true);
            Assert.Empty(await Get("Payrec/Detaildata"));
        }

        [Fact]
        public async Task SettledSaleWritesUchinaRowsByTypeAndDifference()
        {
            await AddParty("Ravi", "BUYER");
            await AddStock("Ravi");
            await AddPurchase(1, "Ravi", 30, 10);
            // A settled sale whose only lot was taken back keeps its receipt and writes no uchina row.
            await AddSale(9, "Mohan", 1, 2, 1000, 150);
            await Post("Sell/Removeselllot", new { id = 2 });
            Assert.Equal("Record save", (string)await Pay("sell", 9, "Receive", 1000, 0, "t"));
            Assert.Equal(1000, Scalar<double>("SELECT receive_amount FROM sell WHERE s_id = 9"));
            // Sales 5 to 8 each sell purchase 1's lot 2 for 1000, with these sell differences.
            double[] differences = { -200, 150, 150, -80 };
            for (int i = 0; i < differences.Length; i++)
                await AddSale(5 + i, "Mohan", 1, 2, 1000, differences[i]);

            // Type t writes to tradinguchina under the purchase party. A difference of -200
            // becomes a 200 payment with outstanding -200, and a difference of 150 becomes a 150
            // receipt.
            await Pay("sell", 5, "Receive", 1000, 0, "t");
            await Pay("sell", 6, "Receive", 1000, 0, "t");
            Assert.Equal("5 Ravi Payment 200 0 -200|6 Ravi Receive 0 150 150", Scalar<string>(
                "SELECT string_agg(concat_ws(' ', s_id, buypartyname, transactiontype, payamount, recamount, outstandingamount), '|' ORDER BY t_id) FROM tradinguchina"));

            // Type r writes to viauchina. Each via amount (50 and 30) becomes a payment under its
            // via name, and then the difference follows with the opposite direction to type t: 150
            // becomes a payment, and -80 a receipt of -80.
            await Pay("sell", 7, "Receive", 1000, 0, "r", via1: 50, via4: 30);
            await Pay("sell", 8, "Receive", 1000, 0, "r");
            Assert.Equal("7 V1 Payment 50 0 50|7 V4 Payment 30 0 30|7 0 Payment 150 0 150|8 0 Receive 0 -80 -80", Scalar<string>(
                "SELECT string_agg(concat_ws(' ', s_id, vaipartyname, transactiontype, payamount, recamount, outstandingamount), '|' ORDER BY v_id) FROM viauchina"));
            // Still two rows, so the type r receipts added nothing to tradinguchina.
            Assert.Equal(2, Scalar<long>("SELECT count(*) FROM tradinguchina"));
        }
    }
}
