/*
 * Web API endpoints that record payments and receipts against purchase and sale invoices and keep
 * each invoice's received and outstanding totals in step with them. Requests arrive as dynamic
 * JSON bodies, and every action works through one shared Entity Framework context that the
 * controller disposes. Add and Delete write a payment row, then add up all rows for that invoice
 * again to reset its received amount. Add can also post follow-up rows to the trading and via
 * ledgers for a sale. The GET actions list or clear payment rows and report days until a due date.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Cors;






namespace DiamondAccountWeb.Controllers
{
    /// <summary>
    /// Every action carries an EnableCors attribute that allows any origin, header and method, so
    /// browser clients from other hosts can call these endpoints.
    /// </summary>
    public class PayrecController : ApiController
    {
        /// <summary>
        /// One context per controller instance, shared by all queries in a request and released in
        /// Dispose; entities loaded here stay tracked until then.
        /// </summary>
        DiamAccountEntities db = new DiamAccountEntities();

        /// <summary>
        /// Lists invoices for one party that match the given extra, type and article values. The
        /// "transition" value picks the table: "buy" for purchases, "sell" for sales. With out_zero
        /// "F" it returns open invoices (outstanding above zero); any other value returns settled
        /// ones (outstanding exactly zero). Soft-deleted rows are left out.
        /// </summary>
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Getinvoiceist(dynamic number)
        {
            try
            {
                String Extra = number.extra;
                String Type = number.type;
                String Artical = number.artical;
                String transition = number.transition;
                String Party = number.party_name;
                String outZero = number.out_zero;
                if (transition == "buy")
                {
                    if (outZero == "F")
                    {
                        List<purchase> pbno = db.purchases.Where(z => z.extra == Extra && z.type == Type && z.artical == Artical && z.party_name == Party && z.outstanding_amount > 0 && z.is_delete == false).ToList();
                        if (pbno != null)
                        {
                            return Ok(pbno);
                        }
                    }
                    else
                    {
                        List<purchase> pbYes = db.purchases.Where(z => z.extra == Extra && z.type == Type && z.artical == Artical && z.party_name == Party && z.outstanding_amount == 0 && z.is_delete == false).ToList();
                        if (pbYes != null)
                        {
                            return Ok(pbYes);
                        }
                    }
                }
                // This is a separate if, not an else, but both tests compare the same string, so
                // at most one branch runs. Any other transition value falls through to the empty
                // Ok.
                if (transition == "sell")
                {
                    if (outZero == "F")
                    {
                        List<sell> sbno = db.sells.Where(z => z.extra == Extra && z.type == Type && z.artical == Artical && z.party_name == Party && z.outstanding_amount > 0 && z.is_delete == false).ToList();
                        if (sbno != null)
                        {
                            return Ok(sbno);
                        }
                    }
                    else
                    {
                        List<sell> sbYes = db.sells.Where(z => z.extra == Extra && z.type == Type && z.artical == Artical && z.party_name == Party && z.outstanding_amount == 0 && z.is_delete == false).ToList();
                        if (sbYes != null)
                        {
                            return Ok(sbYes);
                        }
                    }
                }
                return Ok();
            }

            catch (Exception ex)
            {
                // Any exception from the body, including a failed query, comes back as a 400
                // response carrying the exception message.
                return BadRequest(ex.Message);
            }
        }

        /// <summary>
        /// Returns every payment row whose p_s_id matches, with no filter on tmode. The same id
        /// column holds a purchase p_id or a sale s_id depending on tmode, so rows of both kinds
        /// can come back together.
        /// </summary>
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Getselectedinvoice(dynamic number)
        {
            int id = number.p_s_id;
            List<paymentreceive_> selectedinvoicelist = db.paymentreceive_.Where(z => z.p_s_id == id).ToList();
            return Ok(selectedinvoicelist);
        }

        /// <summary>
        /// Saves one payment row from the request body. For "sell" or "buy" it then updates the
        /// linked invoice: the outstanding amount is copied from the client's outstandingamount,
        /// and the received amount is the sum of all payment rows of that mode. For sales it can
        /// also write rows to the trading or via ledgers.
        /// </summary>
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Add(dynamic number)
        {
            paymentreceive_ payment = new paymentreceive_();
            payment.extra = number.extra;
            payment.type = number.type;
            payment.artical = number.artical;
            payment.transctiontype = number.transctiontype;
            payment.partyname = number.partyname;
            payment.p_s_id = number.p_s_id;
            payment.tdate = number.tdate;
            payment.bankname = number.bankname;
            payment.amount = number.amount;
            payment.carat = number.carat;
            payment.invoice_amount = number.invoice_amount;
            payment.tmode = number.tmode;
            // Adding the row here only stages it. The SaveChanges inside the sell or buy branch
            // writes it together with the invoice change. That order matters, because the sum
            // query that follows reads the database and must already see this new row.
            db.paymentreceive_.Add(payment);
            // The branch is chosen by tmode, not by transctiontype, and p_s_id is read as a sale
            // s_id here.
            if (number.tmode == "sell")
            {
                int pset = number.p_s_id;
                sell pref = db.sells.Where(z => z.s_id == pset).FirstOrDefault();
                pref.outstanding_amount = number.outstandingamount;
                db.Entry(pref).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                int totalid = number.p_s_id;
                // DefaultIfEmpty(0) makes Sum return 0 when no rows match. For example, payments
                // of 1000 and 500 give a received amount of 1500.
                double total = db.paymentreceive_.Where(z => z.p_s_id == totalid && z.tmode == "sell").Select(z => z.amount).DefaultIfEmpty(0).Sum();
                sell tbsell = db.sells.Where(z => z.s_id == totalid).FirstOrDefault();
                tbsell.receive_amount = total;
                db.Entry(tbsell).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                // Only sales linked to a purchase through the first subsell row with this s_id get
                // ledger entries. That purchase supplies the invoice number, article and date.
                // sellDifferntAmount is read straight from the sale row.
                tradinguchina tradingobj = new tradinguchina();
                subsell soldlot = db.subsells.Where(z => z.s_id == totalid).FirstOrDefault();
                purchase pbno = soldlot == null ? null : db.purchases.Where(z => z.p_id == soldlot.p_id).FirstOrDefault();
                double sellDifferntAmount = db.sells.Where(z => z.s_id == totalid).Select(z => z.sell_differnt_amount).FirstOrDefault();
                // Ledger rows are written only when the new outstanding amount is 3000 or less and
                // a subsell link exists. Type "t" writes to the trading ledger and type "r" writes
                // to the via ledger.
                if (number.outstandingamount <= 3000 && soldlot != null)
                {
                    // For a negative difference a Payment row is written, with payamount set to
                    // the negated value. A difference of -200 gives payamount 200 and recamount 0.
                    if (number.type == "t" && sellDifferntAmount < 0)
                    {
                        tradingobj.buypartyname = pbno.party_name;
                        tradingobj.invoice_no = pbno.invoice_no;
                        tradingobj.artical = pbno.artical;
                        tradingobj.invoice_date = pbno.invoice_date;
                        tradingobj.s_id = soldlot.s_id;
                        tradingobj.sell_differnt_amount = sellDifferntAmount;
                        tradingobj.outstandingamount = sellDifferntAmount;
                        tradingobj.p_id = pbno.p_id;
                        tradingobj.payamount = -(sellDifferntAmount);
                        tradingobj.recamount = 0;
                        tradingobj.transactiontype = "Payment";
                        db.tradinguchinas.Add(tradingobj);
                        db.SaveChanges();
                    }

                    // For a positive difference a Receive row is written, with recamount set to
                    // the difference. The same tradingobj instance is used as in the branch above,
                    // but only one of the two sign tests can hold. A difference of zero writes
                    // nothing.
                    if (number.type == "t" && sellDifferntAmount > 0)
                    {
                        tradingobj.buypartyname = pbno.party_name;
                        tradingobj.invoice_no = pbno.invoice_no;
                        tradingobj.artical = pbno.artical;
                        tradingobj.invoice_date = pbno.invoice_date;
                        tradingobj.s_id = soldlot.s_id;
                        tradingobj.sell_differnt_amount = sellDifferntAmount;
                        tradingobj.outstandingamount = sellDifferntAmount;
                        tradingobj.p_id = pbno.p_id;
                        tradingobj.payamount = 0;
                        tradingobj.recamount = sellDifferntAmount;
                        tradingobj.transactiontype = "Receive";
                        db.tradinguchinas.Add(tradingobj);
                        db.SaveChanges();
                    }


                    // Writes one Payment row for each of vai_1 to vai_4 whose amount is above
                    // zero, so zero to four rows. Each row carries the request's party name and
                    // the via party, and sets outstandingamount, viaamount and payamount to that
                    // amount.
                    if (number.type == "r")
                    {
                        viauchina viaobj1 = new viauchina();
                        viauchina viaobj2 = new viauchina();
                        viauchina viaobj3 = new viauchina();
                        viauchina viaobj4 = new viauchina();
                        if (number.vai_1_amount > 0)
                        {
                            viaobj1.partyname = number.partyname;
                            viaobj1.invoice_no = pbno.invoice_no;
                            viaobj1.artical = pbno.artical;
                            viaobj1.invoice_date = pbno.invoice_date;
                            viaobj1.s_id = soldlot.s_id;
                            viaobj1.sell_differnt_amount = sellDifferntAmount;
                            viaobj1.outstandingamount = number.vai_1_amount;
                            viaobj1.vaipartyname = number.vai_1;
                            viaobj1.viaamount = number.vai_1_amount;
                            viaobj1.payamount = number.vai_1_amount;
                            viaobj1.recamount = 0;
                            viaobj1.transactiontype = "Payment";
                            db.viauchinas.Add(viaobj1);
                            db.SaveChanges();
                        }
                        if (number.vai_2_amount > 0)
                        {
                            viaobj2.partyname = number.partyname;
                            viaobj2.invoice_no = pbno.invoice_no;
                            viaobj2.artical = pbno.artical;
                            viaobj2.invoice_date = pbno.invoice_date;
                            viaobj2.s_id = soldlot.s_id;
                            viaobj2.sell_differnt_amount = sellDifferntAmount;
                            viaobj2.outstandingamount = number.vai_2_amount;
                            viaobj2.vaipartyname = number.vai_2;
                            viaobj2.viaamount = number.vai_2_amount;
                            viaobj2.payamount = number.vai_2_amount;
                            viaobj2.recamount = 0;
                            viaobj2.transactiontype = "Payment";
                            db.viauchinas.Add(viaobj2);
                            db.SaveChanges();
                        }
                        if (number.vai_3_amount > 0)
                        {
                            viaobj3.partyname = number.partyname;
                            viaobj3.invoice_no = pbno.invoice_no;
                            viaobj3.artical = pbno.artical;
                            viaobj3.invoice_date = pbno.invoice_date;
                            viaobj3.s_id = soldlot.s_id;
                            viaobj3.sell_differnt_amount = sellDifferntAmount;
                            viaobj3.outstandingamount = number.vai_3_amount;
                            viaobj3.vaipartyname = number.vai_3;
                            viaobj3.viaamount = number.vai_3_amount;
                            viaobj3.payamount = number.vai_3_amount;
                            viaobj3.recamount = 0;
                            viaobj3.transactiontype = "Payment";
                            db.viauchinas.Add(viaobj3);
                            db.SaveChanges();
                        }
                        if (number.vai_4_amount > 0)
                        {
                            viaobj4.partyname = number.partyname;
                            viaobj4.invoice_no = pbno.invoice_no;
                            viaobj4.artical = pbno.artical;
                            viaobj4.invoice_date = pbno.invoice_date;
                            viaobj4.s_id = soldlot.s_id;
                            viaobj4.sell_differnt_amount = sellDifferntAmount;
                            viaobj4.outstandingamount = number.vai_4_amount;
                            viaobj4.vaipartyname = number.vai_4;
                            viaobj4.viaamount = number.vai_4_amount;
                            viaobj4.payamount = number.vai_4_amount;
                            viaobj4.recamount = 0;
                            viaobj4.transactiontype = "Payment";
                            db.viauchinas.Add(viaobj4);
                            db.SaveChanges();
                        }

                        // After the via rows, one more row records the sale difference itself. A
                        // positive difference becomes a Payment with payamount set to the
                        // difference, and vaipartyname is "0".
                        if (sellDifferntAmount > 0)
                        {
                            viauchina viaobj = new viauchina();
                            viaobj.partyname = number.partyname;
                            viaobj.invoice_no = pbno.invoice_no;
                            viaobj.artical = pbno.artical;
                            viaobj.invoice_date = pbno.invoice_date;
                            viaobj.s_id = soldlot.s_id;
                            viaobj.sell_differnt_amount = sellDifferntAmount;
                            viaobj.outstandingamount = sellDifferntAmount;
                            viaobj.viaamount = 0;
                            viaobj.vaipartyname = "0";
                            viaobj.payamount = sellDifferntAmount;
                            viaobj.recamount = 0;
                            viaobj.transactiontype = "Payment";
                            db.viauchinas.Add(viaobj);
                            db.SaveChanges();
                        }
                        // A negative difference becomes a Receive row, and recamount keeps the
                        // negative value as it is. For example, -150 is stored as recamount -150,
                        // unlike the trading branch, which negates it.
                        if (sellDifferntAmount < 0)
                        {
                            viauchina viaobj = new viauchina();
                            viaobj.partyname = number.partyname;
                            viaobj.invoice_no = pbno.invoice_no;
                            viaobj.artical = pbno.artical;
                            viaobj.invoice_date = pbno.invoice_date;
                            viaobj.s_id = soldlot.s_id;
                            viaobj.sell_differnt_amount = sellDifferntAmount;
                            viaobj.outstandingamount = sellDifferntAmount;
                            viaobj.viaamount = 0;
                            viaobj.vaipartyname = "0";
                            viaobj.payamount = 0;
                            viaobj.recamount = sellDifferntAmount;
                            viaobj.transactiontype = "Receive";
                            db.viauchinas.Add(viaobj);
                            db.SaveChanges();
                        }
                    }


                }
            }

            // Same update as the sell branch, but for purchases: p_s_id is read as a purchase p_id
            // and only "buy" rows are added up. No ledger rows are written for purchases.
            if (number.tmode == "buy")
            {
                int psetp = number.p_s_id;
                purchase prefp = db.purchases.Where(z => z.p_id == psetp).FirstOrDefault();
                prefp.outstanding_amount = number.outstandingamount;
                db.Entry(prefp).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                int totalid = number.p_s_id;
                double total = db.paymentreceive_.Where(z => z.p_s_id == totalid && z.tmode == "buy").Select(z => z.amount).DefaultIfEmpty(0).Sum();
                purchase tbp = db.purchases.Where(z => z.p_id == totalid).FirstOrDefault();
                tbp.receive_amount = total;
                db.Entry(tbp).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
            }
            // When tmode is neither "sell" nor "buy", this is the only save, and it writes just
            // the payment row.
            db.SaveChanges();
            return Ok("Record save");
        }

        /// <summary>
        /// Deletes one payment row by record_id, then recomputes the linked invoice from the rows
        /// that remain: received is their sum, and outstanding is final_amount minus that sum. For
        /// example, a final amount of 10000 with 4000 still received gives an outstanding amount of
        /// 6000.
        /// </summary>
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Delete(dynamic number)
        {
            int id = number.delete_data_id;
            int recId = number.record_id;
            // The lookup by both invoice id and record id finds the row whose tmode picks the
            // invoice table. The deletion itself targets the row matched by record_id alone.
            paymentreceive_ rec = db.paymentreceive_.Where(z => z.p_s_id == id && z.id == recId).FirstOrDefault();
            paymentreceive_ payment = db.paymentreceive_.Where(z => z.id == recId).FirstOrDefault();
            db.Entry(payment).State = System.Data.Entity.EntityState.Deleted;
            // The row is removed before the totals are summed, so the sums below no longer count
            // it.
            db.SaveChanges();

            //Start update the outstanding calculation when detete
            if (rec.tmode == "buy")
            {
                purchase tb = db.purchases.Where(z => z.p_id == id).FirstOrDefault();
                double total = db.paymentreceive_.Where(z => z.p_s_id == id && z.tmode == "buy").Select(z => z.amount).DefaultIfEmpty(0).Sum();
                tb.receive_amount = total;
                tb.outstanding_amount = tb.final_amount - total;
                db.Entry(tb).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
            }
            // rec was loaded before the delete, so its tmode is read from the object already in
            // memory.
            if (rec.tmode == "sell")
            {
                sell tb = db.sells.Where(z => z.s_id == id).FirstOrDefault();
                double total = db.paymentreceive_.Where(z => z.p_s_id == id && z.tmode == "sell").Select(z => z.amount).DefaultIfEmpty(0).Sum();
                tb.receive_amount = total;
                tb.outstanding_amount = tb.final_amount - total;
                db.Entry(tb).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
            }
            //End update the outstanding calculation when detete
            return Ok("Record Delete");
        }

        /// <summary>
        /// Returns the whole number of days from today to the due date of the purchase with p_id 1.
        /// A due date three days ahead gives 3 and a past date gives a negative number. If no such
        /// row exists, FirstOrDefault yields the default DateTime, which gives a large negative
        /// count.
        /// </summary>
        [HttpGet]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult dateshow()
        {
            DateTime duedate = db.purchases.Where(z => z.p_id == 1).Select(z => z.due_date).FirstOrDefault();
            DateTime today = DateTime.Today.Date;
            int days = (int)(duedate.Date - today).TotalDays;
            return Ok(days);
        }

        /// <summary>
        /// Returns every payment row in the table, with no filter.
        /// </summary>
        [HttpGet]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Detaildata()
        {
            List<paymentreceive_> detaillist = db.paymentreceive_.ToList();
            return Ok(detaillist);
        }

        /// <summary>
        /// The only action with the Authorize attribute. It loads every payment row and marks each
        /// one deleted, saving after each row, so rows already removed stay gone if a later save
        /// fails. Invoice totals are not recalculated.
        /// </summary>
        [HttpGet]
        [DiamondAccountWeb.Authorize]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult alldelete()
        {
            List<paymentreceive_> deletelist = db.paymentreceive_.ToList();
            foreach (var item in deletelist)
            {
                db.Entry(item).State = System.Data.Entity.EntityState.Deleted;
                db.SaveChanges();
            }
            return Ok();
        }

        /// <summary>
        /// Disposes the shared context only when called from Dispose, not from a finalizer, and
        /// then lets the base controller finish.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
