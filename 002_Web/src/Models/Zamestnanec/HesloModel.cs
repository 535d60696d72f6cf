/*
 * Carries a new password for the signed-in user. It is only Required, with no length or
 * confirmation check.
 */
using System.ComponentModel.DataAnnotations;

namespace Web.Models.Zamestnanec
{
    /// <summary>
    /// Nové heslo přihlášeného uživatele
    /// </summary>
    public class HesloModel : LayoutModel
    {
        [Required]
        [DataType(DataType.Password)]
        [Display(Name = "Nové heslo")]
        public string Password { get; set; }
    }
}
