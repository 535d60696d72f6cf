/*
 * Form data for editing an existing employee record: name, surname, note, e-mail, type and audit
 * fields. It matches ZamestnanecModel except for the e-mail uniqueness check, which also passes
 * Id. The DataAnnotations attributes check it in the browser and on the server.
 */
using AutomatizovanySklad.Core.Entity;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace Web.Models.Zamestnanec
{
    public class ZamestnanecEditModel : LayoutModel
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
        /// Email is optional. EmailAddress and the remote check only act on a value that is
        /// present. Remote validation sends the e-mail together with Id to
        /// Zamestnanec/ExistujeEmailEditace, so the action knows which record is being edited.
        /// </summary>
        [EmailAddress]
        [Remote(action: "ExistujeEmailEditace", controller: "Zamestnanec", ErrorMessage = "Email je již použit",
            AdditionalFields = nameof(Id))]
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
