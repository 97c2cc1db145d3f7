/*
 * Web API actions that undo sale records. One removes a single lot from a sale and clears the sell
 * flag on the matching purchase row. The other soft-deletes a whole sale and its lots unless a
 * "sell" payment references it. Both actions use one entity context per controller instance, which
 * is disposed along with the controller.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Cors;
using Newtonsoft.Json;
using DiamondAccountWeb.Models;

namespace DiamondAccountWeb.Controllers
{
    public partial class SellController : ApiController
    {
        DiamAccountEntities db = new DiamAccountEntities();

        //remove lot from sell
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Removeselllot(dynamic number)
        {
            try
            {
                int subid = number.id;

                //remove lot from sell
                subsell ss = db.subsells.Where(z => z.sub_p_id == subid).FirstOrDefault();
                // The deletion is committed by its own SaveChanges before the purchase row is
                // read, so the two changes are not saved together.
                db.Entry(ss).State = System.Data.Entity.EntityState.Deleted;
                db.SaveChanges();

                //set value in purchase
                subpurchase sp = db.subpurchases.Where(z => z.sub_p_id == subid).FirstOrDefault();
                sp.sell_lot = false;
                db.Entry(sp).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();

                return Ok("Remove");
            }
            catch (Exception er)
            {
                // Any exception, including no matching row for the id, is returned as a 400 with
                // its message.
                return BadRequest(er.Message);
            }
        }

        //delete the sell from page
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Delete(dynamic number)
        {
            int id = number.delete_data_id;
            // A payment of mode "sell" on this sale blocks deletion, but the reply is still a 200
            // carrying a message.
            paymentreceive_ pay_receive = db.paymentreceive_.Where(z => z.p_s_id == id && z.tmode == "sell").FirstOrDefault();
            if (pay_receive == null)
            {
                var sell = db.sells.Where(z => z.s_id == id).FirstOrDefault();
                // This is a soft delete: the rows stay in the database and are only flagged.
                sell.is_delete = true;
                db.Entry(sell).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();

                var d = db.subsells.Where(z => z.s_id == id).ToList();
                foreach (var x in d)
                {
                    x.is_delete_lot = true;
                    db.Entry(x).State = System.Data.Entity.EntityState.Modified;
                    db.SaveChanges();
                }

                return Ok("Record Delete Succesfully");
            }
            else { return Ok("ivoice use in Transaction"); }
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
