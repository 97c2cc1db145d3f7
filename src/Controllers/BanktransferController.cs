/*
 * Maintains bank transfer records through four actions. GetBankname supplies bank names and
 * exchange rates, Getlist returns every transfer, Add stores one from a JSON body, and Delete
 * removes one by id. Each saved row is summed by BankController, which takes payamount from the
 * paying bank and adds recamount to the receiving bank.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Http;
using DiamondAccountWeb.Models;
using Newtonsoft.Json;
using System.Web.Http.Cors;

namespace DiamondAccountWeb.Controllers
{
    [EnableCorsAttribute("*", "*", "*")]
    public class BanktransferController : ApiController
    {
        DiamAccountEntities db = new DiamAccountEntities();

        [System.Web.Http.HttpPost]
        [EnableCorsAttribute("*", "*", "*")]
        public IHttpActionResult GetBankname()
        {

            try
            {
                var ba = db.bankbalances.Select(z => z.bankname).ToList();
                var ex = db.exrates.ToList();
                // Both lists are sent in one response; any query failure becomes a 400 carrying
                // the exception message.
                return Json(new { bankBalance = ba, exList = ex });
            }
            catch (Exception ex)
            {

                return BadRequest(ex.Message);
            }

        }




        [HttpGet]
        [EnableCorsAttribute("*", "*", "*")]
        public IHttpActionResult Getlist()
        {

            try
            {

                var obj = db.banktransfers.ToList();
                return Ok(obj);
            }

            catch (Exception ex)
            {

                return BadRequest(ex.Message);
            }

        }

        [System.Web.Http.HttpPost]
        [EnableCorsAttribute("*", "*", "*")]
        public IHttpActionResult Add(dynamic number)
        {
            try
            {
                banktransfer transfer = new banktransfer();
                // Each dynamic field is converted to the entity's property type at runtime; a
                // value that fails to convert throws and is reported as BadRequest.
                transfer.tdate = number.tdate;
                transfer.paybankname = number.paybankname;
                transfer.recbankname = number.recbankname;
                transfer.payamount = number.payamount;
                // Kept separate from payamount because balances add this amount to the receiving
                // bank independently.
                transfer.recamount = number.recamount;
                transfer.remark = number.remark;

                db.banktransfers.Add(transfer);
                db.SaveChanges();

                return Ok("Add data Succesfully");
            }


            catch (Exception ex)
            {

                return BadRequest(ex.Message);
            }
        }



        [System.Web.Http.HttpPost]
        [EnableCorsAttribute("*", "*", "*")]
        public IHttpActionResult Delete(dynamic number)
        {

            int transferid = number.delete_data_id;
            var transfer = db.banktransfers.Where(z => z.id == transferid).FirstOrDefault();

            if (transfer != null)
            {

                // Marking the entity Deleted makes SaveChanges issue the delete.
                db.Entry(transfer).State = System.Data.Entity.EntityState.Deleted;

                db.SaveChanges();
                return Ok("Delete Record Succesfully");
            }
            else
            {
                // A missing id still returns 200, so callers must check the message text.
                return Ok("Id not Exits");
            }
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
