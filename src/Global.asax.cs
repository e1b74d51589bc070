/*
 * Sets up URL routing when the application starts. The league, team and game routes come before
 * the generic controller/action/id route, so URLs with a numeric id match them first.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace MELSAVEL
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            RegisterRoutes(RouteTable.Routes);
        }

        /// <summary>Routes for the URLs that the site builds; names are lower case as the view folders are.</summary>
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // The \d+ constraint keeps a segment such as league/list from matching here, so it
            // falls through to Default as controller league, action list.
            routes.MapRoute("League", "league/{id}", new { controller = "league", action = "overview" }, new { id = @"\d+" });
            // The action comes from the URL, so league/5/standings/2 gives action standings and
            // option 2.
            routes.MapRoute("LeaguePage", "league/{id}/{action}/{option}", new { controller = "league", option = UrlParameter.Optional }, new { id = @"\d+" });
            routes.MapRoute("Team", "team/{id}", new { controller = "team", action = "summary" }, new { id = @"\d+" });
            routes.MapRoute("TeamPage", "team/{id}/{action}/{option}", new { controller = "team", option = UrlParameter.Optional }, new { id = @"\d+" });
            routes.MapRoute("Game", "game/{id}/{action}", new { controller = "game" }, new { id = @"\d+" });
            // This route is last because routes are tried in order, and this pattern would
            // otherwise read league/5 as action 5.
            routes.MapRoute("Default", "{controller}/{action}/{id}", new { id = UrlParameter.Optional });
        }
    }
}
