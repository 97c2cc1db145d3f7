/*
 * Records payments and receipts against three kinds of ledger entries, chosen by a type string:
 * "guchina" maps to uchinas, "vuchina" to viauchinas and "tuchina" to tradinguchinas. Each payment
 * row in alluchinapayrecs points at its parent entry through all_id together with uchina_type. Add
 * inserts a payment row, writes the client-sent outstanding amount onto the parent and then
 * recomputes the parent's paid total from every matching payment row. Delete reverses this by
 * resetting the parent's totals and removing all of its payment rows. Every action shares one
 * entity context, which lives as long as the controller instance.
 */
using DiamondAccountWeb.Models;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;

namespace DiamondAccountWeb.Controllers
{
    public class AlluchinapayrecController : ApiController
    {
        /// <summary>
        /// Shared by all actions and released in Dispose, so each request's reads and writes go
        /// through the same change tracker.
        /// </summary>
        private DiamAccountEntities db = new DiamAccountEntities();

        /// <summary>
        /// Returns every party name from partymsts; the two values read from the request body do
        /// not narrow the list.
        /// </summary>
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Getparty(dynamic number)
        {
            string uchinaType = number.alluchinapayrec;
            string transactionType = number.transactiontype;
            List<string> list = db.partymsts.Select(z => z.party_name).ToList();
            return Ok(list);
        }

        /// <summary>
        /// Lists the open entries (outstanding above zero) for one party, where the table and party
        /// column follow the type ("guchina" uses partyname, "vuchina" uses vaipartyname, "tuchina"
        /// uses buypartyname) and transactiontype is matched exactly as "Receive" or "Payment". Any
        /// other combination falls through to an empty 200 response.
        /// </summary>
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Getalluchinalist(dynamic number)
        {
            string uchinaType = number.alluchinapayrec;
            string transactionType = number.transactiontype;
            string partyName = number.partyname;

            if (uchinaType == "guchina" && transactionType == "Receive")
            {

                List<uchina> list = db.uchinas.Where(z => z.partyname == partyName && z.transactiontype == "Receive" && z.outstanding_amount > 0).ToList();
                return Ok(list);
            }
            if (uchinaType == "guchina" && transactionType == "Payment")
            {

                List<uchina> list = db.uchinas.Where(z => z.partyname == partyName && z.transactiontype == "Payment" && z.outstanding_amount > 0).ToList();

                return Ok(list);

            }
            if (uchinaType == "vuchina" && transactionType == "Payment")
            {

                var v = db.viauchinas.Where(z => z.vaipartyname == partyName && z.transactiontype == "Payment" && z.outstandingamount > 0).ToList();

                return Ok(v);
            }
            if (uchinaType == "vuchina" && transactionType == "Receive")
            {

                var v = db.viauchinas.Where(z => z.vaipartyname == partyName && z.transactiontype == "Receive" && z.outstandingamount > 0).ToList();

                return Ok(v);


            }
            if (uchinaType == "tuchina" && transactionType == "Receive")
            {
                var v = db.tradinguchinas.Where(z => z.buypartyname == partyName && z.transactiontype == "Receive" && z.outstandingamount > 0).ToList();



                if (v == null)
                {
                    return Ok("data not avalable");
                }

                return Ok(v);


            }
            if (uchinaType == "tuchina" && transactionType == "Payment")
            {
                var v = db.tradinguchinas.Where(z => z.buypartyname == partyName && z.transactiontype == "Payment" && z.outstandingamount > 0).ToList();




                return Ok(v);

            }
            return Ok();
        }


        /// <summary>
        /// Returns the payment history of one parent entry; uchina_type is needed alongside all_id
        /// because ids from the three parent tables can coincide.
        /// </summary>
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Getuchinaalltransaction(dynamic number)
        {
            int allid = number.all_id;
            string uchinaType = number.alluchinapayrec;
            List<alluchinapayrec> list = db.alluchinapayrecs.Where(z => z.all_id == allid && z.uchina_type == uchinaType).ToList();
           
            return Ok(list);
        }


        /// <summary>
        /// Expects all_id to be the parent's key, uchina_type to select the parent table, and
        /// outstandingamount to be the parent's new balance already computed by the caller.
        /// </summary>
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Add(dynamic number)
        {

            int allId = number.all_id;
            string uchinaType =number.uchina_type;
            alluchinapayrec allUchina = new alluchinapayrec();
           
            allUchina.partyname = number.partyname;
            allUchina.tdate    = number.tdate;
            allUchina.transactiontype = number.transactiontype;
            allUchina.bankname = number.bankname;
            allUchina.amount = number.amount;
            allUchina.all_id = number.all_id;
            allUchina.uchina_type = number.uchina_type;

            // The new row is only queued here; the first SaveChanges inside the matching branch
            // writes it, so the sum that follows already includes it.
            db.alluchinapayrecs.Add(allUchina);

           //for up-date in uchina table
            if (number.uchina_type == "guchina")
            {
                uchina g = db.uchinas.Where(z => z.u_id == allId).FirstOrDefault();
                g.outstanding_amount = number.outstandingamount;
                db.Entry(g).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                // Totals every payment for this parent, the new one included; for example, earlier
                // rows of 100 and 50 plus a new 25 store 175 in receive_amount.
                // DefaultIfEmpty(0.00) turns an empty set into 0 rather than a failing Sum over no
                // rows.
                double sumAmount = db.alluchinapayrecs.Where(z =>  z.all_id == allId && z.uchina_type== uchinaType).Select(z => z.amount).DefaultIfEmpty(0.00).Sum();
                var store = db.uchinas.Where(z => z.u_id == allId).FirstOrDefault();
                store.receive_amount = sumAmount;
                db.Entry(store).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
            }
          
            
           


            //for up-date in tradinguchina table

            if (number.uchina_type == "tuchina")
            {
                tradinguchina t = db.tradinguchinas.Where(z => z.t_id == allId).FirstOrDefault();
                t.outstandingamount = number.outstandingamount;
                db.Entry(t).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                // Same total as for guchina, but the target field depends on the entry's
                // direction: a "Receive" entry keeps it in payamount, anything else in recamount.
                double sumAmount =  db.alluchinapayrecs.Where(z =>z.all_id == allId && z.uchina_type == uchinaType).Select(z => z.amount).DefaultIfEmpty(0.00).Sum();
                var store = db.tradinguchinas.Where(z => z.t_id == allId).FirstOrDefault();
                if (store.transactiontype == "Receive")
                {
                    store.payamount = sumAmount;
                    db.Entry(store).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                }
                else
                {
                    store.recamount = sumAmount;
                    db.Entry(store).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();

                }
               
            }




            //for up-date in viauchina table

            if (number.uchina_type == "vuchina")
            {
                viauchina v = db.viauchinas.Where(z => z.v_id == allId).FirstOrDefault();
                v.outstandingamount = number.outstandingamount;
                db.Entry(v).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                // For viauchina the total always goes to recamount, whatever the transaction type.
                double sumAmount = db.alluchinapayrecs.Where(z =>z.all_id == allId && z.uchina_type== uchinaType).Select(z => z.amount).DefaultIfEmpty(0.00).Sum();
                var store = db.viauchinas.Where(z => z.v_id == allId).FirstOrDefault();
                store.recamount = sumAmount;
                db.Entry(store).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
            }
          

            // Saves the payment row when uchina_type matches none of the three branches; otherwise
            // nothing is pending by this point.
            db.SaveChanges();
            return Ok("Saved");
        }



        /// <summary>
        /// Clears every payment recorded against one parent entry, identified by delete_data_id and
        /// uchina_type, and restores the parent's balance to its full starting amount.
        /// </summary>
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Delete(dynamic number)
        {
            int delete_id = number.delete_data_id;


            string uchinaType = number.uchina_type;

            if(uchinaType == "guchina")
            {
                uchina u = db.uchinas.Where(z => z.u_id == delete_id).FirstOrDefault();
                // With no payments left, the paid total is 0 and the outstanding balance returns
                // to the entry's full amount.
                u.receive_amount = 0.0;
                u.outstanding_amount = u.amount;
                db.Entry(u).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();


                // ToList materialises the rows before the loop, so marking them Deleted and saving
                // inside the loop does not change the query being enumerated. Each row is saved on
                // its own.
                foreach (var payrec in db.alluchinapayrecs.Where(z => z.all_id == delete_id && z.uchina_type == uchinaType).ToList())
                {
                    db.Entry(payrec).State = System.Data.Entity.EntityState.Deleted;
                    db.SaveChanges();
                }

            }

            if (uchinaType == "vuchina")
            {
                viauchina v = db.viauchinas.Where(z => z.v_id == delete_id).FirstOrDefault();
                v.recamount = 0.0;
                // viaamount is nullable here; .Value requires it to hold a value.
                v.outstandingamount = v.viaamount.Value;
                db.Entry(v).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();

                foreach (var payrec in db.alluchinapayrecs.Where(z =>z.all_id == delete_id && z.uchina_type == uchinaType).ToList())
                {
                    db.Entry(payrec).State = System.Data.Entity.EntityState.Deleted;
                    db.SaveChanges();
                }

            }

            if (uchinaType == "tuchina")
            {
                tradinguchina t = db.tradinguchinas.Where(z => z.t_id == delete_id).FirstOrDefault();
                // Zeroes whichever field Add fills for this direction: payamount for "Receive",
                // recamount otherwise.
                if (t.transactiontype == "Receive")
                {
                    t.payamount = 0;
                }
                else
                {
                    t.recamount = 0;
                }
                // The starting balance for a trading entry is sell_differnt_amount rather than a
                // plain amount field.
                t.outstandingamount = t.sell_differnt_amount;
                db.Entry(t).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();

                foreach (var payrec in db.alluchinapayrecs.Where(z => z.all_id == delete_id && z.uchina_type == uchinaType).ToList())
                {
                    db.Entry(payrec).State = System.Data.Entity.EntityState.Deleted;
                    db.SaveChanges();
                }

            }






            return Ok();
        }














        /// <summary>
        /// Releases the shared context when the controller itself is disposed with managed cleanup
        /// requested.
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
