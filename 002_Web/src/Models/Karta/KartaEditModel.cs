/*
 * Form data for editing one record of the Karta controller: a name, a unit, a count, a required
 * maximum, audit fields and lists of products and subjects. MVC model binding fills it, and the
 * DataAnnotations attributes check it both in the browser and on the server. The name's uniqueness
 * check calls back to the controller.
 */
using AutomatizovanySklad.Core.Entity;
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Web.Mvc;
using Web.Models.Karta.Produkt;
using Web.Models.Subjekt;

namespace Web.Models.Karta
{
    public class KartaEditModel : LayoutModel
    {
        public int Id { get; set; }
        /// <summary>
        /// Remote validation sends the typed name together with Id to Karta/ExistujeKartaEditace,
        /// so the action also knows which record is being edited.
        /// </summary>
        [Remote(action: "ExistujeKartaEditace", controller: "Karta", ErrorMessage = "Název je již použit!", AdditionalFields = nameof(Id))]
        [Display(Name = "Název*")]
        [Required]
        [StringLength(60, ErrorMessage = "Název nesmí být delší jak 60 znaků.")]
        public string Nazev { get; set; }
        [Display(Name = "Měrná jednotka*")]
        public MernaJednotka MernaJednotka { get; set; }
        [Display(Name = "Počet")]
        public int? Pocet { get; set; }
        /// <summary>
        /// MaxPocet is nullable, so an empty field fails Required and is never bound to 0. Entering
        /// 0 fails Range, because its bound {1} is 1.
        /// </summary>
        [Display(Name = "Maximální počet*")]
        [Required]
        [Range(1, int.MaxValue, ErrorMessage = "Hodnota {0} musí být vyšší nebo rovna {1}.")]
        public int? MaxPocet { get; set; }
        public string PocetZMaxima { get; set; }
        public DateTime DatumVytvoreni { get; set; }
        public int VytvorilId { get; set; }
        public DateTime? DatumUpravy { get; set; }
        public int UpravilId { get; set; }
        [Display(Name = "Info o modifikaci")]
        public string InfoOModifikaci { get; set; }
        /// <summary>
        /// Both lists start empty rather than null, so a view can enumerate them without a null
        /// check.
        /// </summary>
        [Display(Name = "Seznam produktů")]
        public virtual List<ProduktModel> SeznamProduktu { get; set; } = new List<ProduktModel>();
        [Display(Name = "Seznam subjektů")]
        public virtual List<SubjektModel> SeznamSubjektu { get; set; } = new List<SubjektModel>();

    }
}
