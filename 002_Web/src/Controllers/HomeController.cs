/*
 * Shows the start page. [Authorize] turns away every request that is not signed in.
 */
using System.Web.Mvc;
using Web.Models;

namespace Web.Controllers
{
    [Authorize]
    public class HomeController : BaseController
    {
        public ActionResult Index()
        {
            return View(new LayoutModel { Title = "Automatizovaný sklad" });
        }
    }
}
