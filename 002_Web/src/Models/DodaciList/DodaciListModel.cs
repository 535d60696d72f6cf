/*
 * Holds one DodaciList record with the same fields as DodaciListEditModel; it differs only in its
 * remote code check, which calls ExistujeDodaciListVytvor and sends no extra fields.
 */
using Web.Models.Karta.Produkt;
using Web.Models.Subjekt;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;
using AutomatizovanySklad.Core.Entity;

namespace Web.Models.DodaciList
{
	//--------------------------------------------------------------------------------------
	/// <summary>
	/// Model dodacího listu
	/// </summary>
	public class DodaciListModel : LayoutModel
	{

		public int Id { get; set; }

		/// <summary>
		/// Required and StringLength(60) reject an empty or a 61-character code before the
		/// controller sees it; Remote adds a client-side call with only this value.
		/// </summary>
		[Required]
		[Display(Name = "Kód dodacího listu *")]
		[StringLength(60, ErrorMessage = "Kód nesmí být delší jak 60 znaků.")]
		[Remote("ExistujeDodaciListVytvor", "DodaciList", ErrorMessage = "Kód je již použit")]
		public string KodDodacihoListu { get; set; }

		[Display(Name = "Typ transakce *")]
		public TypTransakce TypTransakce { get; set; }

		[Display(Name = "Vybraný subjekt *")]
		public int VybranySubjektId { get; set; }

		/// <summary>
		/// A dropdown posts back only its selected value, into VybranySubjektId, so this list is
		/// not filled by binding and must be rebuilt before a view is shown again.
		/// </summary>
		public IEnumerable<SelectListItem> VybranySubjekt { get; set; }

		public DateTime DatumVytvoreni { get; set; }

		public int VytvorilId { get; set; }

		public DateTime? DatumUpravy { get; set; }

		public int UpravilId { get; set; }

		[Display(Name = "Info o modifikaci")]
		public string InfoOModifikaci { get; set; }

		public SubjektModel Subjekt { get; set; }

		[Display(Name = "Celková cena dodacího listu")]
		public double CelkovaCena { get; set; } = 0;

		[Required]
		public List<DodaciListZaznamModel> Zaznamy { get; set; } = new List<DodaciListZaznamModel>();

		public List<Soubor> Soubory { get; set; } = new List<Soubor>();
	}

}
