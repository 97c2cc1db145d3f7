/*
 * Records a sale that is posted as a dynamic JSON body. Each entry in its data array becomes a
 * subsell row and marks its matching subpurchase as sold. One sell header and one stockloss row
 * are then saved. All writes run inside a single database transaction on the shared db context, so
 * an exception rolls back every row already saved and the caller gets the exception message as a
 * bad request. The carat adjustments in the body also change the total_carat of one fixed purchase
 * row.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;
using DiamondAccountWeb.Models;

namespace DiamondAccountWeb.Controllers
{
    public partial class SellController : ApiController


    {
        
        /// <summary>
        /// Accepts posts from any origin, header and method. The body is bound to dynamic, so a
        /// missing field or a wrong type only fails at run time, inside the try.
        /// </summary>
        [HttpPost]
        [EnableCorsAttribute("*", "*", "*")]
        public IHttpActionResult Add(dynamic number)
        {
            // Opened before the try so that the catch can roll back the saves made by the loop and
            // by the header steps.
            var transaction = db.Database.BeginTransaction();
            try
            {
                var data = number.data;

                foreach (var i in data)
                {
                    subsell subsell = new subsell();
                    subsell.sub_s_id = i.sub_s_id;
                    subsell.invoice_no = i.invoice_no;
                    subsell.s_id = i.s_id;
                    subsell.extra = i.extra;
                    subsell.type = i.type;
                    subsell.artical = i.artical;
                    subsell.party_name = i.party_name;
                    subsell.lot_id = i.lot_id;
                    subsell.carat = i.carat;
                    subsell.price = i.price;
                    subsell.amount = i.amount;
                    subsell.is_delete_lot = i.is_delete_lot;
                    subsell.p_id = i.p_id;
                    subsell.new_price = i.new_price;
                    subsell.new_amount = i.new_amount;
                    subsell.sub_p_id = i.sub_p_id;
                    subsell.add_percent = i.add_percent;
                    subsell.addfixamount = i.add_fixamount;

                    db.subsells.Add(subsell);
                    db.SaveChanges();
                    // The dynamic sub_p_id is converted to int here because an expression-tree
                    // lambda like the one below cannot contain a dynamic operation.
                    int subpid = i.sub_p_id;



                    // If no subpurchase matches, updatestatus is null and the next line throws,
                    // which rolls back the whole sale.
                    var updatestatus = db.subpurchases.Where(z => z.sub_p_id == subpid).FirstOrDefault();
                    updatestatus.sell_lot = true;
                    db.Entry(updatestatus).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                }

                // Read as double for the stock arithmetic below. The same values are also stored
                // on the sell and stockloss rows.
                double add = number.add_carat;
                double less = number.less_carat;

                sell sell = new sell();

                sell.s_id = number.s_id;
                sell.invoice_no = number.invoice_no;
                sell.extra = number.extra;
                sell.type = number.type;
                sell.artical = number.artical;
                sell.party_name = number.party_name;
                sell.invoice_date = number.invoice_date;
                sell.terms = number.terms;
                sell.due_date = number.due_date;
                sell.total_carat = number.total_carat;
                sell.total_amount = number.total_amount;
                sell.final_amount = number.final_amount;
                sell.receive_amount = number.receive_amount;
                sell.outstanding_amount = number.outstanding_amount;
                sell.sell_carat = number.sell_carat;
                sell.sell_price = number.sell_price;
                sell.sell_invoice = number.sell_invoice;
                sell.sell_differnt_amount = number.sell_differnt_amount;

                sell.plus = number.plus;
                sell.minus = number.minus;
                sell.is_delete = number.is_delete;
                sell.remark = number.remark;
                sell.vai_1 = number.vai_1;
                sell.vai_1_amount = number.vai_1_amount;
                sell.vai_2 = number.vai_2;
                sell.vai_2_amount = number.vai_2_amount;
                sell.vai_3 = number.vai_3;
                sell.vai_3_amount = number.vai_3_amount;
                sell.vai_4 = number.vai_4;
                sell.vai_4_amount = number.vai_4_amount;
                sell.add_carat = number.add_carat;
                sell.less_carat = number.less_carat;

                sell.Is_stock = false;
                db.sells.Add(sell);

                // Adds less and subtracts add: with add_carat 2 and less_carat 5, the total_carat
                // of purchase 72 rises by 3. A missing row makes the next line throw and roll
                // back.
                var purchase = db.purchases.Where(z => z.p_id == 72).FirstOrDefault();
                purchase.total_carat = purchase.total_carat + less - add;
                db.Entry(purchase).State = System.Data.Entity.EntityState.Modified;

                // Saves the sell header and the purchase change in one call. The stockloss row is
                // saved separately after this.
                db.SaveChanges();

                stockloss stockloss = new stockloss();
                stockloss.Invoice_no = number.invoice_no;
                stockloss.party_name = number.party_name;
                stockloss.add_carat = number.add_carat;
                stockloss.less_carat = number.less_carat;
                stockloss.s_id = number.s_id;
                db.stocklosses.Add(stockloss);
                db.SaveChanges();


                db.SaveChanges();
                // Reached only if every save above succeeded. Until this commit, none of the rows
                // are permanent.
                transaction.Commit();
                return Ok("Record Add Successfully");
            }


            catch (Exception EX)
            {
                // Undoes every save made since BeginTransaction, including subsell rows from
                // earlier loop passes.
                transaction.Rollback();
                return (BadRequest(EX.Message));
            }
        }

      
    } 

   

}
