/*
 * Holds the input of a form that picks a subjekt and a karta from two dropdowns and carries a user
 * id, an email text of at most 500 characters and a Heslo string. Only Text is validated; the two
 * option lists serve display, and only the selected ids post back.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;
using System.Web.UI.WebControls;

namespace Web.Models.Karta
{
    //--------------------------------------------------------------------------------------
    /// <summary>
    /// Model pro assigncartview
    /// </summary>
    public class KartaObjednatModel : LayoutModel
    {
        [Display(Name ="Uživatel")]
        public string UzivatelId { get; set; }
        [Display(Name = "Text emailu")]
        [StringLength(500, ErrorMessage = "Email nesmí být delší jak 500 znaků.")]
        public string Text { get; set; }
        [Display(Name = "Vybraný subjekt")]
        public int VybranySubjektId { get; set; }
        public IEnumerable<SelectListItem> VybranySubjekt { get; set; }

        [Display(Name = "Vybraná karta")]
        public int VybranaKartaId { get; set; }
        public IEnumerable<SelectListItem> VybranaKarta { get; set; }

        [Display(Name = "Heslo tvého mailu")]
        public string Heslo { get; set; }
        

    }

}
