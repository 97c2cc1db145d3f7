/*
 * Web API actions over two tables. In `uchinas`, each row carries a party, a transaction type of
 * "Payment" or "Receive", an amount, and outstanding and received totals. In `uchinapayrecs`, each
 * row is one settlement linked to an `uchinas` row by `u_id`. A client lists parties by type,
 * lists that party's rows that still owe money, views or adds settlements, and can clear all
 * settlements for a row with `Delete`. Every action uses the single context field, which is
 * released when the controller is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;


using DiamondAccountWeb;
using DiamondAccountWeb.Models;
using System.Data.Entity;
using System.Web.Http.Cors;

namespace DiamondAccountWeb.Controllers
{
    public class UchinapayrecController : ApiController
    {
        /// <summary>
        /// Shared by all actions of this controller instance and disposed in `Dispose`.
        /// </summary>
        DiamAccountEntities db = new DiamAccountEntities();

        [HttpGet]
        [EnableCors("*", "*", "*")]
        public IHttpActionResult Paymentparty()
        {

            // No `Distinct` is applied, so a party appears once per matching row and may repeat.
            List<string> complist = db.uchinas.Where(z => z.transactiontype == "Payment").Select(z => z.partyname).ToList();

            return Ok(complist);


        }

        [HttpGet]
        [EnableCors("*", "*", "*")]
        public IHttpActionResult Receiveparty()
        {

            List<string> complist = db.uchinas.Where(z => z.transactiontype == "Receive").Select(z => z.partyname).ToList();

            return Ok(complist);


        }

        [HttpPost]
        [EnableCors("*", "*", "*")]
        public IHttpActionResult Getparty(dynamic number)
        {

            // Read from the posted JSON body. Any value other than "Receive" or "Payment" falls
            // through to an empty 200 response.
            string type = number.transactiontype;

            if (type == "Receive")
            {

                List<string> complist = db.uchinas.Where(z => z.transactiontype == "Receive").Select(z => z.partyname).ToList();

                return Ok(complist);

            }
            else if (type == "Payment")
            {
                List<string> complist = db.uchinas.Where(z => z.transactiontype == "Payment").Select(z => z.partyname).ToList();

                return Ok(complist);
            }

            return Ok();



        }


        [HttpPost]
        [EnableCors("*", "*", "*")]
        public IHttpActionResult GetuchinaList(dynamic number)
        {

            string type = number.transactiontype;

            string party = number.partyname;

            if (type == "Receive")
            {

                // Only rows still owing for the exact party name are returned. For example, a row
                // whose outstanding amount has dropped to 0 is omitted.
                List<uchina> complist = db.uchinas.Where(z => z.transactiontype == "Receive" && z.outstanding_amount > 0 && z.partyname == party).ToList();

                return Ok(complist);

            }
            else if (type == "Payment")
            {
                List<uchina> complist = db.uchinas.Where(z => z.transactiontype == "Payment" && z.outstanding_amount > 0 && z.partyname == party).ToList();

                return Ok(complist);
            }

            return Ok();



        }


        [HttpPost]
        [EnableCors("*", "*", "*")]
        public IHttpActionResult Getselectedinvoice(dynamic number)
        {

            // Returns every settlement recorded against the one `uchinas` row with this id, or an
            // empty list if there are none.
            int id = number.u_id;


            List<uchinapayrec> data = db.uchinapayrecs.Where(z => z.u_id == id).ToList();


            return Ok(data);


        }


        [HttpPost]
        [EnableCors("*", "*", "*")]
        public IHttpActionResult Add(dynamic number)
        {


            uchinapayrec payrec = new uchinapayrec();

            payrec.tdate = number.tdate;

            payrec.partyname = number.partyname;

            payrec.bankname = number.bankname;

            payrec.transactiontype = number.transactiontype;

            payrec.amount = number.amount;

            payrec.u_id = number.u_id;

            db.uchinapayrecs.Add(payrec);


            int uid = number.u_id;

            // Looked up after the new settlement is queued, so both changes are committed by the
            // same `SaveChanges` below.
            uchina puchin = db.uchinas.Where(z => z.u_id == uid).FirstOrDefault();

            // The outstanding figure comes from the client rather than being computed here. The
            // client must therefore send the amount left after this settlement.
            puchin.outstanding_amount = number.outstandingamount;


            db.Entry(puchin).State = EntityState.Modified;
            // Committing here puts the new settlement in the database before the sum below, so
            // that sum includes it. For example, an earlier 300 plus a new 200 gives
            // `receive_amount` 500.
            db.SaveChanges();

            // `DefaultIfEmpty(0)` gives the sum a value when no settlements match.
            double total = Convert.ToDouble(db.uchinapayrecs.Where(z => z.u_id == uid).Select(z => z.amount).DefaultIfEmpty(0).Sum());

            uchina uch = db.uchinas.Where(z => z.u_id == uid).FirstOrDefault();

            uch.receive_amount = total;


            db.Entry(uch).State = EntityState.Modified;
            db.SaveChanges();
            db.SaveChanges();
            return Ok("Record Saved");



        }

        [HttpPost]
        [EnableCors("*", "*", "*")]
        public IHttpActionResult Delete(dynamic number)
        {


            int id = number.delete_data_id;



            // The parent totals are reset as if nothing had been settled: received becomes 0 and
            // outstanding returns to the full amount.
            uchina uch = db.uchinas.Where(z => z.u_id == id).FirstOrDefault();

            uch.receive_amount = 0;

            uch.outstanding_amount = uch.amount;

            db.Entry(uch).State = EntityState.Modified;
            db.SaveChanges();


            List<uchinapayrec> payrecs = db.uchinapayrecs.Where(z => z.u_id == id).ToList();


            // Each deletion is saved separately, one `SaveChanges` per settlement.
            foreach (var payrec in payrecs)
            {

                db.Entry(payrec).State = EntityState.Deleted;
                db.SaveChanges();

            }



            return Ok("Record Delete");




        }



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
