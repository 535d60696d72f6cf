using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Antlr.Runtime.Misc;
using AutomatizovanySklad.Core.Entity;
using Microsoft.AspNet.Identity.EntityFramework;
using Web.Models;
using Web.Models.Karta;
using Web.Models.Karta.Produkt;
using Web.Models.Subjekt;

namespace Web.Controllers
{
	/// <summary>
	/// Actions without their own Authorize attribute are open to both roles. A method-level
	/// Authorize must also pass, so Vedouci-only actions are closed to Skladnici.
	/// </summary>
	[Authorize(Roles = "Vedouci,Skladnici")]
	public class KartaController : BaseController
	{
		public ActionResult Index()
		{
			// Cards are soft-deleted, so only cards with JeAktivni set are listed.
			var skladoveKarty = databaze.Karty.Where(k => k.JeAktivni == true).ToList();
			var listSkladovychKaretModel = new KartaListModel();
			skladoveKarty.ForEach(l => listSkladovychKaretModel.Karty.Add(EntitaToKarta(l)));
			listSkladovychKaretModel.Title = "Seznam skladových karet";
			return View(listSkladovychKaretModel);
		}

		/// <summary>
		/// Metoda vytvoří Get metodu nového kartoPředpisu
		/// </summary>
		/// <returns></returns>
		[Authorize(Roles = "Vedouci")]
		public ActionResult Vytvor()
		{
			var kartModel = new KartaModel();
			kartModel.SeznamProduktu = new List<ProduktModel>();
			kartModel.SeznamSubjektu = new ListStack<SubjektModel>();
			kartModel.Title = "Vytvoření skladové karty";
			return View(kartModel);
		}

		/// <summary>
		/// Metoda vytvoří Post metodu nového kartoPředpisu
		/// </summary>
		/// <param name="kartaModel"></param>
		/// <returns></returns>
		[HttpPost]
		[Authorize(Roles = "Vedouci")]
		public ActionResult Vytvor(KartaModel kartaModel)
		{
			// An invalid model is not saved, and the redirect shows no message.
			if (ModelState.IsValid)
			{
				var skladovaKarta = KartaToEntita(kartaModel);
				skladovaKarta = PridejDatumVytvoreni(skladovaKarta);
				skladovaKarta.JeAktivni = true;
				databaze.Karty.Add(skladovaKarta);
				databaze.SaveChanges();
				Success("Karta byla úspěšně vytvořena.");
			}
			return RedirectToAction("Index", "Karta");
		}

		/// <summary>
		/// Metoda, která při Get požadavku předá data do formuláře pro editaci
		/// </summary>
		/// <returns></returns>
		[Authorize(Roles = "Vedouci")]
		public ActionResult Editovat(int id)
		{
			var skladovaKarta = databaze.Karty.First(k => k.Id == id);
			var editModel = EntitaToKartaEdit(skladovaKarta);
			editModel.Title = "Editace skladové karty";
			return View(editModel);
		}

		/// <summary>
		/// Metoda, která při Post požadavku editace karty provede operace nad databází
		/// </summary>
		/// <param name="kartaModel"></param>
		/// <returns></returns>
		[HttpPost]
		[Authorize(Roles = "Vedouci")]
		public ActionResult Editovat(KartaEditModel kartaModel)
		{
			if (ModelState.IsValid)
			{
				var skladovaKarta = KartaEditToEntita(kartaModel);
				skladovaKarta = PridejDatumZmeny(skladovaKarta);
				// Saving an edit always sets the card back to active, whatever the form sent.
				// AddOrUpdate matches on the key and inserts if no row has that key.
				skladovaKarta.JeAktivni = true;
				databaze.Karty.AddOrUpdate(skladovaKarta);
				databaze.SaveChanges();
				Success("Karta byla úspěšně editována.");
			}
			return RedirectToAction("Index", "Karta");
		}

		/// <summary>
		/// Metoda, která při Get požadavku předá data do formuláře pro vytvoření produktu
		/// </summary>
		/// <returns></returns>

		[Authorize(Roles = "Skladnici")]
		public ActionResult VytvorProdukt(int id)
		{
			var produktModel = new ProduktModel();
			// First throws when no card has this id, so the form is only shown for an existing
			// card.
			produktModel.KartaId = databaze.Karty.First(z => z.Id == id).Id;
			produktModel.Title = "Přidej produkt";
			return View("~/Views/Karta/Produkt/Pridej.cshtml", produktModel);
		}

		/// <summary>
		/// Metoda, která při Post požadavku vytvoření produktu provede operace nad databází
		/// </summary>
		/// <param name="produktModel"></param>
		/// <param name="upload"></param>
		/// <returns></returns>
		[HttpPost]
		[Authorize(Roles = "Skladnici")]
		public ActionResult VytvorProdukt(ProduktModel produktModel, HttpPostedFileBase upload)
		{
			if (ModelState.IsValid)
			{
				var skladovaKarta = databaze.Karty.First(z => z.Id == produktModel.KartaId);

				var produkt = ProduktToEntita(produktModel);
				PridejDatumVytvoreni(produkt);
				// The check runs before the upload is read and before the product is attached, so
				// a rejected product leaves nothing behind.
				if (!JeKorektniPridavaniProduktu(produkt, skladovaKarta))
				{
					Danger("Produkt není na skladě nebo byl přesáhnut maximální skladový prostor. Nebylo jej tedy možné uložit!");
					return RedirectToAction("Detail", "Karta", new { id = produktModel.KartaId });
				}
				// This runs before the new product is added to the card, so it sees stock without
				// it.
				ZkontrolujStavZboziAUpozorni(skladovaKarta);

				// An empty or absent upload is ignored, and the product is saved without a file.
				if (upload != null && upload.ContentLength > 0)
				{ // ULOŽENÍ NAHRANÉHO SOUBORU
					Soubor soubor;
					soubor = new Soubor()
					{
						NazevSouboru = Path.GetFileName(upload.FileName),
						TypSouboru = upload.ContentType
					};
					using (var reader = new BinaryReader(upload.InputStream))
					{
						soubor.Obsah = reader.ReadBytes(upload.ContentLength);
					}
					produkt.Soubor = soubor;
				}
				// The product is added through the card's collection, so saving the card also
				// links the product to it.
				skladovaKarta.SeznamProduktu.Add(produkt);
				skladovaKarta.JeAktivni = true;
				databaze.Karty.AddOrUpdate(skladovaKarta);

				databaze.SaveChanges();
				Success("Produkt byl úspěšně vytvořen.");
			}
			return RedirectToAction("Detail", "Karta", new { id = produktModel.KartaId });
		}

		/// <summary>
		/// Metoda, která připraví data pro modelové okno, zde můžete editovat produkt
		/// </summary>
		/// <param name="idKarty"></param>
		/// <param name="idProduktu"></param>
		/// <returns></returns>
		[Authorize(Roles = "Skladnici")]
		public ActionResult EditovatProdukt(int idKarty, int idProduktu)
		{
			var produktModel = new ProduktModel();
			produktModel = EntitaToProdukt(databaze.Produkty.First(z => z.Id == idProduktu));
			produktModel.KartaId = idKarty;
			produktModel.Title = "Přidej produkt";
			return View("~/Views/Karta/Produkt/Editovat.cshtml", produktModel);
		}

		/// <summary>
		/// Metoda, která při Post požadavku provede přeuložení produktu do databáze
		/// </summary>
		/// <param name="produktModel"></param>
		/// <returns></returns>
		[HttpPost]
		[Authorize(Roles = "Skladnici")]
		public ActionResult EditovatProdukt(ProduktModel produktModel)
		{
			if (ModelState.IsValid)
			{
				var skladovaKarta = databaze.Karty.First(z => z.Id == produktModel.KartaId);
				var produkt = ProduktToEntita(produktModel);

				if (!JeKorektniEditovaniProduktu(produkt, skladovaKarta))
				{
					Danger("Produkt není na skladě nebo byl přesáhnut maximální skladový prostor. Nebylo jej tedy možné uložit!");
					return RedirectToAction("Detail", "Karta", new { id = produktModel.KartaId });
				}

				ZkontrolujStavZboziAUpozorni(skladovaKarta);
				// The change date is set only after validation passes.
				produkt = PridejDatumZmeny(produkt);
				databaze.Produkty.AddOrUpdate(produkt);
				databaze.SaveChanges();
				Success("Produkt byl úspěšně editován.");
			}

			return RedirectToAction("Detail", "Karta", new { id = produktModel.KartaId });
		}

		/// <summary>
		/// Metoda, která vymaže produkt z databáze
		/// </summary>
		/// <param name="idKarty"></param>
		/// <param name="idProduktu"></param>
		/// <returns></returns>
		[HttpPost]
		[ValidateAntiForgeryToken]
		[Authorize(Roles = "Skladnici")]
		public ActionResult SmazatProdukt(int idKarty, int idProduktu)
		{
			var produktModel = databaze.Produkty.FirstOrDefault(z => z.Id == idProduktu);
			// An id with no product removes nothing, and the success message is shown either way.
			if (produktModel != null) databaze.Produkty.Remove(produktModel);
			databaze.SaveChanges();
			Success("Produkt byl úspěšně smazán.");
			return RedirectToAction("Detail", "Karta", new { id = idKarty });
		}

		/// <summary>
		/// Metoda, která vymaže Kartu z databáze
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		[HttpPost]
		[ValidateAntiForgeryToken]
		[Authorize(Roles = "Vedouci")]
		public ActionResult Smazat(int id)
		{
			var skladovaKarta = databaze.Karty.FirstOrDefault(z => z.Id == id);
			// The card is only marked inactive and never removed, so its products and history stay
			// in the database.
			skladovaKarta.JeAktivni = false;
			
			databaze.Karty.AddOrUpdate(skladovaKarta);
			databaze.SaveChanges();
			Success("Karta byla úspěšně smazána.");
			return RedirectToAction("Index", "Karta");
		}

		/// <summary>
		/// Metoda, která připraví detail karty
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public ActionResult Detail(int id)
		{
			var kartaModel = EntitaToKarta(databaze.Karty.First(z => z.Id == id));
			kartaModel.Title = "Detail skladové karty";
			return View(kartaModel);
		}

		/// <summary>
		/// Metoda, která řeší stahování souboru uloženého v databázi
		/// </summary>
		/// <param name="idKarty"></param>
		/// <param name="idProduktu"></param>
		/// <returns></returns>
		public ActionResult Stahnout(int idKarty, int idProduktu)
		{
			var produktModel = databaze.Produkty.FirstOrDefault(z => z.Id == idProduktu);
			Success("Stahování.");
			// The null-conditional covers both a missing product and a product without a file. The
			// stored bytes are returned with the stored content type.
			if (produktModel?.Soubor != null) return File(produktModel.Soubor.Obsah, produktModel.Soubor.TypSouboru);
			Danger("Cyhba u stahování souboru.");
			return RedirectToAction("Detail", "Karta", new { id = idKarty });
		}

		#region Objednání skladové karty

		/// <summary>
		/// Metoda připraví formulář pro objednání skladové karty
		/// </summary>
		/// <returns></returns>
		public ActionResult Objednat()
		{
			var vytvorDopis = new KartaObjednatModel();
			// Result blocks until the async lookup finishes. The class Authorize ensures a
			// signed-in user name is present.
			vytvorDopis.UzivatelId = _userManager.FindByNameAsync(User.Identity.Name).Result.Id;

			// Only subjects with an email are offered, because the order is sent by email. Adresa
			// and Kontakt load in the same query.
			var subjekty = databaze.Subjekty.Include("Adresa").Include("Kontakt").Where(s => !string.IsNullOrEmpty(s.Kontakt.Email));
			var listSubjektModel = new List<SubjektModel>();
			foreach (var subjekt in subjekty)
			{
				listSubjektModel.Add(EntitaToSubjekt(subjekt));
			}
			// This query has no JeAktivni filter, so inactive cards are offered too. It is
			// enumerated when the view renders.
			vytvorDopis.VybranaKarta = databaze.Karty.Select(x => new SelectListItem{ Value = x.Id.ToString(), Text = x.Nazev });
			vytvorDopis.VybranySubjekt = listSubjektModel.Select(x => new SelectListItem { Value = x.Id.ToString(), Text = x.Jmeno + " - " + x.Kontakt.Email });
			vytvorDopis.Title = "Vytvoření objednávky";

			var result = View(vytvorDopis);
			return result;

		}
		/// <summary>
		/// Vytvorit objednávku
		/// </summary>
		/// <param name="kartaObjednatModel"></param>
		/// <param name="fileUploader"></param>
		/// <returns></returns>
		[HttpPost]
		public ActionResult Objednat(KartaObjednatModel kartaObjednatModel, HttpPostedFileBase fileUploader)
		{
			// With an invalid model no email is sent and only the error message is shown.
			if (ModelState.IsValid)
			{
				// First throws if the selected subject no longer exists.
				var email = databaze.Subjekty.Include("Kontakt").First(z => z.Id == kartaObjednatModel.VybranySubjektId).Kontakt.Email;
				OdesliEmail(kartaObjednatModel.Text, "objednavky@firma.example", "Ukázková firma", email,
				"Objednávka", "EMAIL_PASSWORD_PLACEHOLDER", fileUploader);
				Success("Email byl úspěšně odeslán.");
				return RedirectToAction("Index", "Karta");
			}
			Danger("Něco se nepovedlo, Email se nepovedlo odeslat.");
			return RedirectToAction("Index", "Karta");
		}

		#endregion

		#region Anotace pro kontrolu při upravě

		/// <summary>
		/// Metoda sloužící na otestování zda název karty je již vytvořen v databázi
		/// </summary>
		/// <param name="nazev"></param>
		/// <param name="id"></param>
		/// <returns></returns>
		public JsonResult ExistujeKartaEditace(string nazev, int id)
		{
			// Remote validation expects true when the name is free. The edited card is excluded so
			// it can keep its own name, and inactive cards are ignored so a deleted card's name
			// can be reused. AllowGet is required because the check is sent as GET.
			return Json(!databaze.Karty.Where(x => x.JeAktivni)
				.Where(x => x.Id != id)
				.Any(x => x.Nazev == nazev), JsonRequestBehavior.AllowGet);
		}

		/// <summary>
		/// Metoda sloužící na otestování zda název karty již existuje, pro validaci v anotaci
		/// </summary>
		/// <param name="nazev"></param>
		/// <returns></returns>
		public JsonResult ExistujeKartaVytvoreni(string nazev)
		{
			// Names of inactive cards count as free.
			return Json(!databaze.Karty.Where(x => x.JeAktivni)
				.Any(x => x.Nazev == nazev), JsonRequestBehavior.AllowGet);
		}
		#endregion

	}
}
