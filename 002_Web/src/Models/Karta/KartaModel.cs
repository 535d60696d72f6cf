/*
 * Holds one Karta for its forms: name, MernaJednotka, current and maximum count, audit fields, and
 * the attached ProduktModel and SubjektModel lists. Validation comes from data annotations, and
 * the name is also checked remotely through ExistujeKartaVytvoreni on the Karta controller.
 */
using AutomatizovanySklad.Core.Entity;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;
using Web.Models.Karta.Produkt;
using Web.Models.Subjekt;

namespace Web.Models.Karta
{
    //--------------------------------------------------------------------------------------
    /// <summary>
    /// Model pro kartu
    /// </summary>
    public class KartaModel : LayoutModel
    {
        public int Id { get; set; }

        [Required]
        [Display(Name = "Název*")]
        [StringLength(60, ErrorMessage = "Název nesmí být delší jak 60 znaků.")]
        [Remote("ExistujeKartaVytvoreni", "Karta", ErrorMessage = "Název je již použit!")]
        public string Nazev { get; set; }

        [Display(Name = "Měrná jednotka*")]
        public MernaJednotka MernaJednotka { get; set; }
        /// <summary>
        /// Pocet is nullable and has no Required, so an empty field binds to null and passes,
        /// because Range skips null values.
        /// </summary>
        [Display(Name = "Počet")]
        public Nullable<int> Pocet { get; set; }
        public string PocetZMaxima { get; set; }
        /// <summary>
        /// Required rejects null, then Range requires at least 1; for 0 the message reads "Hodnota
        /// Maximální počet* musí být vyšší nebo rovna 1."
        /// </summary>
        [Required]
        [Display(Name = "Maximální počet*")]
        [Range(1, int.MaxValue, ErrorMessage = "Hodnota {0} musí být vyšší nebo rovna {1}.")]
        public Nullable<int> MaxPocet { get; set; }
        [Display(Name = "Seznam produktů")]
        public virtual List<ProduktModel> SeznamProduktu { get; set; } = new List<ProduktModel>();
        [Display(Name = "Seznam subjektů")]
        public virtual List<SubjektModel> SeznamSubjektu { get; set; } = new List<SubjektModel>();
        public DateTime DatumVytvoreni { get; set; }
        public int VytvorilId { get; set; }
        public Nullable<DateTime> DatumUpravy { get; set; }
        public int UpravilId { get; set; }
        [Display(Name = "Info o modifikaci")]
        public string InfoOModifikaci { get; set; }
    }
}
