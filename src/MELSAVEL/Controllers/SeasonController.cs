/*
 * Handles a posted season form: it reads the caller's profile, validates the model, checks
 * permission, saves through the season repository, and reports the outcome in TempData before
 * redirecting to the league's season list.
 */
using System.Web;
using System.Web.Mvc;

namespace MELSAVEL.Season
{
    public class SeasonController : Controller
    {
        /// <summary>Saves a season's info.</summary>
        /// <param name="season">The season model.</param>
        /// <returns>Redirect to the season index.</returns>
        [HttpPost]
        public ActionResult Save(Model season)
        {
            int profileId = Util.Helpers.GetProfileId(Request, Response);
            if (season.Valid())
            {
                // An existing season (SeasonId above zero) is checked against its own permissions,
                // and a new one is checked against the league it would join.
                if (!(season.SeasonId > 0 ? Repo.Authorized(season.SeasonId, profileId) : League.Repo.Authorized(season.LeagueId, profileId))) TempData["Error"] = "Not authorized to save seasons.";
                else if (Repo.Save(season)) TempData["Success"] = "Season saved successfully.";
                else TempData["Error"] = "Server error. Please try again shortly.";
            }
            else TempData["Error"] = "Parameters invalid. Please try again.";

            return Redirect("/league/" + season.LeagueId + "/seasons");
        }
    }
}
