/*
 * Replaces a sale's line items and header with values from a dynamic request body, then moves a
 * purchase's carat total by the change in the sale's add and less carats and copies the new values
 * into the sale's stock-loss row. Steps run in a fixed order: delete old line items, insert new
 * ones, update the sale, update the purchase, update the stock-loss row. All of them share one
 * database transaction, and any exception rolls it back and returns the exception message as a bad
 * request.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Net.Http;
using DiamondAccountWeb.Models;
using Newtonsoft.Json;

namespace DiamondAccountWeb.Controllers
{
    public partial class SellController : ApiController
    {
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Update(dynamic number)
        {
            // Every SaveChanges below runs inside this transaction, so deletes already saved are
            // undone if a later step throws.
            var transaction = db.Database.BeginTransaction();
            try
            {
                dynamic lot_data = number.lot_data;
                // Deleting in its own pass before any insert means that when two items share an
                // s_id, the second item's delete cannot remove the row just inserted for the
                // first.
                foreach (dynamic item in lot_data)
                {
                    // A missing or non-numeric s_id makes this dynamic conversion throw, which
                    // rolls back the whole update.
                    int itemid = item.s_id;
                    foreach (subsell acc in db.subsells.Where(z => z.s_id == itemid).ToList())
                    {
                        db.Entry(acc).State = System.Data.Entity.EntityState.Deleted;
                        db.SaveChanges();
                    }
                }
                foreach (dynamic item in lot_data)
                {
                    subsell row = new subsell();
                    row.s_id = item.s_id;
                    row.party_name = item.party_name;
                    row.extra = item.extra;
                    row.invoice_no = item.invoice_no;
                    row.type = item.type;
                    row.artical = item.artical;
                    row.lot_id = item.lot_id;
                    row.carat = item.carat;
                    row.price = item.price;
                    row.amount = item.amount;
                    row.new_price = item.new_price;
                    row.new_amount = item.new_amount;
                    row.p_id = item.p_id;
                    row.add_percent = item.add_percent;
                    row.sub_p_id = item.sub_p_id;
                    // The incoming key is add_fixamount, while the entity property is
                    // addfixamount.
                    row.addfixamount = item.add_fixamount;
                    db.subsells.Add(row);
                    db.SaveChanges();
                }
                int sellid = number.id;
                dynamic sell_data = number.sell_data;
                double add = sell_data.add_carat;
                double less = sell_data.less_carat;
                // If no sale has this id, the null dereference on the next line throws and the
                // catch rolls everything back.
                sell sell = db.sells.Where(z => z.s_id == sellid).FirstOrDefault();
                // The old carat values are read before the overwrite below because the purchase
                // adjustment needs both old and new values.
                double oldadd = sell.add_carat;
                double oldless = sell.less_carat;
                sell.invoice_no = sell_data.invoice_no;
                sell.extra = sell_data.extra;
                sell.type = sell_data.type;
                sell.artical = sell_data.artical;
                sell.party_name = sell_data.party_name;
                sell.invoice_date = sell_data.invoice_date;
                sell.terms = sell_data.terms;
                sell.due_date = sell_data.due_date;
                sell.total_carat = sell_data.total_carat;
                sell.total_amount = sell_data.total_amount;
                sell.plus = sell_data.plus;
                sell.minus = sell_data.minus;
                sell.final_amount = sell_data.final_amount;
                sell.receive_amount = sell_data.receive_amount;
                sell.outstanding_amount = sell_data.outstanding_amount;
                sell.is_delete = sell_data.is_delete;
                sell.remark = sell_data.remark;
                sell.vai_1 = sell_data.vai_1;
                sell.vai_1_amount = sell_data.vai_1_amount;
                sell.vai_2 = sell_data.vai_2;
                sell.vai_2_amount = sell_data.vai_2_amount;
                sell.vai_3 = sell_data.vai_3;
                sell.vai_3_amount = sell_data.vai_3_amount;
                sell.vai_4 = sell_data.vai_4;
                sell.vai_4_amount = sell_data.vai_4_amount;
                sell.add_carat = sell_data.add_carat;
                sell.less_carat = less;
                db.Entry(sell).State = System.Data.Entity.EntityState.Modified;

                purchase purchase = db.purchases.Where(z => z.p_id == 72).FirstOrDefault();
                // Undoes the old adjustment and applies the new one, e.g. total 100, old add 2,
                // old less 1, new add 3, new less 0.5 gives 100 - 1 + 2 + 0.5 - 3 = 98.5.
                purchase.total_carat = purchase.total_carat - oldless + oldadd + less - add;
                db.Entry(purchase).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();

                // The stock-loss row is found by the sale id and takes the sale's updated invoice
                // number and party name.
                stockloss stockloss = db.stocklosses.Where(z => z.s_id == sellid).FirstOrDefault();
                stockloss.Invoice_no = sell.invoice_no;
                stockloss.party_name = sell.party_name;
                stockloss.add_carat = add;
                stockloss.less_carat = less;
                db.Entry(stockloss).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                db.SaveChanges();
                transaction.Commit();
                return Ok("Record Update Succesfully");
            }
            catch (Exception e)
            {
                // Rollback restores the deleted line items as well as any header changes.
                transaction.Rollback();
                return BadRequest(e.Message);
            }
        }
    }
}
