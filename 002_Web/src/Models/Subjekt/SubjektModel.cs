/*
 * Form data for a subject: its name, identifiers, type, note, audit fields, and a nested address
 * and contact. The DataAnnotations attributes check it in the browser and again on the server
 * after binding.
 */
using AutomatizovanySklad.Core.Entity;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace Web.Models.Subjekt
{
    public class SubjektModel : LayoutModel
    {
        public int Id { get; set; }
        [StringLength(50, ErrorMessage = "Jméno nesmí být delší jak 50 znaků.")]
        [Required]
        [Display(Name = "Jméno / Název *")]
        public string Jmeno { get; set; }
        /// <summary>
        /// RegularExpressionAttribute must match the whole value. For example, "00029947" passes (8
        /// digits), "0002994" fails (only 7), and lowercase letters fail. An empty value is not
        /// checked by this attribute.
        /// </summary>
        [RegularExpression(@"[0-9A-Z]{8,15}", ErrorMessage = "Špatný format IČO - vzorové IČO - \t00029947")]
        [Display(Name = "IČO")]
        public string ICO { get; set; }
        /// <summary>
        /// The value needs two uppercase letters and then 8 to 15 digits or uppercase letters. For
        /// example, "CZ00029947" passes, and "cz00029947" fails.
        /// </summary>
        [RegularExpression(@"[A-Z]{2}[0-9A-Z]{8,15}", ErrorMessage = "Špatný format DIČ - vzorové DIČ - CZ00029947")]
        [Display(Name = "DIČ")]
        public string DIC { get; set; }
        [Display(Name = "Poznámka")]
        public string Poznamka { get; set; }
        [Display(Name = "Typ subjektu")]
        [Required]
        public TypSubjektu TypSubjektu { get; set; }
        public DateTime DatumVytvoreni { get; set; }
        public int VytvorilId { get; set; }
        public DateTime? DatumUpravy { get; set; }
        public int UpravilId { get; set; }
        [Display(Name = "Info o modifikaci")]
        public string InfoOModifikaci { get; set; }
        /// <summary>
        /// Adresa and Kontakt start as instances, so their nested fields can bind and render.
        /// Required here only checks that the reference is not null.
        /// </summary>
        [Required]
        public virtual Adresa Adresa { get; set; } = new Adresa();
        [Required]
        public virtual Kontakt Kontakt { get; set; } = new Kontakt();

    }

}
