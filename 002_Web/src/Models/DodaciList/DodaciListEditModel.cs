/*
 * Holds one DodaciList record for an edit form: its code, TypTransakce, the chosen subjekt with
 * its dropdown options, audit fields, the Zaznamy lines and attached Soubory. Data annotations
 * drive server model validation and, with unobtrusive validation, the client checks as well.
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
	public class DodaciListEditModel : LayoutModel
    {

        public int Id { get; set; }
        /// <summary>
        /// Remote makes the browser call ExistujeDodaciListEditace on the DodaciList controller
        /// with the typed code plus the Id field, so the check knows which record is being edited;
        /// this check runs only on the client, not during server model binding.
        /// </summary>
        [Required]
        [Display(Name = "Kód dodacího listu *")]
        [StringLength(60, ErrorMessage = "Kód nesmí být delší jak 60 znaků.")]
        [Remote("ExistujeDodaciListEditace", "DodaciList", ErrorMessage = "Kód je již použit", AdditionalFields = "Id")]
		public string KodDodacihoListu { get; set; }

        [Display(Name = "Typ Transakce *")]
        public TypTransakce TypTransakce { get; set; }

        [Display(Name = "Vybraný subjekt *")]
        public int VybranySubjektId { get; set; }
        public IEnumerable<SelectListItem> VybranySubjekt { get; set; }

        public DateTime DatumVytvoreni { get; set; }
        public int VytvorilId { get; set; }
        public Nullable<DateTime> DatumUpravy { get; set; }
        public int UpravilId { get; set; }

        [Display(Name = "Info o modifikaci")]
        public string InfoOModifikaci { get; set; }

        public SubjektModel Subjekt { get; set; }

        [Required]
		public List<DodaciListZaznamModel> Zaznamy { get; set; } = new List<DodaciListZaznamModel>();

        [Display(Name = "Celková cena dodacího listu")]
        public double CelkovaCena { get; set; } = 0;

		public List<Soubor> Soubory { get; set; } = new List<Soubor>();


	}
}
