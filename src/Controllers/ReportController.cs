/*
 * Serves POST endpoints that build due-invoice and outstanding-balance reports from the purchase,
 * sale, payment and uchina tables, all through one Entity Framework context held by the
 * controller. Each action reads its filters from a loosely typed JSON body, runs the matching
 * query and returns the rows, either as entities or copied into temptbl objects that also carry a
 * days-past-due count. Getdueinvoice is the only action that writes: it empties temptbl and
 * refills it with the rows it returns, while Getdueinvoicedetail builds the same shape in memory
 * only. Wherever a party filter is taken, the literal party name "all" turns it off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;
using Newtonsoft.Json;

namespace DiamondAccountWeb.Controllers
{
    /// <summary>
    /// Every action carries a CORS attribute that accepts any origin, header and method, so browser
    /// pages served from elsewhere can call these endpoints directly.
    /// </summary>
    public class ReportController : ApiController
    {
        /// <summary>
        /// One context per controller instance, shared by every query and insert in an action; the
        /// temptbl rows added in Getdueinvoice stay tracked here until SaveChanges writes them.
        /// </summary>
        private DiamAccountEntities db = new DiamAccountEntities();

        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Getdueinvoice(dynamic number)
        {
            // The body fields are read through dynamic binding, so the JSON property names must
            // match these member names exactly, and fromdate and todate must convert to DateTime.
            string Extra = number.extra;
            string Type = number.type;
            string Artical = number.artical;
            string transaction = number.transaction;
            string PartyName = number.partyname;
            DateTime Fromdate = number.fromdate;
            DateTime todate = number.todate;
            List<temptbl> listt = new List<temptbl>();
            // The table is emptied before any branch runs, so afterwards it holds only the rows
            // written by this request. When transaction is not "buy", the method returns with the
            // table left empty.
            db.Database.ExecuteSqlCommand("DELETE FROM temptbl");

            if (transaction == "buy")
            {
                if (PartyName == "all")
                {
                    // The due-date bounds are inclusive and are compared including the time of
                    // day, so a todate at midnight leaves out invoices due later that same day.
                    // Only ids are fetched here; each id is then loaded in full by the inner
                    // query.
                    foreach (var p in db.purchases.Where(z => z.extra == Extra && z.type == Type && z.artical == Artical && z.due_date >= Fromdate && z.due_date <= todate).Select(z => z.p_id).ToList())
                    {
                        // Every purchase row carrying this id is copied, whether or not it met the
                        // outer filters.
                        foreach (var t in db.purchases.Where(z => z.p_id == p).ToList())
                        {
                            // Days past due are counted from today, ignoring time of day: a due
                            // date 10 days ago gives 10, today gives 0, and a due date 5 days
                            // ahead gives -5.
                            int days = (DateTime.Today.Date - t.due_date.Date).Days;
                            temptbl temp = new temptbl();
                            temp.id = t.p_id;
                            temp.partyname = t.party_name;
                            temp.carat = t.total_carat;
                            temp.invoicedate = t.invoice_date;
                            temp.duedate = t.due_date;
                            temp.terms = t.terms;
                            temp.outstandingamount = t.outstanding_amount;
                            temp.dueday = days;
                            db.temptbls.Add(temp);
                            // Saving inside the loop writes each row as it is built, so a failure
                            // partway leaves temptbl holding the rows saved before it.
                            db.SaveChanges();
                            // The returned list holds the same objects that were saved, so any
                            // store-generated values set by SaveChanges are in the response too.
                            listt.Add(temp);
                        }
                    }
                    // The list is empty when nothing matches, and the result is still a success.
                    return Ok(listt);
                }
                else
                {
                    // Same as the "all" branch, with an exact match on party_name added.
                    foreach (var p in db.purchases.Where(z => z.extra == Extra && z.type == Type && z.artical == Artical && z.due_date >= Fromdate && z.due_date <= todate && z.party_name == PartyName).Select(z => z.p_id).ToList())
                    {
                        foreach (var t in db.purchases.Where(z => z.p_id == p).ToList())
                        {
                            int days = (DateTime.Today.Date - t.due_date.Date).Days;
                            temptbl temp = new temptbl();
                            // p comes from the inner query's own id filter, so it equals t.p_id,
                            // the value the "all" branch uses.
                            temp.id = p;
                            temp.partyname = t.party_name;
                            temp.carat = t.total_carat;
                            temp.invoicedate = t.invoice_date;
                            temp.duedate = t.due_date;
                            temp.terms = t.terms;
                            temp.outstandingamount = t.outstanding_amount;
                            temp.dueday = days;
                            db.temptbls.Add(temp);
                            db.SaveChanges();
                            listt.Add(temp);
                        }
                    }
                    return Ok(listt);
                }
            }
            // Reached for any transaction value other than "buy", and for a missing one: a success
            // with no body.
            return Ok();
        }

        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]

        public IHttpActionResult Getdueinvoicedetail(dynamic number)
        {
            // Reads the same fields as Getdueinvoice plus chbox. Unlike Getdueinvoice, nothing
            // here touches temptbl in the database; the objects are only used as row shapes.
            string Extra = number.extra;
            string Type = number.type;
            string Artical = number.artical;
            string transaction = number.transaction;
            string PartyName = number.partyname;
            DateTime Fromdate = number.fromdate;
            DateTime todate = number.todate;
            string chbox = number.chbox;
            ArrayList arrayList = new ArrayList();

            // Any transaction other than "buy", including a missing one, takes the sells branch
            // below.
            if (transaction == "buy")
            {
                if (PartyName == "all")
                {
                    // Only the exact string "T" includes settled invoices; any other value, or
                    // none, adds the outstanding_amount > 0 condition. Both cases skip rows
                    // flagged is_delete.
                    if (chbox == "T")
                    {
                        foreach (var p in db.purchases.Where(z => z.extra == Extra && z.type == Type && z.artical == Artical && z.due_date >= Fromdate && z.due_date <= todate && z.is_delete == false).Select(z => z.p_id).ToList())
                        {
                            foreach (var dueitem in db.purchases.Where(z => z.p_id == p).ToList())
                            {
                                int days = (DateTime.Today.Date - dueitem.due_date.Date).Days;
                                temptbl temp = new temptbl();
                                temp.id = dueitem.p_id;
                                temp.partyname = dueitem.party_name;
                                temp.carat = dueitem.total_carat;
                                temp.invoicedate = dueitem.invoice_date;
                                temp.duedate = dueitem.due_date;
                                temp.terms = dueitem.terms;
                                temp.outstandingamount = dueitem.outstanding_amount;
                                temp.dueday = days;
                                // Only the purchase branches with party "all" fill remark,
                                // finalamount and recpayamount from the invoice, so the client
                                // gets those fields filled only for that case.
                                temp.remark = dueitem.remark;
                                temp.finalamount = dueitem.final_amount;
                                temp.recpayamount = dueitem.receive_amount;
                                arrayList.Add(temp);
                            }
                        }
                    }
                    else
                    {
                        // Same query as the "T" case, except that invoices with zero or negative
                        // outstanding amounts are dropped.
                        foreach (var p in db.purchases.Where(z => z.extra == Extra && z.type == Type && z.artical == Artical && z.due_date >= Fromdate && z.due_date <= todate && z.is_delete == false && z.outstanding_amount > 0).Select(z => z.p_id).ToList())
                        {
                            foreach (var dueitem in db.purchases.Where(z => z.p_id == p).ToList())
                            {
                                int days = (DateTime.Today.Date - dueitem.due_date.Date).Days;
                                temptbl temp = new temptbl();
                                temp.id = dueitem.p_id;
                                temp.partyname = dueitem.party_name;
                                temp.carat = dueitem.total_carat;
                                temp.invoicedate = dueitem.invoice_date;
                                temp.duedate = dueitem.due_date;
                                temp.terms = dueitem.terms;
                                temp.outstandingamount = dueitem.outstanding_amount;
                                temp.dueday = days;
                                temp.remark = dueitem.remark;
                                temp.finalamount = dueitem.final_amount;
                                temp.recpayamount = dueitem.receive_amount;
                                arrayList.Add(temp);
                            }
                        }
                    }
                    return Ok(arrayList);
                }
                else
                {
                    // For a single party the rows carry only the base fields; remark, finalamount
                    // and recpayamount keep temptbl's defaults.
                    if (chbox == "T")
                    {
                        foreach (var p in db.purchases.Where(z => z.extra == Extra && z.type == Type && z.artical == Artical && z.due_date >= Fromdate && z.due_date <= todate && z.party_name == PartyName && z.is_delete == false).Select(z => z.p_id).ToList())
                        {
                            foreach (var t in db.purchases.Where(z => z.p_id == p).ToList())
                            {
                                int days = (DateTime.Today.Date - t.due_date.Date).Days;
                                temptbl temp = new temptbl();
                                // p equals t.p_id because of the inner filter.
                                temp.id = p;
                                temp.partyname = t.party_name;
                                temp.carat = t.total_carat;
                                temp.invoicedate = t.invoice_date;
                                temp.duedate = t.due_date;
                                temp.terms = t.terms;
                                temp.outstandingamount = t.outstanding_amount;
                                temp.dueday = days;
                                arrayList.Add(temp);
                            }
                        }
                    }
                    else
                    {
                        foreach (var p in db.purchases.Where(z => z.extra == Extra && z.type == Type && z.artical == Artical && z.due_date >= Fromdate && z.due_date <= todate && z.party_name == PartyName && z.is_delete == false && z.outstanding_amount > 0).Select(z => z.p_id).ToList())
                        {
                            foreach (var t in db.purchases.Where(z => z.p_id == p).ToList())
                            {
                                int days = (DateTime.Today.Date - t.due_date.Date).Days;
                                temptbl temp = new temptbl();
                                temp.id = p;
                                temp.partyname = t.party_name;
                                temp.carat = t.total_carat;
                                temp.invoicedate = t.invoice_date;
                                temp.duedate = t.due_date;
                                temp.terms = t.terms;
                                temp.outstandingamount = t.outstanding_amount;
                                temp.dueday = days;
                                arrayList.Add(temp);
                            }
                        }
                    }
                    return Ok(arrayList);
                }
            }
            else
            {
                // Sales mirror the purchase logic on the sells table, keyed by s_id.
                if (PartyName == "all")
                {
                    if (chbox == "T")
                    {
                        foreach (var p in db.sells.Where(z => z.extra == Extra && z.type == Type && z.artical == Artical && z.due_date >= Fromdate && z.due_date <= todate && z.is_delete == false).Select(z => z.s_id).ToList())
                        {
                            foreach (var t in db.sells.Where(z => z.s_id == p).ToList())
                            {
                                int days = (DateTime.Today.Date - t.due_date.Date).Days;
                                temptbl temp = new temptbl();
                                temp.id = t.s_id;
                                temp.partyname = t.party_name;
                                temp.carat = t.total_carat;
                                temp.invoicedate = t.invoice_date;
                                temp.duedate = t.due_date;
                                temp.terms = t.terms;
                                temp.outstandingamount = t.outstanding_amount;
                                temp.dueday = days;
                                // On sales the final amount comes from sell_invoice, and remark is
                                // not copied.
                                temp.finalamount = t.sell_invoice;
                                temp.recpayamount = t.receive_amount;
                                arrayList.Add(temp);
                            }
                        }
                    }
                    else
                    {
                        foreach (var p in db.sells.Where(z => z.extra == Extra && z.type == Type && z.artical == Artical && z.due_date >= Fromdate && z.due_date <= todate && z.is_delete == false && z.outstanding_amount > 0).Select(z => z.s_id).ToList())
                        {
                            foreach (var t in db.sells.Where(z => z.s_id == p).ToList())
                            {
                                int days = (DateTime.Today.Date - t.due_date.Date).Days;
                                temptbl temp = new temptbl();
                                temp.id = t.s_id;
                                temp.partyname = t.party_name;
                                temp.carat = t.total_carat;
                                temp.invoicedate = t.invoice_date;
                                temp.duedate = t.due_date;
                                temp.terms = t.terms;
                                temp.outstandingamount = t.outstanding_amount;
                                temp.dueday = days;
                                temp.finalamount = t.sell_invoice;
                                temp.recpayamount = t.receive_amount;
                                arrayList.Add(temp);
                            }
                        }
                    }
                    return Ok(arrayList);
                }
                else
                {
                    // As with purchases, the single-party sales rows carry only the base fields.
                    if (chbox == "T")
                    {
                        foreach (var p in db.sells.Where(z => z.extra == Extra && z.type == Type && z.artical == Artical && z.due_date >= Fromdate && z.due_date <= todate && z.party_name == PartyName && z.is_delete == false).Select(z => z.s_id).ToList())
                        {
                            foreach (var t in db.sells.Where(z => z.s_id == p).ToList())
                            {
                                int days = (DateTime.Today.Date - t.due_date.Date).Days;
                                temptbl temp = new temptbl();
                                temp.id = p;
                                temp.partyname = t.party_name;
                                temp.carat = t.total_carat;
                                temp.invoicedate = t.invoice_date;
                                temp.duedate = t.due_date;
                                temp.terms = t.terms;
                                temp.outstandingamount = t.outstanding_amount;
                                temp.dueday = days;
                                arrayList.Add(temp);
                            }
                        }
                    }
                    else
                    {
                        // Outstanding-only variant for one party: rows must match the party
                        // exactly, not be deleted and have an outstanding amount above zero.
                        foreach (var p in db.sells.Where(z => z.extra == Extra && z.type == Type && z.artical == Artical && z.due_date >= Fromdate && z.due_date <= todate && z.party_name == PartyName && z.is_delete == false && z.outstanding_amount > 0).Select(z => z.s_id).ToList())
                        {
                            foreach (var t in db.sells.Where(z => z.s_id == p).ToList())
                            {
                                int days = (DateTime.Today.Date - t.due_date.Date).Days;
                                temptbl temp = new temptbl();
                                temp.id = p;
                                temp.partyname = t.party_name;
                                temp.carat = t.total_carat;
                                temp.invoicedate = t.invoice_date;
                                temp.duedate = t.due_date;
                                temp.terms = t.terms;
                                temp.outstandingamount = t.outstanding_amount;
                                temp.dueday = days;
                                arrayList.Add(temp);
                            }
                        }
                    }
                    return Ok(arrayList);
                }
            }
        }



/// <summary>
/// Returns one invoice with its payment records. The type string picks the invoice table and is
/// also matched against tmode, so a purchase and a sale that share an id number get separate
/// payment lists.
/// </summary>
[HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult SelectinvoicefullDetail(dynamic number)
        {
            // id must convert to int; ttype is compared case-sensitively against "buy" and "sell".
            int id = number.id;
            string tType = number.ttype;
            if (tType == "buy")
            {
                var p = db.purchases.Where(z => z.p_id == id).ToList();
                var p_list = db.paymentreceive_.Where(z => z.p_s_id == id && z.tmode == tType).ToList();
                // The invoice rows go under the key b_p for purchases but p_s for sales, so
                // callers must read the key that matches the type they sent.
                return Json(new { b_p = p, p_list = p_list });
            }
            else if (tType == "sell")
            {
                var p = db.sells.Where(z => z.s_id == id).ToList();
                var p_list = db.paymentreceive_.Where(z => z.p_s_id == id && z.tmode == tType).ToList();
                return Json(new { p_s = p, p_list = p_list });
            }

            // Any other type gets a success response whose body is this message, not an error
            // status.
            return Ok("No Data Found");
        }
        /// <summary>
        /// Returns only party names, one per row, for the uchina kind named in uchina_Type. Names
        /// are not deduplicated, so a party with several rows appears several times.
        /// </summary>
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Selectuchinadetail(dynamic number)
        {
            if (number.uchina_Type == "guchina")
            {
                var s = db.uchinas.Select(z => z.partyname).ToList();
                return Ok(s);
            }
            if (number.uchina_Type == "tuchina")
            {
                // Trading uchina rows are listed by their buying party, held in buypartyname.
                var s = db.tradinguchinas.Select(z => z.buypartyname).ToList();
                return Ok(s);
            }
            if (number.uchina_Type == "vuchina")
            {
                // Only rows whose vaipartyname is the string "0" and whose viaamount is zero
                // contribute a name.
                var s = db.viauchinas.Where(z => z.vaipartyname == "0" && z.viaamount == 0).Select(z => z.partyname).ToList();
                return Ok(s);
            }
            // An unknown or missing uchina_Type gives a success with no body.
            return Ok();
        }



/// <summary>
/// Returns full uchina rows that still have an outstanding balance above zero, for one party or for
/// all parties, in the table chosen by uchina_Type.
/// </summary>
[HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Getselecteddetail(dynamic number)
        {
            // party_name must be present as a string; "all" skips the party filter in every
            // branch.
            string pname = number.party_name;

            if (number.uchina_Type == "guchina")
            {
                if (pname == "all")
                {
                    // The general uchina table spells its balance column outstanding_amount, while
                    // the trading and via tables use outstandingamount.
                    var s = db.uchinas.Where(z => z.outstanding_amount > 0).ToList();
                    return Ok(s);
                }
                else
                {
                    var s = db.uchinas.Where(z => z.partyname == pname && z.outstanding_amount > 0).ToList();
                    return Ok(s);
                }
            }
            if (number.uchina_Type == "tuchina")
            {
                if (pname == "all")
                {
                    var s = db.tradinguchinas.Where(z => z.outstandingamount > 0).ToList();
                    return Ok(s);
                }
                else
                {
                    // Trading rows are matched on buypartyname, the same column Selectuchinadetail
                    // lists, so a name picked from that list finds its rows here.
                    var s = db.tradinguchinas.Where(z => z.buypartyname == pname && z.outstandingamount > 0).ToList();
                    return Ok(s);
                }
            }
            if (number.uchina_Type == "vuchina")
            {
                if (pname == "all")
                {
                    var s = db.viauchinas.Where(z => z.outstandingamount > 0).ToList();
                    return Ok(s);
                }
                else
                {
                    // Via rows are matched on partyname, with no vaipartyname or viaamount
                    // condition, so this can return more rows than the names Selectuchinadetail
                    // lists for this type.
                    var s = db.viauchinas.Where(z => z.partyname == pname && z.outstandingamount > 0).ToList();
                    return Ok(s);
                }
            }
            // An unknown uchina_Type gives a success with no body, as in Selectuchinadetail.
            return Ok();
        }

        /// <summary>
        /// Web API disposes the controller when the request ends, and this releases the context
        /// along with its connection and tracked entities.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            // The base call still runs when disposing is false, so the base class does its own
            // cleanup in both cases.
            base.Dispose(disposing);
        }
    }
}
