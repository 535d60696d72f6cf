using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;
using System.Web.Routing;
using Web.Models;

namespace Web
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional });
            AntiForgeryConfig.UniqueClaimTypeIdentifier = ClaimTypes.NameIdentifier;
        }

        /// <summary>
        /// The log-in cookie carries the user name only: the user's id and roles are read from the identity store
        /// on each request, so [Authorize(Roles)], User.IsInRole and GetUserId see the current state. A cookie
        /// whose account no longer exists counts as anonymous.
        /// </summary>
        protected void Application_PostAuthenticateRequest()
        {
            if (User == null || !User.Identity.IsAuthenticated) return;
            IPrincipal principal = new GenericPrincipal(new GenericIdentity(""), new string[0]);
            using (var context = new ApplicationDbContext())
            {
                var name = User.Identity.Name;
                var uzivatel = context.Users.Include("Roles").FirstOrDefault(u => u.UserName == name);
                if (uzivatel != null)
                {
                    var claims = new[] { new Claim(ClaimTypes.Name, uzivatel.UserName), new Claim(ClaimTypes.NameIdentifier, uzivatel.Id) }
                        .Concat(uzivatel.Roles.Select(r => new Claim(ClaimTypes.Role, r.RoleName)));
                    principal = new ClaimsPrincipal(new ClaimsIdentity(claims, "Forms"));
                }
            }
            HttpContext.Current.User = principal;
            Thread.CurrentPrincipal = principal;
        }
    }
}
