/*
 * Handles sign-in, account creation and sign-out with a forms-authentication cookie that carries
 * only the user name. The inherited _userManager checks passwords and stores accounts, and
 * databaze supplies the employees. An account can be made only for an e-mail held by an active
 * Zamestnanec. Each failure shows the same form again with a danger alert, and each success
 * redirects to Home.
 */
using System.Linq;
using System.Web.Mvc;
using System.Web.Security;
using Web.Models;
using Web.Models.Account;

namespace Web.Controllers
{
    /// <summary>
    /// Registrace, přihlášení a odhlášení. Uživatelské jméno účtu je e-mail zaměstnance.
    /// </summary>
    public class AccountController : BaseController
    {
        public ActionResult Prihlasit()
        {
            return View(new PrihlaseniModel { Title = "Přihlášení" });
        }

        [HttpPost]
        public ActionResult Prihlasit(PrihlaseniModel model, string returnUrl)
        {
            // An invalid form skips the password check, so missing fields get the same message as
            // a wrong password.
            var uzivatel = ModelState.IsValid ? _userManager.Find(model.Email, model.Heslo) : null;
            if (uzivatel == null)
            {
                Danger("Neplatný email nebo heslo.");
                model.Title = "Přihlášení";
                return View(model);
            }
            // false makes it a session cookie, which is dropped when the browser closes.
            FormsAuthentication.SetAuthCookie(uzivatel.UserName, false);
            // IsLocalUrl is false for absolute URLs to other hosts and for a null or empty value,
            // so returnUrl never leads off the site. Otherwise the user goes to Home.
            if (Url.IsLocalUrl(returnUrl)) return Redirect(returnUrl);
            return RedirectToAction("Index", "Home");
        }

        public ActionResult Registrovat()
        {
            return View(new RegistraceModel { Title = "Registrace" });
        }

        /// <summary>
        /// Účet dostane jen aktivní zaměstnanec, a to jeden; role odpovídá jeho typu.
        /// </summary>
        [HttpPost]
        public ActionResult Registrovat(RegistraceModel model)
        {
            model.Title = "Registrace";
            if (!ModelState.IsValid) return View(model);
            // The unique index on Zamestnanec.Email allows at most one match.
            var zamestnanec = databaze.Zamestnanci.FirstOrDefault(z => z.JeAktivni && z.Email == model.Email);
            if (zamestnanec == null)
            {
                Danger("Žádný aktivní zaměstnanec nemá tento email.");
                return View(model);
            }
            var uzivatel = new ApplicationUser { UserName = model.Email, Email = model.Email, VybranyZamestnanec = zamestnanec.Id };
            // Any failed Create is reported as an existing account.
            if (!_userManager.Create(uzivatel, model.Heslo).Succeeded)
            {
                Danger("Pro tento email již účet existuje.");
                return View(model);
            }
            ZmenTypZamestnance(zamestnanec.TypZamestnance, model.Email);
            FormsAuthentication.SetAuthCookie(uzivatel.UserName, false);
            Success("Účet byl vytvořen.");
            return RedirectToAction("Index", "Home");
        }

        /// <summary>
        /// A non-empty message is shown as an info alert before the redirect to the sign-in page.
        /// </summary>
        public ActionResult Odlasit(string message)
        {
            FormsAuthentication.SignOut();
            if (!string.IsNullOrEmpty(message)) Information(message);
            return RedirectToAction("Prihlasit", "Account");
        }
    }
}
