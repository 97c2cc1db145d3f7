/*
 * Serves Web API actions over the uchinas table through one Entity Framework context that is
 * created with each controller instance and disposed with it. It lists all uchina rows and all
 * party names, adds an entry, and deletes an entry only when no uchinapayrecs row shares its u_id.
 * Add and Delete carry the Authorize attribute and read their fields from a dynamic request body.
 */
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;

namespace DiamondAccountWeb.Controllers
{
    public class uchinaController : ApiController
    {
        DiamAccountEntities db = new DiamAccountEntities();

        [HttpGet]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Getalllist()
        {
            var list = db.uchinas.ToList();
            return Ok(list);
        }

        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Getallparty()
        {
            // Projects to party_name so only the name strings are sent, not whole partymst rows.
            var list = db.partymsts.Select(z => z.party_name).ToList();
            return Ok(list);
        }

        [HttpPost]
        [DiamondAccountWeb.Authorize]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Add(dynamic number)
        {
            uchina u = new uchina();
            u.tdate = number.tdate;
            u.partyname = number.partyname;
            u.transactiontype = number.transactiontype;
            u.bankname = number.bankname;
            u.amount = number.amount;
            u.remark = number.remark;
            // A new entry starts with nothing received, so the outstanding amount equals the full
            // amount: amount 500 gives receive_amount 0 and outstanding_amount 500.
            u.receive_amount = 0;
            u.outstanding_amount = number.amount;
            
            db.uchinas.Add(u);
            db.SaveChanges();
            return Ok("Record save");
        }

        [HttpPost]
        [DiamondAccountWeb.Authorize]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Delete(dynamic number)
        {
            int id = number.delete_data_id;

            // Any uchinapayrecs row with this u_id blocks the delete, so those rows never lose
            // their uchina entry.
            var dtl = db.uchinapayrecs.Where(z => z.u_id == id).FirstOrDefault();

            if (dtl == null)
            {
                var getdata = db.uchinas.Where(z => z.u_id == id).FirstOrDefault();
                if (getdata == null)
                {
                    // A missing id still returns 200 OK, so callers must check the message text.
                    return Ok("Id not Exits");
                }
                db.Entry(getdata).State = System.Data.Entity.EntityState.Deleted;
                db.SaveChanges();
            }
            else
            {
                return Ok("Sorry Use in Transaction");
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
