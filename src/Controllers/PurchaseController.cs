/*
 * Exposes Web API actions that read, create, edit and soft-delete purchase invoices and their lot
 * rows (subpurchase) through one Entity Framework context per controller instance. Add and Update
 * write the lots and the invoice inside a single database transaction, commit only after the
 * invoice is saved, and on any failure roll back and return the exception message as a 400
 * response. Edit and Delete first look for a subsell row or a "buy" paymentreceive_ row tied to
 * the invoice id, and refuse with a 200 text message when either exists. GetParty supplies buyer
 * names plus the next invoice and lot numbers for a new entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;
using DiamondAccountWeb.Models;

namespace DiamondAccountWeb.Controllers
{
    public class PurchaseController : ApiController
    {
        /// <summary>
        /// Shared by every action on this instance; Web API creates a controller per request, so
        /// the context lives for one request and is released in Dispose.
        /// </summary>
        private DiamAccountEntities db = new DiamAccountEntities();

        // GET: api/Purchase
        [HttpGet, EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Getdata()
        {
            // Raw SQL returns one party_name per purchase row, including soft-deleted rows and
            // repeated names, since the query has no filter or DISTINCT.
            var parties = db.Database.SqlQuery<string>("select party_name from purchase");
            return Ok(parties);
        }
        [HttpPost, EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Getlist()
        {
            // is_delete false keeps only the invoices that Delete has not soft-deleted.
            List<purchase> dresult = db.purchases.Where(z => z.is_delete == false).ToList();

            return Ok(dresult);
        }
        [HttpPost, EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Getfinallist()
        {
            // Also drops invoices whose Is_stock flag is set; Add always stores Is_stock false, so
            // a new invoice appears here until that flag is changed.
            List<purchase> dresult = db.purchases.Where(z => z.is_delete == false && z.Is_stock==false).ToList();
            return Ok(dresult);
        }
        [HttpPost, EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Add(dynamic number)
        {
            // The per-lot SaveChanges calls below stay uncommitted until Commit, so a failure on
            // any lot or on the invoice undoes every insert made in this call.
            var transaction = db.Database.BeginTransaction();
            try
            {
                // number is the posted JSON bound as dynamic, and data must be an array of lot
                // objects with the property names read below; conversions happen at run time, so a
                // missing or mistyped field throws into the catch.
                var items = number.data;

                foreach (var item in items)
                {
                    subpurchase subpurchase_data = new subpurchase()
                    {
                        sub_p_id = item.sub_p_id,
                        p_id = item.p_id,
                        invoice_no = item.invoice_no,
                        extra = item.extra,
                        type = item.type,
                        artical = item.artical,
                        party_name = item.party_name,
                        lot_id = item.lot_id,
                        carat = item.carat,
                        price = item.price,
                        amount = item.amount,
                        sell_lot = item.sell_lot,
                        is_delete = item.is_delete
                    };
                    db.subpurchases.Add(subpurchase_data);
                    // Saving per lot means a three-lot invoice issues three separate inserts
                    // before the invoice insert.
                    db.SaveChanges();
                }

                // Header fields come from the top level of the posted object; Is_stock is forced
                // to false whatever the client sends, which keeps the invoice listed by
                // Getfinallist.
                purchase purch_data = new purchase()
                {
                    p_id = number.p_id,
                    invoice_no = number.invoice_no,
                    extra = number.extra,
                    type = number.type,
                    artical = number.artical,
                    party_name = number.party_name,
                    invoice_date = number.invoice_date,
                    terms = number.terms,
                    due_date = number.due_date,
                    total_carat = number.total_carat,
                    total_amount = number.total_amount,
                    plus = number.plus,
                    minus = number.minus,
                    final_amount = number.final_amount,
                    receive_amount = number.receive_amount,
                    outstanding_amount = number.outstanding_amount,
                    is_delete = number.is_delete,
                    remark = number.remark,
                    Is_stock = false
                };
                db.purchases.Add(purch_data);
                db.SaveChanges();
                transaction.Commit();

                return Ok("Record Add Successfully");
            }
            catch (Exception es)
            {
                transaction.Rollback();

                // The client receives only the exception message, with status 400.
                return BadRequest(es.Message);
            }

        }
        [HttpPost, EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Edit(dynamic num)
        {
            int id = num.id;
            // Either a sale lot that references this purchase id or a buy payment against it marks
            // the invoice as in use and blocks editing.
            subsell listsub = db.subsells.Where(z => z.p_id == id).FirstOrDefault();
            paymentreceive_ pay_receive = db.paymentreceive_.Where(z => z.p_s_id == id && z.tmode == "buy").FirstOrDefault();
            if (listsub == null && pay_receive == null)
            {
                int res = 1;
                purchase purchases = db.purchases.Where(z => z.p_id == id).SingleOrDefault();
                List<subpurchase> subpurchases = db.subpurchases.Where(z => z.p_id == id).ToList();
                // res = 1 appears only on this editable path; the blocked path returns a plain
                // string instead, which lets the client tell the two apart.
                return Json(new { purchases = purchases, subpurchases = subpurchases, res = res });
            }
            else
            {

                // Sent with status 200, not an error status.
                return Ok("invoice use transaction");
            }
        }


        [HttpPost, EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Update(dynamic number)
        {
            var transaction = db.Database.BeginTransaction();
            try
            {
                // update Start Puchase LOT
                var items = number.lot_data;
                // The first pass deletes all stored lots for every p_id named in lot_data, and the
                // second pass inserts the posted lots, so the posted list replaces the stored one.
                // The order matters: inserting first would let this query find and delete the new
                // rows too, because they share the p_id.
                foreach (var item in items)
                {
                    int itemid = item.p_id;
                    foreach (subpurchase lotDelete in db.subpurchases.Where(z => z.p_id == itemid).ToList())
                    {
                        db.Entry(lotDelete).State = EntityState.Deleted;
                        db.SaveChanges();
                    }
                }
                foreach (var record in items)
                {
                    // sub_p_id is not copied here, unlike in Add, so the new rows take whatever
                    // key the model and database assign.
                    subpurchase subpurchase_data = new subpurchase()
                    {
                        p_id = record.p_id,
                        invoice_no = record.invoice_no,
                        extra = record.extra,
                        type = record.type,
                        artical = record.artical,
                        party_name = record.party_name,
                        lot_id = record.lot_id,
                        carat = record.carat,
                        price = record.price,
                        amount = record.amount,
                        sell_lot = record.sell_lot,
                        is_delete = record.is_delete
                    };
                    db.subpurchases.Add(subpurchase_data);
                    db.SaveChanges();
                }

                // update end purchase lit
                int id = number.id;
                // The invoice is found by number.id while its new values come from
                // number.purchase_data; the lots above are keyed by their own p_id, so the client
                // must send matching ids.
                var purchase_item = number.purchase_data;
                // If no invoice has this id, the first assignment below throws, the catch rolls
                // back the lot replacement as well, and the client gets a 400.
                purchase purchase = db.purchases.Where(z => z.p_id == id).FirstOrDefault();
                //invoice
                purchase.invoice_no = purchase_item.invoice_no;
                purchase.extra = purchase_item.extra;
                purchase.type = purchase_item.type;
                purchase.artical = purchase_item.artical;
                purchase.party_name = purchase_item.party_name;
                purchase.invoice_date = purchase_item.invoice_date;
                purchase.terms = purchase_item.terms;
                purchase.due_date = purchase_item.due_date;
                purchase.total_carat = purchase_item.total_carat;
                purchase.total_amount = purchase_item.total_amount;
                purchase.plus = purchase_item.plus;
                purchase.minus = purchase_item.minus;
                purchase.final_amount = purchase_item.final_amount;
                purchase.receive_amount = purchase_item.receive_amount;
                purchase.outstanding_amount = purchase_item.outstanding_amount;
                purchase.is_delete = purchase_item.is_delete;
                purchase.remark = purchase_item.remark;
                // Is_stock and p_id are not assigned above, so they keep their stored values.
                db.Entry(purchase).State = EntityState.Modified;
                db.SaveChanges();
                transaction.Commit();
                return Ok("Record Update Succesfully");
            }
            catch (Exception es)
            {
                transaction.Rollback();

                return BadRequest(es.Message);
            }

        }
        [HttpPost, EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Delete(dynamic number)
        {
            // Same in-use test as Edit, keyed on delete_data_id.
            int id = number.delete_data_id;
            subsell listsub = db.subsells.Where(z => z.p_id == id).FirstOrDefault();
            paymentreceive_ pay_receive = db.paymentreceive_.Where(z => z.p_s_id == id && z.tmode == "buy").FirstOrDefault();
            if (listsub == null && pay_receive == null)
            {
                purchase record = db.purchases.Where(z => z.p_id == id).FirstOrDefault();
                // Soft delete: the rows stay in the table with is_delete true, and the list
                // actions filter them out. No explicit transaction is opened here, so each
                // SaveChanges commits on its own.
                record.is_delete = true;
                db.Entry(record).State = EntityState.Modified;
                db.SaveChanges();
                // Delete purchase lots
                List<subpurchase> records = db.subpurchases.Where(z => z.p_id == id).ToList();
                foreach (subpurchase item in records)
                {
                    item.is_delete = true;
                    db.Entry(item).State = EntityState.Modified;
                    db.SaveChanges();
                }
                return Ok("Record Delete SuccesfullY");
            }
            else
            {

                // Sent with status 200, and nothing is changed.
                return Ok("Ivoice in Transaction");
            }
        }

        //getparty
        [HttpPost, EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult GetParty()
        {
            // Only parties whose party_type is BUYER, sorted by name.
            List<string> partyname = db.partymsts.OrderBy(z=>z.party_name).Where(z => z.party_type == "BUYER").Select(z => z.party_name).ToList();
            purchase pur = new purchase();
            // DefaultIfEmpty(0) makes Max return 0 on an empty table instead of throwing; both
            // branches then yield max + 1, so an empty table gives 1 and a highest p_id of 41
            // gives 42.
            var max = db.purchases.Select(z => z.p_id).DefaultIfEmpty(0).Max();
            if (max == 0)
            {
                pur.p_id = 1;
            }
            else
            {
                pur.p_id = max + 1;
            }
            // Lot numbering continues after the highest lot_id already stored under the proposed
            // id, and starts at 1 when there is none.
            var maxlot = db.subpurchases.Where(z => z.p_id == pur.p_id).Select(z => z.lot_id).DefaultIfEmpty(0).Max();
            subpurchase subpur = new subpurchase();
            if (maxlot == 0)
            {
                subpur.lot_id = 1;
            }
            else
            {
                subpur.lot_id = maxlot + 1;
            }
            // pur and subpur are never added to the context; they only carry the computed numbers
            // into the response as max and max1.
            return Json(new { partyname = partyname, max = pur.p_id, max1 = subpur.lot_id });
            }
            //Get Token
            [HttpGet]
        public IHttpActionResult Gettoken()
        {
            // A new random GUID on every call, returned in its default hyphenated string form.
            Guid gd = Guid.NewGuid(); 

            return Ok(gd.ToString());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The context is released only on managed disposal, after which no action on this
                // instance can query it.
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
