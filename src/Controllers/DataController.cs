/*
 * Web API controller: an anonymous GET returns the server's current time as text, and a GET gated
 * by a custom Authorize attribute returns every partymsts row from the entity context the
 * controller owns and disposes.
 */
using DiamondAccountWeb.Models;
using Newtonsoft.Json;
using System;
using System.Data.Entity;
using System.Linq;
using System.Web.Http;


namespace DiamondAccountWeb.Controllers
{
    public class DataController : ApiController
    {
        [AllowAnonymous]
        [HttpGet]
        public IHttpActionResult Get()
        {
            return Ok("Now data" + DateTime.Now);
        }


        [DiamondAccountWeb.Authorize]
        [HttpGet]
        public IHttpActionResult GetforAutotication()
        {
            // ToList loads all rows before the response is written, so nothing is read after the
            // context is disposed.
            var partymsts = db.partymsts.ToList();
            return Ok(partymsts);
        }
        DiamAccountEntities db = new DiamAccountEntities();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The context lives per controller instance, so it is released here rather than
                // per request method.
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
