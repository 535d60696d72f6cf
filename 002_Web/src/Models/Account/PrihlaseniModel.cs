/*
 * Carries the sign-in form. Both fields are required and Email must look like an e-mail address,
 * otherwise AccountController skips the password check.
 */
using System.ComponentModel.DataAnnotations;

namespace Web.Models.Account
{
    /// <summary>
    /// Přihlášení e-mailem a heslem
    /// </summary>
    public class PrihlaseniModel : LayoutModel
    {
        [Required]
        [EmailAddress]
        [Display(Name = "Email")]
        public string Email { get; set; }

        [Required]
        [DataType(DataType.Password)]
        [Display(Name = "Heslo")]
        public string Heslo { get; set; }
    }
}
