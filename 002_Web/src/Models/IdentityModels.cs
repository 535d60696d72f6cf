using Microsoft.AspNet.Identity.EntityFramework;

namespace Web.Models
{
    /// <summary>
    /// Účet přihlášeného uživatele; VybranyZamestnanec je Id jeho zaměstnance
    /// </summary>
    public class ApplicationUser : IdentityUser
    {
        public int VybranyZamestnanec { get; set; }
    }

    public class ApplicationDbContext : IdentityDbContext<ApplicationUser>
    {
        public ApplicationDbContext() : base("DefaultConnection")
        {
        }
    }
}
