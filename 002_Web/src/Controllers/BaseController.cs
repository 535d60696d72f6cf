/*
 * Base class for the MVC controllers of a warehouse app. Each instance opens its own data context
 * and an Identity user manager, and Dispose releases them. The entity and view-model mappers ask
 * databaze for the employee who created or last changed a record, and build the InfoOModifikaci
 * label from that. The stock-check methods change karta.Pocet only when they return true, so a
 * caller saves the card after a true result. Alerts from Success, Information, Warning and Danger
 * build up in one TempData list. ZkontrolujStavZboziAUpozorni sends stock emails through
 * OdesliEmail, which reports a failed send as a Danger alert.
 */
using AutomatizovanySklad.Core;
using AutomatizovanySklad.Core.Entity;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using WebGrease.Css.Extensions;
using Web.Models;
using Web.Models.DodaciList;
using Web.Models.Karta;
using Web.Models.Karta.Produkt;
using Web.Models.Subjekt;
using Web.Models.Zamestnanec;

namespace Web.Controllers
{
    /// <summary>
    /// Derived controllers share the contexts, the audit stamping, the mappers and the stock rules
    /// below, and can override any virtual member.
    /// </summary>
    public abstract class BaseController : Controller
    {
        /// <summary>
        /// Warehouse data context used by every mapper and stock check in this class. It lives as
        /// long as the controller and is disposed in Dispose.
        /// </summary>
        protected AppDbContext databaze;
        /// <summary>
        /// Identity store over its own ApplicationDbContext, separate from databaze, so saves on
        /// one context do not affect the other.
        /// </summary>
        protected UserStore<ApplicationUser> _store;
        /// <summary>
        /// Wraps _store. The audit and role helpers look up the logged-in account through it.
        /// </summary>
        protected UserManager<ApplicationUser> _userManager;

        public BaseController() : base()
        {
            // A new context per controller instance means entities loaded here are tracked only by
            // this controller's databaze.
            databaze = new AppDbContext();
            _store = new UserStore<ApplicationUser>(new ApplicationDbContext());
            _userManager = new UserManager<ApplicationUser>(_store);
        }

        /// <summary>
        /// Runs base disposal first, then releases the three objects created in the constructor.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            databaze.Dispose();
            _store.Dispose();
            _userManager.Dispose();
        }

        /// <summary>
        /// Stamps a new entity. Both dates get UtcNow from two separate calls, and both creator and
        /// modifier ids come from the logged-in account's VybranyZamestnanec. Because VytvorilId
        /// equals UpravilId afterwards, the mappers show the creation time and creator in
        /// InfoOModifikaci. If no account matches User.Identity.Name, reading VybranyZamestnanec
        /// throws NullReferenceException.
        /// </summary>
        protected virtual TModel PridejDatumVytvoreni<TModel>(TModel entita) where TModel : ITrackableEntity
        {
            entita.DatumVytvoreni = System.DateTime.UtcNow;
            entita.DatumUpravy = System.DateTime.UtcNow;
            // .Result blocks the request thread until the async lookup finishes.
            var uzivatel = _userManager.FindByNameAsync(User.Identity.Name).Result;
            entita.VytvorilId = uzivatel.VybranyZamestnanec;
            entita.UpravilId = uzivatel.VybranyZamestnanec;
            return entita;
        }

        /// <summary>
        /// Stamps an edit. The self-assignments leave the creation date and creator unchanged, and
        /// only DatumUpravy and UpravilId are refreshed. Once a different employee edits,
        /// VytvorilId and UpravilId differ and the mappers switch to showing the modification time
        /// and the modifier.
        /// </summary>
        protected virtual TModel PridejDatumZmeny<TModel>(TModel entita) where TModel : ITrackableEntity
        {
            entita.DatumVytvoreni = entita.DatumVytvoreni;
            entita.DatumUpravy = System.DateTime.UtcNow;
            var uzivatel = _userManager.FindByNameAsync(User.Identity.Name).Result;
            entita.VytvorilId = entita.VytvorilId;
            entita.UpravilId = uzivatel.VybranyZamestnanec;
            return entita;
        }

        /// <summary>
        /// Removes both roles first, so the account ends with at most one of "Vedouci" or
        /// "Skladnici". A TypZamestnance value that is neither case leaves it with no role. An
        /// email with no matching account does nothing.
        /// </summary>
        protected virtual void ZmenTypZamestnance(TypZamestnance typZamestnance, string email)
        {
            var applicationUser = _userManager.FindByEmail(email);

            if (applicationUser != null)
            {
                _userManager.RemoveFromRole(applicationUser.Id, "Vedouci");
                _userManager.RemoveFromRole(applicationUser.Id, "Skladnici");
                switch (typZamestnance)
                {
                    case TypZamestnance.Vedouci: _userManager.AddToRole(applicationUser.Id, "Vedouci"); break;
                    case TypZamestnance.Skladnik: _userManager.AddToRole(applicationUser.Id, "Skladnici"); break;
                }
            }
        }

        /// <summary>
        /// Clearing Email means later FindByEmail calls for that address no longer find the
        /// account. An unknown email does nothing.
        /// </summary>
        protected virtual void DeaktivujEmailZamestnance(string email)
        {
            var applicationUser = _userManager.FindByEmail(email);

            if (applicationUser != null)
            {
                applicationUser.Email = null;
                _userManager.Update(applicationUser);
            }
        }

        /// <summary>
        /// Success, Information, Warning and Danger differ only in the style string stored on the
        /// Alert.
        /// </summary>
        public void Success(string message, bool dismissable = false)
        {
            AddAlert("success", message, dismissable);
        }

        public void Information(string message, bool dismissable = false)
        {
            AddAlert("info", message, dismissable);
        }

        public void Warning(string message, bool dismissable = false)
        {
            AddAlert("warning", message, dismissable);
        }

        public void Danger(string message, bool dismissable = false)
        {
            AddAlert("danger", message, dismissable);
        }

        /// <summary>
        /// Reads any list already stored under "TempDataAlerts", appends to it and writes it back.
        /// Several alerts added in one request therefore stay together and are kept in TempData
        /// until read. The cast requires that nothing of another type has been stored under that
        /// key.
        /// </summary>
        private void AddAlert(string alertStyle, string message, bool dismissable)
        {
            var alerts = TempData.ContainsKey("TempDataAlerts")
                            ? (List<Alert>)TempData["TempDataAlerts"]
                            : new List<Alert>();

            alerts.Add(new Alert
            {
                AlertStyle = alertStyle,
                Message = message,
                Dismissable = dismissable
            });

            TempData["TempDataAlerts"] = alerts;
        }

        /// <summary>
        /// Copies the employee fields and builds CeleJmeno as "Jmeno Prijmeni". InfoOModifikaci is
        /// "&lt;local time&gt; - &lt;name&gt;", using the modifier and DatumUpravy when creator and
        /// modifier differ, otherwise the creator and DatumVytvoreni.
        /// </summary>
        protected virtual ZamestnanecModel EntitaToZamestnanec(Zamestnanec zamestnanec)
        {
            ZamestnanecModel zamestnanecModel = new ZamestnanecModel();
            zamestnanecModel.Jmeno = zamestnanec.Jmeno;
            zamestnanecModel.Email = zamestnanec.Email;
            zamestnanecModel.Id = zamestnanec.Id;
            zamestnanecModel.Poznamka = zamestnanec.Poznamka;
            zamestnanecModel.Prijmeni = zamestnanec.Prijmeni;
            zamestnanecModel.TypZamestnance = zamestnanec.TypZamestnance;
            zamestnanecModel.CeleJmeno = zamestnanec.Jmeno + " " + zamestnanec.Prijmeni;
            zamestnanecModel.DatumUpravy = zamestnanec.DatumUpravy;
            zamestnanecModel.DatumVytvoreni = zamestnanec.DatumVytvoreni;
            zamestnanecModel.UpravilId = zamestnanec.UpravilId;
            zamestnanecModel.VytvorilId = zamestnanec.VytvorilId;

            // Example: VytvorilId 3 and UpravilId 5 take this branch and show DatumUpravy with
            // employee 5. Equal ids fall to the else branch.
            if (zamestnanec.VytvorilId != zamestnanec.UpravilId)
            {
                // First throws InvalidOperationException if no employee has this id, so the audit
                // ids must point to existing employees.
                var zamestnanecModifikace = databaze.Zamestnanci.First(z => z.Id == zamestnanec.UpravilId);
                zamestnanecModel.InfoOModifikaci = VratLokalniCas(zamestnanec.DatumUpravy.ToString()) + " - " + zamestnanecModifikace.Jmeno + " " + zamestnanecModifikace.Prijmeni;
            }
            else
            {
                var zamestnanecPridani = databaze.Zamestnanci.First(z => z.Id == zamestnanec.VytvorilId);
                zamestnanecModel.InfoOModifikaci = VratLokalniCas(zamestnanec.DatumVytvoreni.ToString()) + " - " + zamestnanecPridani.Jmeno + " " + zamestnanecPridani.Prijmeni;
            }

            return zamestnanecModel;
        }

        /// <summary>
        /// Same mapping and InfoOModifikaci rule as EntitaToZamestnanec, but produces the edit
        /// model.
        /// </summary>
        protected virtual ZamestnanecEditModel EntitaToZamestnanecEdit(Zamestnanec zamestnanec)
        {
            ZamestnanecEditModel zamestnanecModel = new ZamestnanecEditModel();
            zamestnanecModel.Jmeno = zamestnanec.Jmeno;
            zamestnanecModel.Email = zamestnanec.Email;
            zamestnanecModel.Id = zamestnanec.Id;
            zamestnanecModel.Poznamka = zamestnanec.Poznamka;
            zamestnanecModel.Prijmeni = zamestnanec.Prijmeni;
            zamestnanecModel.TypZamestnance = zamestnanec.TypZamestnance;
            zamestnanecModel.CeleJmeno = zamestnanec.Jmeno + " " + zamestnanec.Prijmeni;
            zamestnanecModel.DatumUpravy = zamestnanec.DatumUpravy;
            zamestnanecModel.DatumVytvoreni = zamestnanec.DatumVytvoreni;
            zamestnanecModel.UpravilId = zamestnanec.UpravilId;
            zamestnanecModel.VytvorilId = zamestnanec.VytvorilId;

            if (zamestnanec.VytvorilId != zamestnanec.UpravilId)
            {
                var zamestnanecModifikace = databaze.Zamestnanci.First(z => z.Id == zamestnanec.UpravilId);
                zamestnanecModel.InfoOModifikaci = VratLokalniCas(zamestnanec.DatumUpravy.ToString()) + " - " + zamestnanecModifikace.Jmeno + " " + zamestnanecModifikace.Prijmeni;
            }
            else
            {
                var zamestnanecPridani = databaze.Zamestnanci.First(z => z.Id == zamestnanec.VytvorilId);
                zamestnanecModel.InfoOModifikaci = VratLokalniCas(zamestnanec.DatumVytvoreni.ToString()) + " - " + zamestnanecPridani.Jmeno + " " + zamestnanecPridani.Prijmeni;
            }

            return zamestnanecModel;
        }

        /// <summary>
        /// Builds a new, untracked entity purely from the model, with no database lookup. Id is
        /// copied so a caller can attach it as an update of an existing row.
        /// </summary>
        protected virtual Zamestnanec ZamestnanecToEntita(ZamestnanecModel zamestnanecModel)
        {
            var zamestnanec = new Zamestnanec();
            zamestnanec.Id = zamestnanecModel.Id;
            zamestnanec.Jmeno = zamestnanecModel.Jmeno;
            zamestnanec.Email = zamestnanecModel.Email;
            zamestnanec.Poznamka = zamestnanecModel.Poznamka;
            zamestnanec.Prijmeni = zamestnanecModel.Prijmeni;
            zamestnanec.TypZamestnance = zamestnanecModel.TypZamestnance;
            zamestnanec.DatumUpravy = zamestnanecModel.DatumUpravy;
            zamestnanec.DatumVytvoreni = zamestnanecModel.DatumVytvoreni;
            zamestnanec.UpravilId = zamestnanecModel.UpravilId;
            zamestnanec.VytvorilId = zamestnanecModel.VytvorilId;

            return zamestnanec;
        }

        /// <summary>
        /// Same copy as ZamestnanecToEntita, taking the edit model.
        /// </summary>
        protected virtual Zamestnanec ZamestnanecEditToEntita(ZamestnanecEditModel zamestnanecModel)
        {
            var zamestnanec = new Zamestnanec();
            zamestnanec.Id = zamestnanecModel.Id;
            zamestnanec.Jmeno = zamestnanecModel.Jmeno;
            zamestnanec.Email = zamestnanecModel.Email;
            zamestnanec.Poznamka = zamestnanecModel.Poznamka;
            zamestnanec.Prijmeni = zamestnanecModel.Prijmeni;
            zamestnanec.TypZamestnance = zamestnanecModel.TypZamestnance;
            zamestnanec.DatumUpravy = zamestnanecModel.DatumUpravy;
            zamestnanec.DatumVytvoreni = zamestnanecModel.DatumVytvoreni;
            zamestnanec.UpravilId = zamestnanecModel.UpravilId;
            zamestnanec.VytvorilId = zamestnanecModel.VytvorilId;

            return zamestnanec;
        }

        /// <summary>
        /// Copies subject fields, including the Adresa and Kontakt values as they are.
        /// InfoOModifikaci follows the same creator-or-modifier rule as the employee mapper.
        /// </summary>
        protected virtual SubjektModel EntitaToSubjekt(Subjekt subjekt)
        {
            SubjektModel subjektModel = new SubjektModel();
            subjektModel.Adresa = subjekt.Adresa;
            subjektModel.Jmeno = subjekt.Jmeno;
            subjektModel.DIC = subjekt.DIC;
            subjektModel.ICO = subjekt.ICO;
            subjektModel.Id = subjekt.Id;
            subjektModel.Poznamka = subjekt.Poznamka;
            subjektModel.TypSubjektu = subjekt.TypSubjektu;
            subjektModel.Kontakt = subjekt.Kontakt;
            subjektModel.DatumUpravy = subjekt.DatumUpravy;
            subjektModel.DatumVytvoreni = subjekt.DatumVytvoreni;
            subjektModel.UpravilId = subjekt.UpravilId;
            subjektModel.VytvorilId = subjekt.VytvorilId;

            if (subjekt.VytvorilId != subjekt.UpravilId)
            {
                var zamestnanecModifikace = databaze.Zamestnanci.First(z => z.Id == subjekt.UpravilId);
                subjektModel.InfoOModifikaci = VratLokalniCas(subjekt.DatumUpravy.ToString()) + " - " + zamestnanecModifikace.Jmeno + " " + zamestnanecModifikace.Prijmeni;
            }
            else
            {
                var zamestnanecPridani = databaze.Zamestnanci.First(z => z.Id == subjekt.VytvorilId);
                subjektModel.InfoOModifikaci = VratLokalniCas(subjekt.DatumVytvoreni.ToString()) + " - " + zamestnanecPridani.Jmeno + " " + zamestnanecPridani.Prijmeni;
            }

            return subjektModel;
        }

        /// <summary>
        /// Builds an untracked Subjekt from the model without any database lookup. Adresa and
        /// Kontakt are assigned as the model holds them.
        /// </summary>
        protected virtual Subjekt SubjektToEntita(SubjektModel subjektModel)
        {
            var subjekt = new Subjekt();
            subjekt.Adresa = subjektModel.Adresa;
            subjekt.Jmeno = subjektModel.Jmeno;
            subjekt.DIC = subjektModel.DIC;
            subjekt.ICO = subjektModel.ICO;
            subjekt.Poznamka = subjektModel.Poznamka;
            subjekt.TypSubjektu = subjektModel.TypSubjektu;
            subjekt.Kontakt = subjektModel.Kontakt;
            subjekt.DatumUpravy = subjektModel.DatumUpravy;
            subjekt.DatumVytvoreni = subjektModel.DatumVytvoreni;
            subjekt.UpravilId = subjektModel.UpravilId;
            subjekt.VytvorilId = subjektModel.VytvorilId;
            subjekt.Id = subjektModel.Id;

            return subjekt;
        }

        /// <summary>
        /// The displayed stock is recomputed from the card's product transactions, not read from
        /// karta.Pocet. Vydej subtracts and every other type adds. Example: Prijem 10, Prijem 5 and
        /// Vydej 3 give 12, and with MaxPocet 50 PocetZMaxima reads "12/50". Each product is also
        /// mapped with EntitaToProdukt, which scans all delivery notes.
        /// </summary>
        protected virtual KartaModel EntitaToKarta(Karta karta)
        {
            var kartaModel = new KartaModel();
            kartaModel.Nazev = karta.Nazev;
            kartaModel.Id = karta.Id;
            kartaModel.MaxPocet = karta.MaxPocet;
            kartaModel.MernaJednotka = karta.MernaJednotka;

            int pocet = 0;
            karta.SeznamProduktu.ForEach(k =>
            {
                kartaModel.SeznamProduktu.Add(EntitaToProdukt(k));
                if (k.TypTransakce == TypTransakce.Vydej)
                {
                    pocet = pocet - k.Pocet;
                }
                else
                {
                    pocet = pocet + k.Pocet;
                }
            });
            // Pocet on this model is the summed value from the loop, so it reflects the
            // transactions even if the stored card count differs.
            kartaModel.Pocet = pocet;
            kartaModel.PocetZMaxima = pocet + "/" + kartaModel.MaxPocet;

            kartaModel.DatumUpravy = karta.DatumUpravy;
            kartaModel.DatumVytvoreni = karta.DatumVytvoreni;
            kartaModel.UpravilId = karta.UpravilId;
            kartaModel.VytvorilId = karta.VytvorilId;

            if (karta.VytvorilId != karta.UpravilId)
            {
                var zamestnanecModifikace = databaze.Zamestnanci.First(z => z.Id == karta.UpravilId);
                kartaModel.InfoOModifikaci = VratLokalniCas(karta.DatumUpravy.ToString()) + " - " + zamestnanecModifikace.Jmeno + " " + zamestnanecModifikace.Prijmeni;
            }
            else
            {
                var zamestnanecPridani = databaze.Zamestnanci.First(z => z.Id == karta.VytvorilId);
                kartaModel.InfoOModifikaci = VratLokalniCas(karta.DatumVytvoreni.ToString()) + " - " + zamestnanecPridani.Jmeno + " " + zamestnanecPridani.Prijmeni;
            }

            return kartaModel;
        }

        /// <summary>
        /// Unlike EntitaToKarta, Pocet is copied from the stored karta.Pocet, while PocetZMaxima
        /// uses the sum of transactions. The two numbers shown can therefore differ when the stored
        /// count and the transaction history disagree.
        /// </summary>
        protected virtual KartaEditModel EntitaToKartaEdit(Karta karta)
        {
            var kartaModel = new KartaEditModel();
            kartaModel.Nazev = karta.Nazev;
            kartaModel.Id = karta.Id;
            kartaModel.MaxPocet = karta.MaxPocet;
            kartaModel.Pocet = karta.Pocet;
            kartaModel.MernaJednotka = karta.MernaJednotka;

            // A double accumulator still prints whole sums without decimals, e.g. "12/50".
            double pocet = 0;
            karta.SeznamProduktu.ForEach(k =>
            {
                kartaModel.SeznamProduktu.Add(EntitaToProdukt(k));
                if (k.TypTransakce == TypTransakce.Vydej)
                {
                    pocet = pocet - k.Pocet;
                }
                else
                {
                    pocet = pocet + k.Pocet;
                }
            });
            kartaModel.PocetZMaxima = pocet + "/" + kartaModel.MaxPocet;

            kartaModel.DatumUpravy = karta.DatumUpravy;
            kartaModel.DatumVytvoreni = karta.DatumVytvoreni;
            kartaModel.UpravilId = karta.UpravilId;
            kartaModel.VytvorilId = karta.VytvorilId;

            if (karta.VytvorilId != karta.UpravilId)
            {
                var zamestnanecModifikace = databaze.Zamestnanci.First(z => z.Id == karta.UpravilId);
                kartaModel.InfoOModifikaci = VratLokalniCas(karta.DatumUpravy.ToString()) + " - " + zamestnanecModifikace.Jmeno + " " + zamestnanecModifikace.Prijmeni;
            }
            else
            {
                var zamestnanecPridani = databaze.Zamestnanci.First(z => z.Id == karta.VytvorilId);
                kartaModel.InfoOModifikaci = VratLokalniCas(karta.DatumVytvoreni.ToString()) + " - " + zamestnanecPridani.Jmeno + " " + zamestnanecPridani.Prijmeni;
            }

            return kartaModel;
        }

        /// <summary>
        /// A null Pocet on the model becomes 0. Each product model is converted with
        /// ProduktToEntita and added to the new card, so the products are also new, untracked
        /// objects carrying their Ids.
        /// </summary>
        protected virtual Karta KartaToEntita(KartaModel kartaModel)
        {
            var karta = new Karta();
            karta.Nazev = kartaModel.Nazev;
            karta.MaxPocet = kartaModel.MaxPocet;
            karta.Pocet = kartaModel.Pocet ?? 0;
            kartaModel.SeznamProduktu.ForEach(k => karta.SeznamProduktu.Add(ProduktToEntita(k)));
            karta.DatumUpravy = kartaModel.DatumUpravy;
            karta.DatumVytvoreni = kartaModel.DatumVytvoreni;
            karta.UpravilId = kartaModel.UpravilId;
            karta.VytvorilId = kartaModel.VytvorilId;
            karta.Id = kartaModel.Id;
            karta.MernaJednotka = kartaModel.MernaJednotka;

            return karta;
        }

        /// <summary>
        /// Same conversion as KartaToEntita for the edit model, including the null-to-0 rule for
        /// Pocet.
        /// </summary>
        protected virtual Karta KartaEditToEntita(KartaEditModel kartaModel)
        {
            var karta = new Karta();
            karta.Nazev = kartaModel.Nazev;
            karta.MaxPocet = kartaModel.MaxPocet;
            karta.Pocet = kartaModel.Pocet ?? 0;
            kartaModel.SeznamProduktu.ForEach(k => karta.SeznamProduktu.Add(ProduktToEntita(k)));
            karta.DatumUpravy = kartaModel.DatumUpravy;
            karta.DatumVytvoreni = kartaModel.DatumVytvoreni;
            karta.UpravilId = kartaModel.UpravilId;
            karta.VytvorilId = kartaModel.VytvorilId;
            karta.Id = kartaModel.Id;
            karta.MernaJednotka = kartaModel.MernaJednotka;

            return karta;
        }
        
        /// <summary>
        /// JeVDodacimListu becomes true if any delivery note in databaze contains a product with
        /// this Id, and stays at its default otherwise. CenaCelkem is unit price times count, e.g.
        /// Cena 25 and Pocet 4 give 100. The file entity is passed through unchanged as
        /// SouborEntita.
        /// </summary>
        protected virtual ProduktModel EntitaToProdukt(Produkt produkt)
        {
            var produktModel = new ProduktModel();
            // The ForEach extension enumerates every delivery note, and each note's product list,
            // on every call. Its cost grows with the number of notes and multiplies by the number
            // of products mapped.
            databaze.DodaciListy.ForEach(d =>
            {
                if (d.SeznamProduktu.Any(p => p.Id == produkt.Id))
                {
                    produktModel.JeVDodacimListu = true;
                }
            });
            produktModel.Id = produkt.Id;
            produktModel.Cena = produkt.Cena;
            produktModel.Kod = produkt.Kod;
            produktModel.CenaCelkem = produkt.Cena * produkt.Pocet;
            produktModel.TypTransakce = produkt.TypTransakce;
            produktModel.Pocet = produkt.Pocet;
            produktModel.DatumUpravy = produkt.DatumUpravy;
            produktModel.DatumVytvoreni = produkt.DatumVytvoreni;
            produktModel.UpravilId = produkt.UpravilId;
            produktModel.VytvorilId = produkt.VytvorilId;

            if (produkt.VytvorilId != produkt.UpravilId)
            {
                var zamestnanecModifikace = databaze.Zamestnanci.First(z => z.Id == produkt.UpravilId);
                produktModel.InfoOModifikaci = VratLokalniCas(produkt.DatumUpravy.ToString()) + " - " + zamestnanecModifikace.Jmeno + " " + zamestnanecModifikace.Prijmeni;
            }
            else
            {
                var zamestnanecPridani = databaze.Zamestnanci.First(z => z.Id == produkt.VytvorilId);
                produktModel.InfoOModifikaci = VratLokalniCas(produkt.DatumVytvoreni.ToString()) + " - " + zamestnanecPridani.Jmeno + " " + zamestnanecPridani.Prijmeni;
            }

            produktModel.SouborEntita = produkt.Soubor;

            return produktModel;
        }

        /// <summary>
        /// Copies price, code, count, transaction type, audit fields and Id. This method does not
        /// set Soubor on the returned entity.
        /// </summary>
        protected virtual Produkt ProduktToEntita(ProduktModel produktModel)
        {
            var produkt = new Produkt();
            produkt.Cena = produktModel.Cena;
            produkt.Kod = produktModel.Kod;
            produkt.Pocet = produktModel.Pocet;
            produkt.TypTransakce = produktModel.TypTransakce;
            produkt.DatumUpravy = produktModel.DatumUpravy;
            produkt.DatumVytvoreni = produktModel.DatumVytvoreni;
            produkt.UpravilId = produktModel.UpravilId;
            produkt.VytvorilId = produktModel.VytvorilId;
            produkt.Id = produktModel.Id;
            

            return produkt;
        }

        /// <summary>
        /// Products and files are reloaded from databaze by this note's Id, and each product is
        /// wrapped in a DodaciListZaznamModel. CelkovaCena is instead summed from the passed
        /// instance's SeznamProduktu. Example: 2 × 10 plus 1 × 5 gives 25.
        /// </summary>
        protected virtual DodaciListModel EntitaToDodaciList(DodaciList dodaciList)
        {
            var dodaciListModel = new DodaciListModel();
            var seznamProduktu = new List<Produkt>();
            var seznamSouboru = new List<Soubor>();

            dodaciListModel.Id = dodaciList.Id;
            dodaciListModel.DatumUpravy = dodaciList.DatumUpravy;
            dodaciListModel.DatumVytvoreni = dodaciList.DatumVytvoreni;
            dodaciListModel.UpravilId = dodaciList.UpravilId;
            dodaciListModel.VytvorilId = dodaciList.VytvorilId;

            // Gathers the products of every note with this Id into one flat list, then does the
            // same for files on the next line.
            databaze.DodaciListy.Where(d => d.Id == dodaciList.Id).ForEach(d => d.SeznamProduktu.ForEach(p => seznamProduktu.Add(p)));
            databaze.DodaciListy.Where(d => d.Id == dodaciList.Id).ForEach(d => d.Soubory.ForEach(s => seznamSouboru.Add(s)));

            seznamProduktu.ForEach(p =>
            {
                var dodaciListZaznamModel = new DodaciListZaznamModel();
                dodaciListZaznamModel.ProduktModel = EntitaToProdukt(p);
                dodaciListModel.Zaznamy.Add(dodaciListZaznamModel);
            });
            dodaciListModel.Soubory = seznamSouboru;


            dodaciListModel.KodDodacihoListu = dodaciList.KodDodacihoListu;
            dodaciListModel.TypTransakce = dodaciList.TypTransakce;
            // Adds each line's Cena × Pocet onto whatever CelkovaCena the new model starts with.
            dodaciList.SeznamProduktu.ForEach(p => dodaciListModel.CelkovaCena = dodaciListModel.CelkovaCena + (p.Cena * p.Pocet));
            dodaciListModel.Id = dodaciList.Id;

            // dodaciList.Subjekt must be set, because its Id is read to build the query. If no
            // subject row matches, the model's Subjekt is left unset.
            var subjekt = databaze.Subjekty.FirstOrDefault(s => s.Id == dodaciList.Subjekt.Id);
            if (subjekt != null) dodaciListModel.Subjekt = EntitaToSubjekt(subjekt);

            if (dodaciList.VytvorilId != dodaciList.UpravilId)
            {
                var zamestnanecModifikace = databaze.Zamestnanci.First(z => z.Id == dodaciList.UpravilId);
                dodaciListModel.InfoOModifikaci = VratLokalniCas(dodaciList.DatumUpravy.ToString()) + " - " + zamestnanecModifikace.Jmeno + " " + zamestnanecModifikace.Prijmeni;
            }
            else
            {
                var zamestnanecPridani = databaze.Zamestnanci.First(z => z.Id == dodaciList.VytvorilId);
                dodaciListModel.InfoOModifikaci = VratLokalniCas(dodaciList.DatumVytvoreni.ToString()) + " - " + zamestnanecPridani.Jmeno + " " + zamestnanecPridani.Prijmeni;
            }
            return dodaciListModel;
        }

        /// <summary>
        /// Same steps as EntitaToDodaciList, producing the edit model: reload products and files by
        /// Id, sum the price from the passed instance, look up the subject and build
        /// InfoOModifikaci.
        /// </summary>
        protected virtual DodaciListEditModel EntitaToDodaciListEdit(DodaciList dodaciList)
        {
            var dodaciListModel = new DodaciListEditModel();
            var seznamProduktu = new List<Produkt>();
            var seznamSouboru = new List<Soubor>();

            dodaciListModel.Id = dodaciList.Id;
            dodaciListModel.DatumUpravy = dodaciList.DatumUpravy;
            dodaciListModel.DatumVytvoreni = dodaciList.DatumVytvoreni;
            dodaciListModel.UpravilId = dodaciList.UpravilId;
            dodaciListModel.VytvorilId = dodaciList.VytvorilId;

            databaze.DodaciListy.Where(d => d.Id == dodaciList.Id).ForEach(d => d.SeznamProduktu.ForEach(p => seznamProduktu.Add(p)));
            databaze.DodaciListy.Where(d => d.Id == dodaciList.Id).ForEach(d => d.Soubory.ForEach(s => seznamSouboru.Add(s)));

            seznamProduktu.ForEach(p =>
            {
                var dodaciListZaznamModel = new DodaciListZaznamModel();
                dodaciListZaznamModel.ProduktModel = EntitaToProdukt(p);
                dodaciListModel.Zaznamy.Add(dodaciListZaznamModel);
            });

            dodaciListModel.Soubory = seznamSouboru;


            dodaciListModel.KodDodacihoListu = dodaciList.KodDodacihoListu;
            dodaciListModel.TypTransakce = dodaciList.TypTransakce;
            dodaciList.SeznamProduktu.ForEach(p => dodaciListModel.CelkovaCena = dodaciListModel.CelkovaCena + (p.Cena * p.Pocet));
            dodaciListModel.Id = dodaciList.Id;

            // Needs dodaciList.Subjekt to be non-null for the lookup. A missing row leaves Subjekt
            // unset on the model.
            var subjekt = databaze.Subjekty.FirstOrDefault(s => s.Id == dodaciList.Subjekt.Id); if (subjekt != null) dodaciListModel.Subjekt = EntitaToSubjekt(subjekt);

            if (dodaciList.VytvorilId != dodaciList.UpravilId)
            {
                var zamestnanecModifikace = databaze.Zamestnanci.First(z => z.Id == dodaciList.UpravilId);
                dodaciListModel.InfoOModifikaci = VratLokalniCas(dodaciList.DatumUpravy.ToString()) + " - " + zamestnanecModifikace.Jmeno + " " + zamestnanecModifikace.Prijmeni;
            }
            else
            {
                var zamestnanecPridani = databaze.Zamestnanci.First(z => z.Id == dodaciList.VytvorilId);
                dodaciListModel.InfoOModifikaci = VratLokalniCas(dodaciList.DatumVytvoreni.ToString()) + " - " + zamestnanecPridani.Jmeno + " " + zamestnanecPridani.Prijmeni;
            }
            return dodaciListModel;
        }

        /// <summary>
        /// Builds an untracked note from the model. Products and files are not set here. The
        /// subject is fetched by VybranySubjektId with Adresa and Kontakt loaded eagerly, and it
        /// stays null when no subject has that id.
        /// </summary>
        protected virtual DodaciList DodaciListToEntita(DodaciListModel dodaciListModel)
        {
            var dodaciList = new DodaciList();
            dodaciList.Id = dodaciListModel.Id;
            dodaciList.DatumUpravy = dodaciListModel.DatumUpravy;
            dodaciList.DatumVytvoreni = dodaciListModel.DatumVytvoreni;
            dodaciList.UpravilId = dodaciListModel.UpravilId;
            dodaciList.VytvorilId = dodaciListModel.VytvorilId;
            dodaciList.TypTransakce = dodaciListModel.TypTransakce;
            dodaciList.KodDodacihoListu = dodaciListModel.KodDodacihoListu;
            dodaciList.Subjekt = databaze.Subjekty.Include("Adresa").Include("Kontakt").FirstOrDefault(s => s.Id == dodaciListModel.VybranySubjektId);

            return dodaciList;
        }

        /// <summary>
        /// Same as DodaciListToEntita for the edit model.
        /// </summary>
        protected virtual DodaciList DodaciListEditToEntita(DodaciListEditModel dodaciListModel)
        {
            var dodaciList = new DodaciList();
            dodaciList.Id = dodaciListModel.Id;
            dodaciList.DatumUpravy = dodaciListModel.DatumUpravy;
            dodaciList.DatumVytvoreni = dodaciListModel.DatumVytvoreni;
            dodaciList.UpravilId = dodaciListModel.UpravilId;
            dodaciList.VytvorilId = dodaciListModel.VytvorilId;
            dodaciList.TypTransakce = dodaciListModel.TypTransakce;
            dodaciList.KodDodacihoListu = dodaciListModel.KodDodacihoListu;
            dodaciList.Subjekt = databaze.Subjekty.Include("Adresa").Include("Kontakt").FirstOrDefault(s => s.Id == dodaciListModel.VybranySubjektId);

            return dodaciList;
        }

        /// <summary>
        /// Reads the stored karta.Pocet. At or above MaxPocet it sends an overload email, and at or
        /// below 20% of MaxPocet a low-stock email. Each goes to every Vedouci employee with a
        /// non-empty Email. Example: MaxPocet 50 alerts at Pocet 50 or more, or at 10 or less, and
        /// stays silent from 11 to 49. A null MaxPocet makes both lifted comparisons false, so
        /// nothing is sent.
        /// </summary>
        protected void ZkontrolujStavZboziAUpozorni(Karta karta)
        {
            if (karta.Pocet >= karta.MaxPocet)
            {
                // ToList loads the recipients before sending, so the query is not held open during
                // the SMTP calls.
                var zamestnanci = databaze.Zamestnanci.Where(z => z.TypZamestnance == TypZamestnance.Vedouci).ToList();
                zamestnanci.ForEach(z =>
                {
                    if (!string.IsNullOrEmpty(z.Email))
                    {
                        // One OdesliEmail call per recipient, each opening its own SMTP
                        // connection. A failed send becomes a Danger alert and does not stop the
                        // loop.
                        OdesliEmail("Přetížení skladu u skladové karty " + karta.Nazev + " !", "upozorneni@sklad.example", "Systém", z.Email, "Skladové zásoby", "<smtp-heslo>", null);
                    }
                });
            }
            else if (karta.Pocet <= (karta.MaxPocet / 100d) * 20)
            {
                var zamestnanci = databaze.Zamestnanci.Where(z => z.TypZamestnance == TypZamestnance.Vedouci).ToList();
                zamestnanci.ForEach(z =>
                {
                    if (!string.IsNullOrEmpty(z.Email))
                    {
                        OdesliEmail("Malé zásoby u skladové karty " + karta.Nazev + " !", "upozorneni@sklad.example", "Systém", z.Email, "Skladové zásoby", "<smtp-heslo>", null);
                    }
                });
            }
        }

        /// <summary>
        /// Builds an HTML message that shows the sender's name and address and then the text. An
        /// uploaded file, if given, is attached. The message is sent with SmtpClient, using the
        /// sender address and heslo as credentials. Any exception during the send is caught and
        /// turned into a Danger alert, so callers never see it thrown.
        /// </summary>
        protected void OdesliEmail(string zprava, string odEmail, string odJmeno, string komuEmail, string predmet, string heslo, HttpPostedFileBase fileUploader)
        {
            // Placeholders: {0} is the sender name, {1} the sender address and {2} the message
            // text, filled by string.Format below.
            string telo = "<p>Email od: {0} ({1})</p>" +
                                  "<p>Zpráva:</p>" +
                                  "<p>{2}</p>";
            var message = new System.Net.Mail.MailMessage();
            message.To.Add(new System.Net.Mail.MailAddress(komuEmail));
            message.From = new System.Net.Mail.MailAddress(odEmail);
            message.Subject = predmet;
            // An empty or null message is replaced with "0", so the body never has a blank message
            // paragraph.
            zprava = string.IsNullOrEmpty(zprava) ? "0" : zprava;
            message.Body = string.Format(telo, odJmeno, odEmail, zprava);
            message.IsBodyHtml = true;

            if (fileUploader != null)
            {
                // GetFileName keeps only the last path segment, e.g. "C:\\dir\\a.pdf" becomes
                // "a.pdf". The attachment reads straight from the upload's InputStream.
                var fileName = System.IO.Path.GetFileName(fileUploader.FileName);
                message.Attachments.Add(new System.Net.Mail.Attachment(fileUploader.InputStream, fileName));
            }

            try
            {
                using (var smtp = new System.Net.Mail.SmtpClient())
                {
                    var credential = new NetworkCredential
                    {
                        UserName = odEmail,
                        Password = heslo
                    };
                    smtp.Credentials = credential;
                    // Host and port come from <mailSettings> in Web.config. With EnableSsl,
                    // System.Net.Mail upgrades the connection by STARTTLS. The sender address is
                    // also used as the login name.
                    smtp.EnableSsl = true;
                    smtp.Send(message);
                }
            }
            catch (System.Exception ex) { Danger("Chyba internetu: " + ex, false); }
        }

        /// <summary>
        /// For Prijem, the new total may be at most 120% of MaxPocet. For any other type, the stock
        /// may not drop below 0. Example: MaxPocet 50 gives a ceiling of 60, so Pocet 55 plus 5
        /// passes and plus 6 fails. On false, karta is left unchanged. A null MaxPocet makes .Value
        /// throw on the Prijem path.
        /// </summary>
        protected bool JeKorektniPridavaniProduktu(Produkt produkt, Karta karta)
        {
            if (produkt.TypTransakce == TypTransakce.Prijem)
            {
                if (karta.Pocet + produkt.Pocet <= (karta.MaxPocet.Value / 100d) * 120)
                {
                    karta.Pocet = karta.Pocet + produkt.Pocet;
                    return true;
                }
            }
            else if(karta.Pocet - produkt.Pocet >= 0)
            {
                karta.Pocet = karta.Pocet - produkt.Pocet;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loads the stored version of the product by Id and applies the difference to karta.Pocet.
        /// A product Id with no stored row makes produktEdit null, and the next line then throws.
        /// </summary>
        protected bool JeKorektniEditovaniProduktu(Produkt produkt, Karta karta)
        {
            var produktEdit = databaze.Produkty.FirstOrDefault(p => p.Id == produkt.Id);

            // When the type flips, the old effect is undone and the new one applied in the same
            // direction. Example: old Prijem 5 changed to Vydej 3 with Pocet 20 gives 20 − 5 − 3 =
            // 12. Old Vydej 4 changed to Prijem 6 adds 10, subject to the 120% ceiling.
            if (produkt.TypTransakce != produktEdit.TypTransakce)
            {
                if (produkt.TypTransakce == TypTransakce.Prijem)
                {
                    if (karta.Pocet + produktEdit.Pocet + produkt.Pocet <= (karta.MaxPocet.Value / 100d) * 120)
                    {
                        karta.Pocet = karta.Pocet + produktEdit.Pocet + produkt.Pocet;
                        return true;
                    }
                }
                else if (karta.Pocet - produktEdit.Pocet - produkt.Pocet >= 0)
                {
                    karta.Pocet = karta.Pocet - produktEdit.Pocet - produkt.Pocet;
                    return true;
                }
            }
            else
            {
                // When the type is unchanged, only the amount is swapped. Example: Prijem 10
                // edited to 7 with Pocet 30 gives 30 − 10 + 7 = 27. Vydej 4 edited to 6 gives 30 +
                // 4 − 6 = 28, which must stay at or above 0.
                if (produkt.TypTransakce == TypTransakce.Prijem)
                {
                    if (karta.Pocet - produktEdit.Pocet + produkt.Pocet <= (karta.MaxPocet.Value / 100d) * 120)
                    {
                        karta.Pocet = karta.Pocet - produktEdit.Pocet + produkt.Pocet;
                        return true;
                    }
                }
                else if (karta.Pocet + produktEdit.Pocet - produkt.Pocet >= 0)
                {
                    karta.Pocet = karta.Pocet + produktEdit.Pocet - produkt.Pocet;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reverses a product's effect when it is removed. A receipt is subtracted and must leave
        /// Pocet at 0 or more. Any other type is added back and must stay within 120% of MaxPocet.
        /// karta changes only on true.
        /// </summary>
        protected bool JeKorektniOdebiraniProduktu(Produkt produkt, Karta karta)
        {
            if (produkt.TypTransakce == TypTransakce.Prijem)
            {
                if (karta.Pocet - produkt.Pocet >= 0)
                {
                    karta.Pocet = karta.Pocet - produkt.Pocet;
                    return true;
                }
            }
            else if(karta.Pocet + produkt.Pocet <= (karta.MaxPocet.Value / 100d) * 120)
            {
                karta.Pocet = karta.Pocet + produkt.Pocet;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same limits as the two-argument overload, but the direction comes from typTransakce. On
        /// success, produkt.TypTransakce is set to match. Any value other than Prijem is treated
        /// and stored as Vydej. On false, neither object is changed.
        /// </summary>
        protected bool JeKorektniPridavaniProduktu(Produkt produkt, Karta karta, TypTransakce typTransakce)
        {
            if (typTransakce == TypTransakce.Prijem)
            {
                if (karta.Pocet + produkt.Pocet <= (karta.MaxPocet.Value / 100d) * 120)
                {
                    karta.Pocet = karta.Pocet + produkt.Pocet;
                    produkt.TypTransakce = TypTransakce.Prijem;
                    return true;
                }
            }
            else if (karta.Pocet - produkt.Pocet >= 0)
            {
                karta.Pocet = karta.Pocet - produkt.Pocet;
                produkt.TypTransakce = TypTransakce.Vydej;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses a timestamp that was turned into text with the current culture, marks it as UTC
        /// and converts it to the server's local zone. Example: 10:00 UTC becomes 11:00 on a server
        /// at UTC+1. The text round-trip drops fractions of a second.
        /// </summary>
        private System.DateTime VratLokalniCas(string datum)
        {
            System.DateTime date = System.DateTime.SpecifyKind(System.DateTime.Parse(datum), System.DateTimeKind.Utc);
            System.DateTime cas = date.ToLocalTime();
            return cas;
        }
    }
}
