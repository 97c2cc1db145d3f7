/*
 * Computes each bank's current balance from its stored opening balance plus all receipts and minus
 * all payments found in four tables: uchinas, alluchinapayrecs, paymentreceive_ and banktransfers.
 * Selectedbankbalance does this for every row in bankbalances and also returns a carat difference
 * between purchases and sells. Bankbalance repeats the same arithmetic for one bank named in the
 * request body. Getbankname only lists the bank names. Every action shares one context per
 * controller instance, which Dispose releases.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Http.Cors;
using DiamondAccountWeb.Models;
using Newtonsoft.Json;
using System.Collections;
using System.Web.Http;
using System.Web.Mvc;

namespace DiamondAccountWeb.Controllers
{
    public class BankController : ApiController
    {
        /// <summary>
        /// Created once per controller instance; all actions query through it, and Dispose tears it
        /// down at the end of the request.
        /// </summary>
        DiamAccountEntities db = new DiamAccountEntities();

        [System.Web.Http.HttpGet]
        [EnableCorsAttribute("*", "*", "*")]
        public IHttpActionResult Selectedbankbalance()
        {
            // Collects one demobank per bank row, serialized as the allbank array in the response.
            ArrayList arList = new ArrayList();

            // Loads every bank row up front, then each iteration runs its own nine queries, so the
            // cost grows with the number of banks.
            var datalist = db.bankbalances.ToList();


            foreach (var item in datalist)
            {
                demobank de = new demobank();



                // DefaultIfEmpty(0) makes the sum 0 when a bank has no matching rows; without it,
                // summing an empty set through the database yields no value.
                double payment = Convert.ToDouble(db.uchinas.Where(z => z.bankname == item.bankname && z.transactiontype == "Payment").Select(z => z.amount).DefaultIfEmpty(0).Sum());
                double receive = Convert.ToDouble(db.uchinas.Where(z => z.bankname == item.bankname && z.transactiontype == "Receive").Select(z => z.amount).DefaultIfEmpty(0).Sum());

                // A transfer counts against the paying bank by payamount and toward the receiving
                // bank by recamount; the two amounts are stored separately and need not be equal.
                double transfer_payment = Convert.ToDouble(db.banktransfers.Where(z => z.paybankname == item.bankname).Select(z => z.payamount).DefaultIfEmpty(0).Sum());
                double transfer_receive = Convert.ToDouble(db.banktransfers.Where(z => z.recbankname == item.bankname).Select(z => z.recamount).DefaultIfEmpty(0).Sum());


                double allupchinapayment = Convert.ToDouble(db.alluchinapayrecs.Where(z => z.bankname == item.bankname && z.transactiontype == "Payment").Select(z => z.amount).DefaultIfEmpty(0).Sum());
                double allupchinareceive = Convert.ToDouble(db.alluchinapayrecs.Where(z => z.bankname == item.bankname && z.transactiontype == "Receive").Select(z => z.amount).DefaultIfEmpty(0).Sum());


                double cpayment = Convert.ToDouble(db.paymentreceive_.Where(z => z.bankname == item.bankname && z.transctiontype == "Payment").Select(z => z.amount).DefaultIfEmpty(0).Sum());
                double creceive = Convert.ToDouble(db.paymentreceive_.Where(z => z.bankname == item.bankname && z.transctiontype == "Receive").Select(z => z.amount).DefaultIfEmpty(0).Sum());
                // Looks the opening balance up again by name, so if two rows share a name, both
                // get the same figures.
                double bankbalance = Convert.ToDouble(db.bankbalances.Where(z => z.bankname == item.bankname).Select(z => z.balance).FirstOrDefault());


                // Receipts are added and payments subtracted; e.g. opening 1000 + receipts 300 +
                // 200 − payments 150 + 100 gives 1250.
                double totalP = bankbalance + allupchinareceive + creceive + transfer_receive + receive - allupchinapayment - cpayment - transfer_payment - payment;
                de.bankName = item.bankname;
                    de.banaBalance = totalP;
                    arList.Add(de);

             }



            // Sums carats only over rows that are neither deleted nor flagged Is_stock, so pur −
            // sell is the carat difference; e.g. 120.5 − 40 = 80.5.
            double pur = Convert.ToDouble(db.purchases.Where(z => z.is_delete == false && z.Is_stock == false).Select(z => z.total_carat).DefaultIfEmpty(0).Sum());
            double sell = Convert.ToDouble(db.sells.Where(z => z.is_delete == false && z.Is_stock == false).Select(z => z.total_carat).DefaultIfEmpty(0).Sum());



            double Balance = pur - sell;

              // Response shape is allbank (name and balance pairs), pur, sell and balance.
              return Json(new { allbank = arList, pur = pur, sell = sell, balance = Balance});

        }



        [System.Web.Http.HttpPost]
        [EnableCorsAttribute("*", "*", "*")]
        public IHttpActionResult Getbankname()
        {
            // Returns only the names, in query order, with duplicates kept.
            var ba = db.bankbalances.Select(z => z.bankname).ToList();

            return Ok(ba);
        }





        [System.Web.Http.HttpPost]
        [EnableCorsAttribute("*", "*", "*")]
        public IHttpActionResult Bankbalance(dynamic number)
        {

            // The body is read as a dynamic JSON object; only its bankname property is used.
            string bankName = number.bankname;

            double payment = Convert.ToDouble(db.uchinas.Where(z => z.bankname == bankName && z.transactiontype == "Payment").Select(z => z.amount).DefaultIfEmpty(0).Sum());
            double receive = Convert.ToDouble(db.uchinas.Where(z => z.bankname == bankName && z.transactiontype == "Receive").Select(z => z.amount).DefaultIfEmpty(0).Sum());
            double transfer_payment = Convert.ToDouble(db.banktransfers.Where(z => z.paybankname == bankName).Select(z => z.payamount).DefaultIfEmpty(0).Sum());
            double transfer_receive = Convert.ToDouble(db.banktransfers.Where(z => z.recbankname == bankName).Select(z => z.recamount).DefaultIfEmpty(0).Sum());


            double allupchinapayment = Convert.ToDouble(db.alluchinapayrecs.Where(z => z.bankname == bankName && z.transactiontype == "Payment").Select(z => z.amount).DefaultIfEmpty(0).Sum());
            double allupchinareceive = Convert.ToDouble(db.alluchinapayrecs.Where(z => z.bankname == bankName && z.transactiontype == "Receive").Select(z => z.amount).DefaultIfEmpty(0).Sum());


            double cpayment = Convert.ToDouble(db.paymentreceive_.Where(z => z.bankname == bankName && z.transctiontype == "Payment").Select(z => z.amount).DefaultIfEmpty(0).Sum());
            double creceive = Convert.ToDouble(db.paymentreceive_.Where(z => z.bankname == bankName && z.transctiontype == "Receive").Select(z => z.amount).DefaultIfEmpty(0).Sum());
            double bankbalance = Convert.ToDouble(db.bankbalances.Where(z => z.bankname == bankName).Select(z => z.balance).FirstOrDefault());


            // Same formula as in Selectedbankbalance; a change to one must be mirrored in the
            // other or the two endpoints will disagree.
            double totalP = bankbalance + allupchinareceive + creceive + transfer_receive + receive - allupchinapayment - cpayment - transfer_payment - payment;

            // Returns the bare number rather than a wrapped object.
            return Ok(totalP);
        }

        protected override void Dispose(bool disposing)
        {
            // The context is released only on an explicit dispose, not from a finalizer.
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
