/*
 * Serves JSON endpoints for a sale form, all reading through the class's db context. Getsell
 * returns seller party names sorted by name with the next sale id and lot number, Getlist returns
 * sales not flagged deleted, and Selectlot returns purchase sub-rows matching posted extra, type
 * and artical values.
 */
using DiamondAccountWeb.Models;
using System;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;
using System.Web.Http.Description;

namespace DiamondAccountWeb.Controllers
{
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public partial class SellController : ApiController
    {
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Getsell()
        {
            var sellbroker = db.partymsts.OrderBy(z => z.party_name).Where(z => z.party_type == "SELLER").Select(z => z.party_name).ToList();
            sell selldata = new sell();
            // DefaultIfEmpty(0) makes Max return 0 on an empty table, so the first id is 1; a
            // highest s_id of 7 gives 8.
            var selldataid = db.sells.Select(z => z.s_id).DefaultIfEmpty(0).Max();
            if (selldataid == 0)
            {
                selldata.s_id = 1;
            }
            else
            {
                selldata.s_id = selldataid + 1;
            }
            subsell datasub = new subsell();
            // Lots are counted only under the new s_id; with none found the max is 0 and lot_id
            // starts at 1.
            var subsellID = db.subsells.Where(z => z.s_id == selldata.s_id).Select(z=>z.lot_id).DefaultIfEmpty(0).Max();
            if (subsellID == 0)
            {
                datasub.lot_id = 1;
            }
            else
            {
                datasub.lot_id = subsellID + 1;
            }
            // The anonymous object serializes as properties sellbroker, s_id and lot_id.
            return Json(new { sellbroker, selldata.s_id, datasub.lot_id });
        }

        [HttpGet]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Getlist()
        {
            var list = db.sells.Where(z=>z.is_delete==false).ToList();
            return Ok(list);
        }

        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Selectlot(dynamic number)
        {
            string Extra = number.extra;
            string Type = number.type;
            string Artical = number.artical;
            // Rows with sell_lot true are left out as already sold.
            var list = db.subpurchases.Where(z=>z.extra==Extra && z.type==Type && z.artical==Artical && z.sell_lot==false && z.is_delete==false).ToList();
            return Ok(list);
        }
    }
}
