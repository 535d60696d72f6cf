/*
 * Form data for creating an employee, with the same fields and limits as ZamestnanecEditModel.
 * Here the remote e-mail check sends only the e-mail, since no record exists yet.
 */
using AutomatizovanySklad.Core.Entity;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace Web.Models.Zamestnanec
{
    public class ZamestnanecModel : LayoutModel
    {
        public int Id { get; set; }
        [StringLength(100)]
        [Display(Name = "Jméno*")]
        [Required]
        public string Jmeno { get; set; }
        [StringLength(100)]
        [Display(Name = "Příjmení")]
        public string Prijmeni { get; set; }
        [Display(Name = "Celé jméno")]
        public string CeleJmeno { get; set; }
        [Display(Name = "Poznámka")]
        [StringLength(200)]
        public string Poznamka { get; set; }
        /// <summary>
        /// Remote validation calls Zamestnanec/ExistujeEmailVytvoreni with just the e-mail and no
        /// Id. This model therefore suits creation, and ZamestnanecEditModel handles edits.
        /// </summary>
        [EmailAddress]
        [Remote(action: "ExistujeEmailVytvoreni", controller: "Zamestnanec", ErrorMessage = "Email je již použit")]
        [StringLength(100)]
        public string Email { get; set; }
        
        [Display(Name = "Typ Zaměstnance*")]
        [Required]
        public TypZamestnance TypZamestnance { get; set; }
        
        public DateTime DatumVytvoreni { get; set; }
        public int VytvorilId { get; set; }
        public DateTime? DatumUpravy { get; set; }
        public int UpravilId { get; set; }
        [Display(Name = "Info o modifikaci")]
        public string InfoOModifikaci { get; set; }
    }

}
