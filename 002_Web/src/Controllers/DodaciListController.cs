/*
 * An MVC controller for delivery notes (DodaciList) in a warehouse. It creates, edits,
 * soft-deletes and shows notes, and edits single products on them. Every product on a note is tied
 * to a stock card (Karta), found by scanning all cards for the one whose product list holds the
 * product's Id. Before a change is saved, the JeKorektni… helpers are consulted; if any item
 * fails, nothing is saved. Invoices are uploaded as files on a note; the note's id is taken from
 * the referring page's query string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Web.Models.DodaciList;
using AutomatizovanySklad.Core.Entity;
using System.IO;
using System.Web.Script.Serialization;
using System.Data.Entity;
using WebGrease.Css.Extensions;
using System.Data;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using Web.Models.Karta.Produkt;
using Web.Models.Karta;

namespace Web.Controllers
{
    /// <summary>
    /// Both this class filter and any action-level Authorize must pass. Actions marked Roles =
    /// "Skladnici" are therefore open only to that role, and the rest also admit Vedouci.
    /// </summary>
    [Authorize(Roles = "Vedouci,Skladnici")]
    public class DodaciListController : BaseController
    {

        public ActionResult Index()
        {
            DodaciListListModel model = new DodaciListListModel();

            // Only active notes are listed, so notes soft-deleted by Smazat disappear here.
            // Include loads each note's Subjekt in the same query for the mapping.
            databaze.DodaciListy.Where(d => d.JeAktivni).Include(d => d.Subjekt).ForEach(l => model.DodaciListy.Add(EntitaToDodaciList(l)));

            model.Title = "Seznam dodacích listů";
            
            return View(model);
        }

        [Authorize(Roles = "Skladnici")]
        public ActionResult Vytvor()
        {
            DodaciListModel dodaciListModel = new DodaciListModel();

            dodaciListModel.Title = "Vytvoření dodacího listu";
            // The form starts with one empty record. Its dropdown offers only active cards, and
            // the view can add more records.
            dodaciListModel.Zaznamy.Add(new DodaciListZaznamModel()
            {
                VybranaKarta = databaze.Karty.Where(k => k.JeAktivni).Select(x => new SelectListItem { Value = x.Id.ToString(), Text = x.Nazev })
            });
            dodaciListModel.VybranySubjekt = databaze.Subjekty.Where(s => s.JeAktivni).Select(x => new SelectListItem { Value = x.Id.ToString(), Text = x.Jmeno });

            return View(dodaciListModel); 
        }

        [Authorize(Roles = "Skladnici")]
        public ActionResult Editovat (int id)
        {
            // First throws if no note has this id.
            var dodaciList = databaze.DodaciListy.First(k => k.Id == id);
            var model = EntitaToDodaciListEdit(dodaciList);

            model.VybranySubjekt = databaze.Subjekty.Where(s => s.JeAktivni).Select(x => new SelectListItem { Value = x.Id.ToString(), Text = x.Jmeno });
            model.VybranySubjektId = dodaciList.Subjekt.Id;

            model.Title = "Editace dodacího listu";
            // For each record, every card is scanned for one containing the record's product; if
            // several match, the last one wins. KartaId stays 0 when no card holds the product,
            // and then the card name is left unset.
            model.Zaznamy.ForEach(z =>
            {
                databaze.Karty.ForEach(k =>
                {
                    if(k.SeznamProduktu.Any(p => p.Id == z.ProduktModel.Id))
                    {
                        z.ProduktModel.KartaId = k.Id;
                    }
                });
                if (z.ProduktModel.KartaId != 0) z.ProduktModel.KartaNazev = databaze.Karty.FirstOrDefault(k => k.Id == z.ProduktModel.KartaId).Nazev;
            });

            return View(model);
        }

        [HttpPost]
        [Authorize(Roles = "Skladnici")]
        public ActionResult Editovat(DodaciListEditModel dodaciListModel)
        {
            if(ModelState.IsValid)
            {
                bool pravda = true;

                var listProdkutu = new List<Produkt>();
                // The tracked entity is loaded so that its product list and Subjekt can be reused
                // below. Only header fields from the form are applied on top of it.
                var puvodniProdukty = databaze.DodaciListy.First(k => k.Id == dodaciListModel.Id);//plné seznamy seznamující Subjekt a produkty (nadále jen PSSaP)
                var model = EntitaToDodaciListEdit(puvodniProdukty);//tento není plný => PSSaP
                // The posted records are replaced by those rebuilt from the stored note. Product
                // data therefore comes from the database, and the form supplies only the note's
                // transaction type and header.
                dodaciListModel.Zaznamy = model.Zaznamy;//přesuneme karty do dodacíListEditModelu
                
                dodaciListModel.Zaznamy.ForEach(z =>
                {
                    databaze.Karty.ForEach(k =>
                    {
                        if (k.SeznamProduktu.Any(p => p.Id == z.ProduktModel.Id))
                        {
                            z.ProduktModel.KartaId = k.Id;
                        }
                    });
                });

                // Each product takes the note's transaction type. The stock check runs only when
                // that type differs from the stored one, e.g. a Prijem note switched to Vydej.
                // Once pravda is false it stays false, so every later record is skipped too.
                dodaciListModel.Zaznamy.ForEach(l =>
                {
                    var karta = databaze.Karty.First(z => z.Id == l.ProduktModel.KartaId);
                    var produkt = ProduktToEntita(l.ProduktModel);

                    if (dodaciListModel.TypTransakce == TypTransakce.Prijem)
                        produkt.TypTransakce = TypTransakce.Prijem;
                    else
                        produkt.TypTransakce = TypTransakce.Vydej;

                    // This reads the product's type as currently stored, before the new value is
                    // written.
                    var typTransakce = databaze.Produkty.FirstOrDefault(p => p.Id == produkt.Id).TypTransakce;

                    if (produkt.TypTransakce != typTransakce) {
                        if (!JeKorektniEditovaniProduktu(produkt, karta))
                        {
                            pravda = false;
                        }
                    }                   
                    if(pravda)
                    {
                        listProdkutu.Add(produkt);

                        databaze.Produkty.AddOrUpdate(produkt);

                        ZkontrolujStavZboziAUpozorni(karta);
                    }
                });

                // The redirect returns before SaveChanges in this action, so the note itself is
                // not written when any product failed.
                if (!pravda)
                {
                    Danger("Produkt není na skladě nebo byl přesáhnut maximální skladový prostor. Nebylo jej tedy možné uložit!", true);
                    return RedirectToAction("Detail", "DodaciList", new { id = dodaciListModel.Id });
                }
                
                var dodaciList = DodaciListEditToEntita(dodaciListModel);
                // The form's subject is set on the tracked entity, and the stored product list is
                // kept on the entity being saved.
                puvodniProdukty.Subjekt = dodaciList.Subjekt;
                dodaciList.SeznamProduktu = puvodniProdukty.SeznamProduktu;
                dodaciList = PridejDatumZmeny<DodaciList>(dodaciList);
                dodaciList.JeAktivni = true;

                databaze.DodaciListy.AddOrUpdate(dodaciList);
                databaze.SaveChanges();

                Success("Dodací list byl úspěšně editován.", true);
            }

            return RedirectToAction("Index", "DodaciList");
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize(Roles = "Skladnici")]
        public ActionResult Smazat(int id)
        {
            var dodaciList = databaze.DodaciListy.FirstOrDefault(z => z.Id == id);
            bool jeOdebraniKorektni = true;

            DodaciListEditModel model = EntitaToDodaciListEdit(dodaciList);
            Karta karta = new Karta();

            // All products are checked before any is removed, so a single failing product blocks
            // the whole deletion. karta keeps its previous value when no card contains the current
            // product.
            dodaciList.SeznamProduktu.ForEach(p =>
            {
                databaze.Karty.ForEach(k => { if (k.SeznamProduktu.Any(s => s.Id == p.Id))
                    {
                        karta = k;
                    }
                });


                if (!JeKorektniOdebiraniProduktu(p, karta))
                {
                    jeOdebraniKorektni = false;
                }
            });

            if (!jeOdebraniKorektni)
            {
                Warning("Nemůžeš smazat dodací list, sklad nemůže jít do mínusu nebo přes maximum! ", false); //pokud nemůže smazat v podstatě systém padá na pytel

                return RedirectToAction("Index", "DodaciList");
            }

            // The products are copied first because removing them from the set can change
            // dodaciList.SeznamProduktu through relationship fix-up. Removing them while iterating
            // that collection directly would modify it during enumeration.
            var seznamProduktu = new List<Produkt>();
            dodaciList.SeznamProduktu.ForEach(p => seznamProduktu.Add(p));

            foreach (var p in seznamProduktu)
            {
                databaze.Produkty.Remove(p);
            }

            // The note itself is kept and only marked inactive, while its products are deleted.
            dodaciList.JeAktivni = false;

            databaze.DodaciListy.AddOrUpdate(dodaciList);

            databaze.SaveChanges();

            Success("Dodací list byl úspěšně smazán.", true);

            return RedirectToAction("Index", "DodaciList");
        }

        [HttpPost]
        [Authorize(Roles = "Skladnici")]
        public ActionResult UlozDodaciList(DodaciListModel model)
        {
            // The non-short-circuit & evaluates both sides; at least one record is required. The
            // result is JSON with a Status of provedeno, nedostatek, neplatnyNazev or chyba. Every
            // status except provedeno echoes the posted model back so the form can be refilled.
            if (ModelState.IsValid & model.Zaznamy.Count > 0)
            {
                // The uniqueness check uses the code as posted, inactive notes included. The code
                // is lowercased only afterwards for storage.
                if (!databaze.DodaciListy.Any(x => x.KodDodacihoListu == model.KodDodacihoListu))
                {
                    bool jePridaniKorektni = true;

                    model.KodDodacihoListu = model.KodDodacihoListu.ToLower();
                    DodaciList dodaciList = DodaciListToEntita(model);
                    dodaciList = PridejDatumVytvoreni<DodaciList>(dodaciList);

                    // Every record is checked even after a failure, because the loop only clears
                    // the flag. Card changes are staged with AddOrUpdate but reach the database
                    // only through the SaveChanges below, which runs when all records pass.
                    model.Zaznamy.ForEach(z =>
                    {
                        Karta karta = databaze.Karty.First(k => k.Id == z.VybranaKartaId);
                        Produkt produkt = ProduktToEntita(z.ProduktModel);
                        produkt = PridejDatumVytvoreni<Produkt>(produkt);

                        if (JeKorektniPridavaniProduktu(produkt, karta, model.TypTransakce))
                        {
                            // The stock warning is checked before the new product is added to the
                            // card.
                            ZkontrolujStavZboziAUpozorni(karta);

                            karta.SeznamProduktu.Add(produkt);
                            dodaciList.SeznamProduktu.Add(produkt);

                            databaze.Karty.AddOrUpdate(karta);
                        }
                        else
                        {
                            jePridaniKorektni = false;
                        }
                    });

                    if (jePridaniKorektni)
                    {
                        dodaciList.JeAktivni = true;
                        databaze.DodaciListy.Add(dodaciList);

                        databaze.SaveChanges();

                        Success("Vytváření Příjemky / Výdejky uloženo!", true);

                        return Json(new
                        {
                            Url = Url.Action("Detail", "DodaciList", new { id = dodaciList.Id }),
                            Status = "provedeno"
                        });
                    }

                    else return Json(new
                    {
                        Url = Url.Action("Vytvor", "DodaciList"),
                        Status = "nedostatek",
                        Model = model
                    });

                }
                else return Json(new
                {
                    Url = Url.Action("Vytvor", "DodaciList"),
                    Status = "neplatnyNazev",
                    Model = model
                });

            }
            else return Json(new
            {
                Url = Url.Action("Vytvor", "DodaciList"),
                Status = "chyba",
                Model = model
            });
        }

        /// <summary>
        /// This shows the same data as the edit form, loaded in the same way, including the card
        /// lookup for each record.
        /// </summary>
        public ActionResult Detail(int id)
        {
            var dodaciList = databaze.DodaciListy.First(k => k.Id == id);
            var model = EntitaToDodaciListEdit(dodaciList);

            model.VybranySubjekt = databaze.Subjekty.Where(s => s.JeAktivni).Select(x => new SelectListItem { Value = x.Id.ToString(), Text = x.Jmeno });
            model.VybranySubjektId = dodaciList.Subjekt.Id;

            model.Title = "Editace dodacího listu";
            model.Zaznamy.ForEach(z =>
            {
                databaze.Karty.ForEach(k =>
                {
                    if (k.SeznamProduktu.Any(p => p.Id == z.ProduktModel.Id))
                    {
                        z.ProduktModel.KartaId = k.Id;
                    }
                });
                if (z.ProduktModel.KartaId != 0) z.ProduktModel.KartaNazev = databaze.Karty.FirstOrDefault(k => k.Id == z.ProduktModel.KartaId).Nazev;
            });

            return View(model);
        }

        public ActionResult SaveUploadedFile()
        {
            bool isSavedSuccessfully = true;
            string fName = "";
            try
            {
                // The note id is the text after the first '=' in the referrer's query. For
                // example, "?id=15" gives posIndex 3 and length (6-1)-3 = 2, so Substring(4, 2) is
                // "15". A missing referrer throws here and is reported through the catch.
                string urlReferer = Request.UrlReferrer.Query;
                int posIndex = urlReferer.IndexOf("=");
                int lenght = (urlReferer.Length - 1) - posIndex;
                string idSubstring = urlReferer.Substring(posIndex + 1, lenght);
                
                int dodaciListId;
                bool success =  Int32.TryParse(idSubstring, out dodaciListId);

                if (success)
                {
                    // Each posted file becomes a Soubor on the note, and SaveChanges runs once per
                    // file. The success message carries the name of the last file handled.
                    foreach (string fileName in Request.Files)
                    {
                        HttpPostedFileBase file = Request.Files[fileName];
                        fName = file.FileName;
                        if (file != null && file.ContentLength > 0)
                        {

                            if (file != null && file.ContentLength > 0)
                            {

                                var souborEnitita = new Soubor();
                                {
                                    // GetFileName keeps only the name part, dropping any
                                    // client-side path.
                                    souborEnitita.NazevSouboru = System.IO.Path.GetFileName(file.FileName);
                                    souborEnitita.TypSouboru = file.ContentType;
                                }
                                using (var reader = new System.IO.BinaryReader(file.InputStream))
                                {
                                    // The whole upload is read into memory as the stored content.
                                    souborEnitita.Obsah = reader.ReadBytes(file.ContentLength);
                                }
                                var dodaciList = databaze.DodaciListy.First( d => d.Id == dodaciListId);
                                dodaciList.Soubory.Add(souborEnitita);

                                databaze.SaveChanges();
                            }
                        }

                    }
                }
                else isSavedSuccessfully = false;
            }
            catch (Exception)
            {
                isSavedSuccessfully = false;
            }

            if (isSavedSuccessfully)
            {
                return Json(new
                {
                    Message = fName
                });
            }
            else
            {
                return Json(new
                {
                    Message = "Error in saving file"
                });
            }
        }

        public ActionResult PridatFaktury (int idListu)
        {
            var model = EntitaToDodaciList(databaze.DodaciListy.First(d => d.Id == idListu));
            
            return View("Dropzone", model);
        }

        public ActionResult NactiFaktury(int id)
        {
            var model = EntitaToDodaciList(databaze.DodaciListy.First(d => d.Id == id));
            var soubory = model.Soubory;

            var serializer = new JavaScriptSerializer();
            // The serializer's default JSON length limit is raised to the maximum int, so large
            // file lists are not rejected when serialized.
            serializer.MaxJsonLength = int.MaxValue;

            return new ContentResult { Content = serializer.Serialize(soubory), ContentType = "application/json" };
        }

        public ActionResult StahnoutFakturu(int id)
        {
            var soubor = databaze.Soubory.First(s => s.Id == id);

            // Passing a download name makes the response an attachment with the stored name and
            // content type.
            return File(soubor.Obsah, soubor.TypSouboru, soubor.NazevSouboru);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult VymazatFakturu(int id)
        {
            // This uses the same query parsing as SaveUploadedFile, but a missing referrer becomes
            // "". Then IndexOf is -1 and the length is 0, so the id text is empty, TryParse fails
            // and the user is sent to Index.
            string urlReferer = Request.UrlReferrer?.Query ?? "";
            int posIndex = urlReferer.IndexOf("=");
            int lenght = (urlReferer.Length - 1) - posIndex;
            string idSubstring = urlReferer.Substring(posIndex + 1, lenght);

            int dodaciListId;
            bool success = Int32.TryParse(idSubstring, out dodaciListId);

            if (success)
            {
                // The file is removed only if it belongs to the note named in the referrer; an id
                // from another note is ignored.
                var soubor = databaze.DodaciListy.First(d => d.Id == dodaciListId).Soubory.FirstOrDefault(s => s.Id == id);

                if (soubor != null) databaze.Soubory.Remove(soubor);
                databaze.SaveChanges();
            }
            else return RedirectToAction("Index");

            // The route value IdListu binds to PridatFaktury's idListu parameter, because MVC
            // matches names without regard to case.
            return RedirectToAction("PridatFaktury", new { IdListu = dodaciListId });
        }

        /// <summary>
        /// The result feeds remote validation, where true means the code is free. The note being
        /// edited is excluded by id, so keeping its own code is allowed. AllowGet is needed because
        /// MVC blocks JSON answers to GET by default.
        /// </summary>
        public JsonResult ExistujeDodaciListEditace(string kodDodacihoListu, int id)
        {
            return Json(!databaze.DodaciListy.Where(x => x.Id != id)
                .Any(x => x.KodDodacihoListu == kodDodacihoListu), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// When creating, every stored note counts, inactive ones included, which matches the check
        /// in UlozDodaciList.
        /// </summary>
        public JsonResult ExistujeDodaciListVytvor(string kodDodacihoListu)
        {
            return Json(!databaze.DodaciListy.Any(x => x.KodDodacihoListu == kodDodacihoListu), JsonRequestBehavior.AllowGet);
        }

        #region EditaceProduktu

        [Authorize(Roles = "Skladnici")]
        public ActionResult EditovatProdukt(int idKarty, int idProduktu)
        {
            var model = new ProduktModel();
            model = EntitaToProdukt(databaze.Produkty.First(z => z.Id == idProduktu));
            // The card id comes from the caller, not from a lookup. The POST action uses it both
            // for the stock check and for the redirect target.
            model.KartaId = idKarty;
            model.Title = "Přidej produkt";

            // The view lives in a Produkt subfolder, so its full path is given.
            return View("~/Views/DodaciList/Produkt/Editovat.cshtml", model);
        }

        [HttpPost]
        [Authorize(Roles = "Skladnici")]
        public ActionResult EditovatProdukt(ProduktModel produktModel)
        {
            if (ModelState.IsValid)
            {
                var karta = databaze.Karty.First(z => z.Id == produktModel.KartaId);
                var produkt = ProduktToEntita(produktModel);

                // As in Editovat, the stock check runs only when the posted transaction type
                // differs from the stored one.
                var typTransakce = databaze.Produkty.FirstOrDefault(p => p.Id == produkt.Id).TypTransakce;

                if (produkt.TypTransakce != typTransakce)
                {
                    if (!JeKorektniEditovaniProduktu(produkt, karta))
                    {
                        Danger("Produkt není na skladě nebo byl přesáhnut maximální skladový prostor. Nebylo jej tedy možné uložit!", true);

                        return RedirectToAction("Detail", "Karta", new { id = produktModel.KartaId });
                    }
                }

                ZkontrolujStavZboziAUpozorni(karta);

                produkt = PridejDatumZmeny<Produkt>(produkt);

                databaze.Produkty.AddOrUpdate(produkt);

                databaze.SaveChanges();

                Success("Produkt byl úspěšně editován.", true);
            }

            // Invalid model state also ends at the card detail, with nothing saved and no message.
            return RedirectToAction("Detail", "Karta", new { id = produktModel.KartaId });
        }


        #endregion

    }
}
