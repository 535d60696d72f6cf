/*
 * Holds one product row of a karta: code, price, count, TypTransakce, a total, audit fields, and
 * an uploaded file together with its stored Soubor entity. Annotations limit the code to 60
 * characters and require Cena and Pocet to be at least 1.
 */
using AutomatizovanySklad.Core.Entity;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;
using Web;

namespace Web.Models.Karta.Produkt
{
	//--------------------------------------------------------------------------------------
	/// <summary>
	/// Model produktu pro kartu
	/// </summary>
	public class ProduktModel : LayoutModel
    {
        public int Id { get; set; }
        [Required]
        [Display(Name = "Kód*")]
        [StringLength(60, ErrorMessage = "Kód nesmí být delší jak 60 znaků.")]
        public string Kod { get; set; }
        /// <summary>
        /// Cena has no Display name, so {0} in the message becomes "Cena"; a value of 0 fails the
        /// Range check.
        /// </summary>
        [Required]
        [Range(1, int.MaxValue, ErrorMessage = "Hodnota {0} musí být vyšší nebo rovna {1}.")]
        public double Cena { get; set; }
        public int KartaId { get; set; }
        [Required]
        [Display(Name = "Počet")]
        [Range(1, int.MaxValue, ErrorMessage = "Hodnota {0} musí být vyšší nebo rovna {1}.")]
        public int Pocet { get; set; }

        [Display(Name = "Typ transakce")]
        public TypTransakce TypTransakce { get; set; }
        public double CenaCelkem { get; set; }
        public DateTime DatumVytvoreni { get; set; }
        public int VytvorilId { get; set; }
        public Nullable<DateTime> DatumUpravy { get; set; }
        public int UpravilId { get; set; }
        [Display(Name = "Info o modifikaci")]
        public string InfoOModifikaci { get; set; }
		/// <summary>
		/// Filled from a file input only when the form is posted as multipart/form-data; otherwise
		/// it stays null.
		/// </summary>
		public HttpPostedFileBase Soubor { get; set; }
		public Soubor SouborEntita { get; set; }
		public string KartaNazev { get; set; }
		public bool JeVDodacimListu { get; set; }

	}
}
