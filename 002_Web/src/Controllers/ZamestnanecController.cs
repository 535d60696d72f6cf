/*
 * Manages employee records: listing active employees, creating, editing, soft-deactivating,
 * showing details, and letting a signed-in user view their own record and set a new password. Each
 * action reads or writes the Zamestnanci set on the inherited databaze context and converts
 * between entities and view models through inherited mapping helpers. An employee row is tied to
 * an ASP.NET Identity account only by email, so edits and deactivation look up the Identity user
 * by the stored email and rename or delete it. Two JSON actions report whether an email is free
 * among active employees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using AutomatizovanySklad.Core.Entity;
using Microsoft.AspNet.Identity;
using System.Data.Entity.Migrations;
using Web.Models;

namespace Web.Controllers
{
    public class ZamestnanecController : BaseController
    {
        [Authorize(Roles = "Vedouci")]
        public ActionResult Index()
        {
            // Deactivated employees stay in the table with JeAktivni false, so the list filters
            // them out instead of relying on deletion.
            var vsichni = databaze.Zamestnanci.Where(z => z.JeAktivni).ToList();
            var model = new Models.Zamestnanec.ZamestnanecListModel();
            model.Zamestnanci = new List<Models.Zamestnanec.ZamestnanecModel>();
            foreach (var z in vsichni)
            {
                model.Zamestnanci.Add(EntitaToZamestnanec(z));
            }
            model.Title = "Seznam zaměstnanců";
            return View(model);
        }


        [Authorize(Roles = "Vedouci")]
        public ActionResult Vytvor()
        {
            var model = new Models.Zamestnanec.ZamestnanecModel();
            model.Title = "Vytvoř zaměstnance";
            return View(model);
        }

        [Authorize(Roles = "Vedouci")]
        [HttpPost]
        public ActionResult Vytvor(Models.Zamestnanec.ZamestnanecModel zamestnanecModel)
        {
            // On an invalid model nothing is saved and the user is sent back to the list with no
            // message.
            if (ModelState.IsValid)
            {
                Zamestnanec zamestnanec = ZamestnanecToEntita(zamestnanecModel);
                // New records start active; ExistujeEmailVytvoreni checks only active rows, so an
                // email held by a deactivated employee can be reused.
                zamestnanec.JeAktivni = true;
                zamestnanec = PridejDatumVytvoreni(zamestnanec);
                databaze.Zamestnanci.Add(zamestnanec);
                databaze.SaveChanges();
                Success("Zaměstnanec byl úspěšně vytvořen.", true);
            }
            return RedirectToAction("Index", "Zamestnanec");
        }

        [Authorize(Roles = "Vedouci")]
        public ActionResult Editovat(int id)
        {
            // First throws when no employee has this id, so an unknown id ends the request with an
            // exception rather than a not-found result.
            Zamestnanec zamestnanec = databaze.Zamestnanci.First(z => z.Id == id);
         
            var model = EntitaToZamestnanecEdit(zamestnanec);
            model.Title = "Editovat zaměstnance";
            return View(model);
        }


        [HttpPost]
        [Authorize(Roles = "Vedouci")]
        public ActionResult Editovat(Models.Zamestnanec.ZamestnanecEditModel zamestnanecModel)
        {
            if (ModelState.IsValid)
            {
                // The stored row is loaded so that its old email and type can be compared with the
                // submitted values.
                Zamestnanec zamestnanecZdatabaze = databaze.Zamestnanci.First(z => z.Id == zamestnanecModel.Id);
                Zamestnanec zamestnanecZModelu = ZamestnanecEditToEntita(zamestnanecModel);
                // Captured before AddOrUpdate, because the branches below need the type as it was
                // before this edit.
                var typZamestnaneceEditu = zamestnanecZdatabaze.TypZamestnance;
                // The type is applied only when it differs and the stored employee has an email,
                // since the email links the row to an Identity account; ZmenTypZamestnance
                // receives the submitted email.
                if (zamestnanecZdatabaze.TypZamestnance != zamestnanecModel.TypZamestnance && !(string.IsNullOrEmpty(zamestnanecZdatabaze.Email)))
                {
                    zamestnanecZModelu.TypZamestnance = zamestnanecModel.TypZamestnance;
                    ZmenTypZamestnance(zamestnanecModel.TypZamestnance, zamestnanecModel.Email);
                }
                var novyEmail = zamestnanecZModelu.Email;
                var stavajiciEmail = zamestnanecZdatabaze.Email;
                zamestnanecZModelu = PridejDatumZmeny(zamestnanecZModelu);
                zamestnanecZModelu.JeAktivni = true;
                // AddOrUpdate matches the entity built from the form by its key and overwrites the
                // stored values; JeAktivni is set true so an edit always leaves the employee
                // active.
                databaze.Zamestnanci.AddOrUpdate(zamestnanecZModelu);
                databaze.SaveChanges();
                // payload is the account of the user doing the edit; comparing its email with the
                // stored one shows whether they edited their own record.
                var payload = _userManager.FindByNameAsync(User.Identity.Name).Result;
                if (!(string.IsNullOrEmpty(stavajiciEmail)))
                {
                    
                    // Own record with a new email and a new type: the account is renamed, with
                    // UserName following Email, the type is applied under the new email, and the
                    // user is signed out. Example: stored a@x, submitted b@x, type changed, so
                    // this branch runs.
                    if (stavajiciEmail == payload.Email && stavajiciEmail != novyEmail && zamestnanecModel.TypZamestnance != typZamestnaneceEditu)
                    {
                        var payloadnovy = _userManager.FindByEmail(stavajiciEmail);
                        if (payloadnovy != null)
                        {
                            payloadnovy.Email = novyEmail;
                            payloadnovy.UserName = novyEmail;
                            _userManager.Update(payloadnovy);
                            ZmenTypZamestnance(zamestnanecModel.TypZamestnance, novyEmail);
                            return RedirectToAction("Odlasit", "Account", new { Message = "Změnil jsi email i svou roli, znovu se přihlaš!" });
                        }
                        
                    }
                    else if (stavajiciEmail == payload.Email && zamestnanecModel.TypZamestnance != typZamestnaneceEditu && novyEmail == stavajiciEmail)
                    {
                        // Own record, same email, changed type: only a fresh sign-in is needed for
                        // the new role to take effect.
                        Warning("Pro správné fungování se znovu přihlaš.", false);
                        return RedirectToAction("Odlasit", "Account", new { Message = "Změnil jsi práva pro svou osobu, pro správnou funkčnost se prosím přihlaš." });
                    }
                    else if (stavajiciEmail == payload.Email && stavajiciEmail != novyEmail)
                    {
                        // Own record with only a new email: the account is renamed, and the user
                        // must log in again under the new name.
                        var payloadnovy = _userManager.FindByEmail(stavajiciEmail);
                        if (payloadnovy != null)
                        {
                            payloadnovy.Email = novyEmail;
                            payloadnovy.UserName = novyEmail;
                            _userManager.Update(payloadnovy);

                            return RedirectToAction("Odlasit", "Account", new { Message = "Pro správné fungování se znovu přihlaš, již pod novým loginem." });
                        }
                    }
                    else
                    {
                        // Someone else's record: their account is renamed to the submitted email
                        // without any sign-out; if the email is unchanged, the same values are
                        // written back.
                        var payloadnovy = _userManager.FindByEmail(stavajiciEmail);
                        if (payloadnovy != null)
                        {
                            payloadnovy.Email = novyEmail;
                            payloadnovy.UserName = novyEmail;
                            _userManager.Update(payloadnovy);
                        }
                    }
                    
                }
                Success("Zaměstnanec byl editován úspěšně.", true);
                return RedirectToAction("Index", "Zamestnanec");
            }
            // Reached only when the submitted model fails validation; nothing was saved.
            Danger("Něco se nepovedlo. Přesvědčte se zda je vše správně vyplněné!", false);
            return RedirectToAction("Index", "Zamestnanec");

        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize(Roles = "Vedouci")]
        public ActionResult Deaktivovat(int id)
        {
            // Deactivation is a soft delete. The row stays with JeAktivni false, while any
            // Identity account found by its email is deleted so that person can no longer sign in.
            Zamestnanec zamestnanec = databaze.Zamestnanci.FirstOrDefault(z => z.Id == id);
            if (zamestnanec.Email != null)
            {
                var znovu = _userManager.FindByEmail(zamestnanec.Email);
                if (znovu != null)
                {
                    _userManager.Delete(znovu);
                }
                zamestnanec.JeAktivni = false;
                databaze.Zamestnanci.AddOrUpdate(zamestnanec);
                
            }
            else
            {
                zamestnanec.JeAktivni = false;
                databaze.Zamestnanci.AddOrUpdate(zamestnanec);
            }
            databaze.SaveChanges();
            Success("Zaměstnanec byl úspěšně deaktivován.", true);
            return RedirectToAction("Index", "Zamestnanec");
        }

        [Authorize(Roles = "Vedouci")]
        public ActionResult Detail(int id)
        {
            Zamestnanec zamestnanec = databaze.Zamestnanci.First(z => z.Id == id);

            var model = EntitaToZamestnanec(zamestnanec);
            model.Title = "Detail zaměstnance.";
            return View(model);
        }

        /// <summary>
        /// Returns true when no active employee uses the email; AllowGet lets the action answer GET
        /// requests with JSON.
        /// </summary>
        public JsonResult ExistujeEmailVytvoreni(string email)
        {
            return Json(!(databaze.Zamestnanci.Where(x => x.JeAktivni)  ).Any(x => x.Email == email), JsonRequestBehavior.AllowGet);
        }

        public JsonResult ExistujeEmailEditace(string email, int id)
        {
            // Same check, but it skips the employee being edited, so keeping one's current email
            // counts as free.
            return Json(!(databaze.Zamestnanci.Where(x => x.JeAktivni).Where(x => x.Id != id)  ).Any(x => x.Email == email), JsonRequestBehavior.AllowGet);
        }

        [Authorize(Roles = "Vedouci,Skladnici")]
        public ActionResult OsobniDetail()
        {
            // The Identity user is matched to an employee row by email; JeAktivni is not checked
            // here.
            var user = _userManager.FindById(User.Identity.GetUserId());

            var zamestnanec1 = databaze.Zamestnanci.FirstOrDefault(z => z.Email == user.Email);
            
            var model = EntitaToZamestnanec(zamestnanec1);
            
            return View(model);
        }

        [Authorize(Roles = "Vedouci,Skladnici")]
        public ActionResult ZmenitHeslo()
        {
            return View(new Models.Zamestnanec.HesloModel());
        }

        [HttpPost]
        [Authorize(Roles = "Vedouci,Skladnici")]
        public ActionResult ZmenitHeslo(Models.Zamestnanec.HesloModel hesloModel)
        {
            if (!ModelState.IsValid) return View(hesloModel);
            var korisnik = _userManager.FindById(User.Identity.GetUserId());
            // The new hash replaces the old one directly, without asking for the current password,
            // and is then persisted by Update.
            korisnik.PasswordHash = _userManager.PasswordHasher.HashPassword(hesloModel.Password);
            var resultat = _userManager.Update(korisnik);
            if (!resultat.Succeeded)
            {
                Danger("Nastala chyba!", false);
                return RedirectToAction("Index", "Home");
            }
            Success("Heslo změněno!", false);
            // The security stamp is renewed only after a successful update, so anything validated
            // against the old stamp no longer matches.
            _userManager.UpdateSecurityStamp(korisnik.Id);
            return RedirectToAction("Index", "Home");
        }
    }
}
