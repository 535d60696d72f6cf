/*
 * Carries the account-creation form. Heslo must be 6 to 100 characters, and the {2} in its message
 * stands for MinimumLength, so it reads 6.
 */
using System.ComponentModel.DataAnnotations;

namespace Web.Models.Account
{
    /// <summary>
    /// Registrace účtu pro e-mail aktivního zaměstnance
    /// </summary>
    public class RegistraceModel : LayoutModel
    {
        [Required]
        [EmailAddress]
        [Display(Name = "Email")]
        public string Email { get; set; }

        [Required]
        [StringLength(100, MinimumLength = 6, ErrorMessage = "Heslo musí mít alespoň {2} znaků.")]
        [DataType(DataType.Password)]
        [Display(Name = "Heslo")]
        public string Heslo { get; set; }

        /// <summary>
        /// Not Required, but Compare still fails when this is empty and Heslo is not, because the
        /// two values differ.
        /// </summary>
        [DataType(DataType.Password)]
        [Display(Name = "Potvrzení hesla")]
        [Compare("Heslo", ErrorMessage = "Hesla se neshodují.")]
        public string PotvrzeniHesla { get; set; }
    }
}
