/*
 * Holds one line of a DodaciList: the owning code, the chosen karta id with its dropdown options,
 * and a ProduktModel created up front so nested form fields can bind into it.
 */
using Web.Models.Karta.Produkt;
using Web.Models.Subjekt;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;
using AutomatizovanySklad.Core.Entity;

namespace Web.Models.DodaciList
{
    //--------------------------------------------------------------------------------------
    /// <summary>
    /// Model záznamu dodacího listu
    /// </summary>
    public class DodaciListZaznamModel
    {
        public string KodDodacihoListu { get; set; }

        [Display(Name = "Vybraná karta")]
        public int VybranaKartaId { get; set; }
        public IEnumerable<SelectListItem> VybranaKarta { get; set; }

        public ProduktModel ProduktModel { get; set; }= new ProduktModel();
    }
}
