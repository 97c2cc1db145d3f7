/*
 * Checks a posted id against the secredid of the tokentbls row with id 1, and answers 200 OK with
 * "Valid" on a match or "Sorry" otherwise.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;
using DiamondAccountWeb.Models;

namespace DiamondAccountWeb.Controllers
{
    public class TokenController : ApiController
    {
        DiamAccountEntities db = new DiamAccountEntities();

        [EnableCors(origins: "*", headers: "*", methods: "*")]
        [HttpPost]
        public IHttpActionResult Get(dynamic secretId)
        {
            // The body is bound as dynamic, so its id member is resolved at runtime and converted
            // to a string.
            string id = secretId.id;
            var data = db.tokentbls.Where(z => z.id == 1).FirstOrDefault();
            if (data.secredid == id)
            {
                return Ok("Valid");
            }
            else
            {
                return Ok("Sorry");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the context that was created along with the controller.
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
