/*
 * Web API controller for party master records and purchase lookups, backed by one Entity Framework
 * context that lives as long as the controller and is released in Dispose. Most actions take a
 * JSON body bound to a dynamic object and read fields from it by name, so a missing or mistyped
 * field fails at runtime, not at compile time. Parties are soft-deleted through the is_delete
 * flag. Getallparty hides flagged rows, while Allparty and the duplicate-name check in Add still
 * see them. Delete refuses a party that any purchase still references by name.
 */
using DiamondAccountWeb.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;
namespace DiamondAccountWeb.Controllers
{
    [EnableCors(origins: "*", headers: "*", methods: "*")]
    public class PartyController : ApiController
    {
        /// <summary>
        /// Shared by every action on this instance; Dispose releases it.
        /// </summary>
        private DiamAccountEntities db = new DiamAccountEntities();
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Getdata(dynamic number)
        {
            // Converting a missing or null set_id_p_id to int throws, and no try/catch here turns
            // that into a 400.
            int id_p_id = number.set_id_p_id;
            // The value is bound as the positional parameter @p0, not spliced into the SQL text.
            List<purchase> list1 = db.purchases.SqlQuery("select * from purchase where p_id=@p0", id_p_id).ToList();
            return Ok(list1);
        }
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Allparty()
        {
            // Returns names of every party, soft-deleted ones included.
            List<string> list = db.partymsts.Select(z => z.party_name).ToList();
            return Ok(list);
        }
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public string getdat([FromHeader] string num)
        {
            return num;
        }
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Getallparty()
        {
            List<partymst> list = db.partymsts.Where(z => z.is_delete == false).ToList();
            return Ok(list);
        }
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Getpartyid()
        {
            partymst lastdataid = new partymst();

            // DefaultIfEmpty(0) makes Max return 0 on an empty table instead of throwing. For ids
            // 3 and 7 the result is 8, and for no rows it is 1.
            int lastid = (from z in db.partymsts select z.party_id).DefaultIfEmpty(0).Max();

            if (lastid == 0)
            {
                lastdataid.party_id = 1;
            }
            else
            {
                lastdataid.party_id = lastid + 1;
            }
            // The returned entity is never added to the context, so nothing is saved and two
            // callers can receive the same id.
            return Ok(lastdataid);
        }
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Add(dynamic number)
        {
            try
            {
                string partyselect = number.party_name;
                // The exact-name match also finds soft-deleted parties, so a deleted name cannot
                // be added again.
                partymst name = db.partymsts.Where(z => z.party_name == partyselect).FirstOrDefault();
                if (name == null)
                {
                    // party_id is not set here.
                    partymst party = new partymst()
                    {
                        party_name = number.party_name,
                        party_type = number.party_type,
                        is_delete = number.is_delete
                    };
                    db.partymsts.Add(party);
                    db.SaveChanges();
                    return Ok("Party Add Successfully");
                }
                else
                {
                    // A duplicate still answers 200, with only the message telling it apart from
                    // success.
                    return Ok(name.party_name + "  name Is Exist");
                }
            }
            catch (Exception ex)
            {
                // Binder errors and save failures both end up here as a 400 carrying the exception
                // text.
                return BadRequest(ex.Message);
            }
        }
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Edit(dynamic number)
        {
            int idedit = number.id;
            // SingleOrDefault throws if two rows share the id, and this action has no catch.
            partymst edit = db.partymsts.Where(z => z.party_id == idedit).SingleOrDefault();
            if (edit != null)
            {
                return Ok(edit);
            }
            return Ok("Not Id Exits");

        }
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Update(dynamic number)
        {
            int partyid = number.party_id;
            partymst party = db.partymsts.Where(z => z.party_id == partyid).FirstOrDefault();
            if (party == null)
            {
                return Ok("Party Not Exits");
            }
            // Reassigns the id that was just looked up. is_delete is left untouched, so
            // soft-deleted parties can still be updated.
            party.party_id = number.party_id;
            party.party_name = number.party_name;
            party.party_type = number.party_type;

            // Marking the whole entity Modified makes the save write every mapped column.
            db.Entry(party).State = System.Data.Entity.EntityState.Modified;
            db.SaveChanges();
            return Ok("Record Upadte");

        }
        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Delete(dynamic number)
        {
            try
            {
                int iddelete = number.delete_data_id;
                partymst name = db.partymsts.Where(z => z.party_id == iddelete).FirstOrDefault();
                purchase check = null;
                if (name != null)
                {
                    string usedname = name.party_name;
                    // Usage is checked by matching party_name text in purchases, not by id, so a
                    // rename breaks the link.
                    check = db.purchases.Where(z => z.party_name == usedname).FirstOrDefault();
                }
                if (check == null)
                {
                    if (name != null)
                    {

                        // Soft delete: the row stays in the table with its flag set.
                        name.is_delete = true;
                        db.Entry(name).State = System.Data.Entity.EntityState.Modified;
                        db.SaveChanges();
                        return Ok("Record Delete SuccesfullY");
                    }
                    else
                    {
                        return Ok("Party Not Exits");
                    }

                }
                else
                {
                    return Ok("Party In Use");
                }
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }
        [HttpGet]
        public IHttpActionResult Gettoken()
        {
            // A fresh random GUID on every call, returned to the caller and not stored.
            var token = Guid.NewGuid();

            return Ok(token.ToString());
        }

        protected override void Dispose(bool disposing)
        {
            // Only a managed dispose releases the context.
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
