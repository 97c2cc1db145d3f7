using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Cors;






namespace DiamondAccountWeb.Controllers
{
    public class PayrecController : ApiController
    {
        DiamAccountEntities db = new DiamAccountEntities();

        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Getinvoiceist(dynamic number)
        {
            try
            {
                String Extra = number.extra;
                String Type = number.type;
                String Artical = number.artical;
                String k = number.transition;
                String Party = number.party_name;
                String o = number.out_zero;
                if (k == "buy")
                {
                    if (o == "F")
                    {
                        List<purchase> pbno = db.purchases.Where(z => z.extra == Extra && z.type == Type && z.artical == Artical && z.party_name == Party && z.outstanding_amount > 0 && z.is_delete == false).ToList();
                        if (pbno != null)
                        {
                            return Ok(pbno);
                        }
                    }
                    else
                    {
                        List<purchase> pbYes = db.purchases.Where(z => z.extra == Extra && z.type == Type && z.artical == Artical && z.party_name == Party && z.outstanding_amount == 0 && z.is_delete == false).ToList();
                        if (pbYes != null)
                        {
                            return Ok(pbYes);
                        }
                    }
                }
                if (k == "sell")
                {
                    if (o == "F")
                    {
                        List<sell> sbno = db.sells.Where(z => z.extra == Extra && z.type == Type && z.artical == Artical && z.party_name == Party && z.outstanding_amount > 0 && z.is_delete == false).ToList();
                        if (sbno != null)
                        {
                            return Ok(sbno);
                        }
                    }
                    else
                    {
                        List<sell> sbYes = db.sells.Where(z => z.extra == Extra && z.type == Type && z.artical == Artical && z.party_name == Party && z.outstanding_amount == 0 && z.is_delete == false).ToList();
                        if (sbYes != null)
                        {
                            return Ok(sbYes);
                        }
                    }
                }
                return Ok();
            }

            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }

        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Getselectedinvoice(dynamic number)
        {
            int id = number.p_s_id;
            List<paymentreceive_> selectedinvoicelist = db.paymentreceive_.Where(z => z.p_s_id == id).ToList();
            return Ok(selectedinvoicelist);
        }

        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Add(dynamic number)
        {
            paymentreceive_ p1 = new paymentreceive_();
            p1.extra = number.extra;
            p1.type = number.type;
            p1.artical = number.artical;
            p1.transctiontype = number.transctiontype;
            p1.partyname = number.partyname;
            p1.p_s_id = number.p_s_id;
            p1.tdate = number.tdate;
            p1.bankname = number.bankname;
            p1.amount = number.amount;
            p1.carat = number.carat;
            p1.invoice_amount = number.invoice_amount;
            p1.tmode = number.tmode;
            db.paymentreceive_.Add(p1);
            if (number.tmode == "sell")
            {
                var newsell = number.outstandingamount;
                int pset = number.p_s_id;
                sell pref = db.sells.Where(z => z.s_id == pset).FirstOrDefault();
                pref.outstanding_amount = number.outstandingamount;
                db.Entry(pref).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                int checkpid = number.p_s_id;
                int totalid = checkpid;
                double total = db.paymentreceive_.Where(z => z.p_s_id == totalid && z.tmode == "sell").Select(z => z.amount).DefaultIfEmpty(0).Sum();
                sell tbsell = db.sells.Where(z => z.s_id == totalid).FirstOrDefault();
                tbsell.receive_amount = total;
                db.Entry(tbsell).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                tradinguchina tradingobj = new tradinguchina();
                subsell checkp_id = db.subsells.Where(z => z.s_id == totalid).FirstOrDefault();
                purchase pbno = checkp_id == null ? null : db.purchases.Where(z => z.p_id == checkp_id.p_id).FirstOrDefault();
                double sellDifferntAmount = db.sells.Where(z => z.s_id == totalid).Select(z => z.sell_differnt_amount).FirstOrDefault();
                if (number.outstandingamount <= 3000 && checkp_id != null)
                {
                    if (number.type == "t" && sellDifferntAmount < 0)
                    {
                        tradingobj.buypartyname = pbno.party_name;
                        tradingobj.invoice_no = pbno.invoice_no;
                        tradingobj.artical = pbno.artical;
                        tradingobj.invoice_date = pbno.invoice_date;
                        tradingobj.s_id = checkp_id.s_id;
                        tradingobj.sell_differnt_amount = sellDifferntAmount;
                        tradingobj.outstandingamount = sellDifferntAmount;
                        tradingobj.p_id = pbno.p_id;
                        tradingobj.payamount = -(sellDifferntAmount);
                        tradingobj.recamount = 0;
                        tradingobj.transactiontype = "Payment";
                        db.tradinguchinas.Add(tradingobj);
                        db.SaveChanges();
                    }

                    if (number.type == "t" && sellDifferntAmount > 0)
                    {
                        tradingobj.buypartyname = pbno.party_name;
                        tradingobj.invoice_no = pbno.invoice_no;
                        tradingobj.artical = pbno.artical;
                        tradingobj.invoice_date = pbno.invoice_date;
                        tradingobj.s_id = checkp_id.s_id;
                        tradingobj.sell_differnt_amount = sellDifferntAmount;
                        tradingobj.outstandingamount = sellDifferntAmount;
                        tradingobj.p_id = pbno.p_id;
                        tradingobj.payamount = 0;
                        tradingobj.recamount = sellDifferntAmount;
                        tradingobj.transactiontype = "Receive";
                        db.tradinguchinas.Add(tradingobj);
                        db.SaveChanges();
                    }


                    if (number.type == "r")
                    {
                        viauchina viaobj11 = new viauchina();
                        viauchina viaobj21 = new viauchina();
                        viauchina viaobj31 = new viauchina();
                        viauchina viaobj41 = new viauchina();
                        if (number.vai_1_amount > 0)
                        {
                            viaobj11.partyname = number.partyname;
                            viaobj11.invoice_no = pbno.invoice_no;
                            viaobj11.artical = pbno.artical;
                            viaobj11.invoice_date = pbno.invoice_date;
                            viaobj11.s_id = checkp_id.s_id;
                            viaobj11.sell_differnt_amount = sellDifferntAmount;
                            viaobj11.outstandingamount = number.vai_1_amount;
                            viaobj11.vaipartyname = number.vai_1;
                            viaobj11.viaamount = number.vai_1_amount;
                            viaobj11.payamount = number.vai_1_amount;
                            viaobj11.recamount = 0;
                            viaobj11.transactiontype = "Payment";
                            db.viauchinas.Add(viaobj11);
                            db.SaveChanges();
                        }
                        if (number.vai_2_amount > 0)
                        {
                            viaobj21.partyname = number.partyname;
                            viaobj21.invoice_no = pbno.invoice_no;
                            viaobj21.artical = pbno.artical;
                            viaobj21.invoice_date = pbno.invoice_date;
                            viaobj21.s_id = checkp_id.s_id;
                            viaobj21.sell_differnt_amount = sellDifferntAmount;
                            viaobj21.outstandingamount = number.vai_2_amount;
                            viaobj21.vaipartyname = number.vai_2;
                            viaobj21.viaamount = number.vai_2_amount;
                            viaobj21.payamount = number.vai_2_amount;
                            viaobj21.recamount = 0;
                            viaobj21.transactiontype = "Payment";
                            db.viauchinas.Add(viaobj21);
                            db.SaveChanges();
                        }
                        if (number.vai_3_amount > 0)
                        {
                            viaobj31.partyname = number.partyname;
                            viaobj31.invoice_no = pbno.invoice_no;
                            viaobj31.artical = pbno.artical;
                            viaobj31.invoice_date = pbno.invoice_date;
                            viaobj31.s_id = checkp_id.s_id;
                            viaobj31.sell_differnt_amount = sellDifferntAmount;
                            viaobj31.outstandingamount = number.vai_3_amount;
                            viaobj31.vaipartyname = number.vai_3;
                            viaobj31.viaamount = number.vai_3_amount;
                            viaobj31.payamount = number.vai_3_amount;
                            viaobj31.recamount = 0;
                            viaobj31.transactiontype = "Payment";
                            db.viauchinas.Add(viaobj31);
                            db.SaveChanges();
                        }
                        if (number.vai_4_amount > 0)
                        {
                            viaobj41.partyname = number.partyname;
                            viaobj41.invoice_no = pbno.invoice_no;
                            viaobj41.artical = pbno.artical;
                            viaobj41.invoice_date = pbno.invoice_date;
                            viaobj41.s_id = checkp_id.s_id;
                            viaobj41.sell_differnt_amount = sellDifferntAmount;
                            viaobj41.outstandingamount = number.vai_4_amount;
                            viaobj41.vaipartyname = number.vai_4;
                            viaobj41.viaamount = number.vai_4_amount;
                            viaobj41.payamount = number.vai_4_amount;
                            viaobj41.recamount = 0;
                            viaobj41.transactiontype = "Payment";
                            db.viauchinas.Add(viaobj41);
                            db.SaveChanges();
                        }

                        if (sellDifferntAmount > 0)
                        {
                            viauchina viaobj = new viauchina();
                            viaobj.partyname = number.partyname;
                            viaobj.invoice_no = pbno.invoice_no;
                            viaobj.artical = pbno.artical;
                            viaobj.invoice_date = pbno.invoice_date;
                            viaobj.s_id = checkp_id.s_id;
                            viaobj.sell_differnt_amount = sellDifferntAmount;
                            viaobj.outstandingamount = sellDifferntAmount;
                            viaobj.viaamount = 0;
                            viaobj.vaipartyname = "0";
                            viaobj.payamount = sellDifferntAmount;
                            viaobj.recamount = 0;
                            viaobj.transactiontype = "Payment";
                            db.viauchinas.Add(viaobj);
                            db.SaveChanges();
                        }
                        if (sellDifferntAmount < 0)
                        {
                            viauchina viaobj = new viauchina();
                            viaobj.partyname = number.partyname;
                            viaobj.invoice_no = pbno.invoice_no;
                            viaobj.artical = pbno.artical;
                            viaobj.invoice_date = pbno.invoice_date;
                            viaobj.s_id = checkp_id.s_id;
                            viaobj.sell_differnt_amount = sellDifferntAmount;
                            viaobj.outstandingamount = sellDifferntAmount;
                            viaobj.viaamount = 0;
                            viaobj.vaipartyname = "0";
                            viaobj.payamount = 0;
                            viaobj.recamount = sellDifferntAmount;
                            viaobj.transactiontype = "Receive";
                            db.viauchinas.Add(viaobj);
                            db.SaveChanges();
                        }
                    }


                }
            }

            if (number.tmode == "buy")
            {
                int psetp = number.p_s_id;
                purchase prefp = db.purchases.Where(z => z.p_id == psetp).FirstOrDefault();
                prefp.outstanding_amount = number.outstandingamount;
                db.Entry(prefp).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
                int checkpid = number.p_s_id;
                int totalid = checkpid;
                double total = db.paymentreceive_.Where(z => z.p_s_id == totalid && z.tmode == "buy").Select(z => z.amount).DefaultIfEmpty(0).Sum();
                purchase tbp = db.purchases.Where(z => z.p_id == totalid).FirstOrDefault();
                tbp.receive_amount = total;
                db.Entry(tbp).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
            }
            db.SaveChanges();
            return Ok("Record save");
        }

        [HttpPost]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Delete(dynamic number)
        {
            int id = number.delete_data_id;
            int recId = number.record_id;
            paymentreceive_ rec = db.paymentreceive_.Where(z => z.p_s_id == id && z.id == recId).FirstOrDefault();
            paymentreceive_ p2 = db.paymentreceive_.Where(z => z.id == recId).FirstOrDefault();
            db.Entry(p2).State = System.Data.Entity.EntityState.Deleted;
            db.SaveChanges();

            //Start update the outstanding calculation when detete
            if (rec.tmode == "buy")
            {
                purchase tb = db.purchases.Where(z => z.p_id == id).FirstOrDefault();
                double total = db.paymentreceive_.Where(z => z.p_s_id == id && z.tmode == "buy").Select(z => z.amount).DefaultIfEmpty(0).Sum();
                tb.receive_amount = total;
                tb.outstanding_amount = tb.final_amount - total;
                db.Entry(tb).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
            }
            if (rec.tmode == "sell")
            {
                sell tb = db.sells.Where(z => z.s_id == id).FirstOrDefault();
                double total = db.paymentreceive_.Where(z => z.p_s_id == id && z.tmode == "sell").Select(z => z.amount).DefaultIfEmpty(0).Sum();
                tb.receive_amount = total;
                tb.outstanding_amount = tb.final_amount - total;
                db.Entry(tb).State = System.Data.Entity.EntityState.Modified;
                db.SaveChanges();
            }
            //End update the outstanding calculation when detete
            return Ok("Record Delete");
        }

        [HttpGet]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult dateshow()
        {
            DateTime? k = db.purchases.Where(z => z.p_id == 1).Select(z => z.due_date).FirstOrDefault();
            DateTime ret = (DateTime)k;
            DateTime jk = ret.Date;
            DateTime today = DateTime.Today.Date;
            int sd = (int)(jk - today).TotalDays;
            return Ok(sd);
        }

        [HttpGet]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult Detaildata()
        {
            List<paymentreceive_> detaillist = db.paymentreceive_.ToList();
            return Ok(detaillist);
        }

        [HttpGet]
        [DiamondAccountWeb.Authorize]
        [EnableCors(origins: "*", headers: "*", methods: "*")]
        public IHttpActionResult alldelete()
        {
            List<paymentreceive_> deletelist = db.paymentreceive_.ToList();
            foreach (var item in deletelist)
            {
                db.Entry(item).State = System.Data.Entity.EntityState.Deleted;
                db.SaveChanges();
            }
            return Ok();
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
