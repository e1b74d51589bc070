/*
 * Serves the league pages over MVC, where each action loads a league Model by id from Repo. A
 * returned LeagueId of zero or less becomes a 404. Otherwise the model goes into ViewBag.League
 * and is rendered. Schedule and Seasons also set ViewBag.Admin by checking the current profile's
 * permissions against the league and its parent. Scores does no loading and sends a permanent
 * redirect instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace MELSAVEL.League
{
    public class LeagueController: Controller
    {

        public ActionResult Overview(int id)
        {
            Model l = Repo.GetOverview(id);
            // Repo signals an unknown league with a LeagueId that is not positive rather than
            // null, so this check is the only not-found test.
            if (l.LeagueId > 0)
            {
                ViewBag.League = l;
                return View(l);
            }
            else return HttpNotFound();
        }

        public ActionResult Scores(int id, DateTime? option)
        {
            // Scores ignores option and answers with a permanent redirect to the league path, so
            // clients may cache the move.
            return RedirectPermanent($"/league/{id}");
        }

        public ActionResult Standings(int id, int? option)
        {
            // option is passed through to Repo unchanged.
            Model l = Repo.GetStandings(id, option);
            if (l.LeagueId > 0)
            {
                ViewBag.League = l;
                return View(l);
            }
            else return HttpNotFound();
        }

        public ActionResult Schedule(int id, int? option)
        {
            Model l = Repo.GetSchedule(id, option);
            if (l.LeagueId > 0)
            {
                ViewBag.League = l;
                // The parent id is passed so that a permission granted on the parent league also
                // counts as admin here.
                ViewBag.Admin = admin(id, l.ParentLeagueId);
                return View(l);
            }
            else return HttpNotFound();
        }

        public ActionResult Stats(int id, int? option)
        {
            Model l = Repo.GetPointLeaders(id, option);
            if (l.LeagueId > 0)
            {
                ViewBag.League = l;
                return View(l);
            }
            else return HttpNotFound();
        }

        public ActionResult Teams(int id)
        {
            Model l = Repo.GetLeague(id);
            if (l.LeagueId > 0)
            {
                ViewBag.League = l;
                // View is called without a model, so the view reads the league only from
                // ViewBag.League.
                return View();
            }
            else return HttpNotFound();
        }

        public ActionResult Seasons(int id)
        {
            Model l = Repo.GetLeague(id);
            if (l.LeagueId > 0)
            {
                ViewBag.League = l;
                // The seasons list, not the league, is the view model here.
                List<Season.Model> s = Season.Repo.GetSeasons(l.LeagueId);
                ViewBag.Admin = admin(id, l.ParentLeagueId);
                return View(s);
            }
            else return HttpNotFound();
        }

        /// <summary>
        /// Returns false when there is no profile (id of zero or less) or the profile has no
        /// permissions. Otherwise it returns true on the first permission that matches.
        /// </summary>
        bool admin(int leagueId, int? parentId)
        {
            int profId = Util.Helpers.GetProfileId(Request, Response);
            if (profId > 0)
            {
                List<Permission.Model> perms = Permission.Repo.GetPermissions(profId);
                if (perms.Count > 0)
                {
                    foreach (var p in perms.OrderBy(p => p.Type))
                    {
                        // Type 0 matches any league. Type 1 matches when ObjectId equals the
                        // league or its parent. For example, parentId 5 with a Type 1 permission
                        // on 5 returns true.
                        if (p.Type == 0) return true;
                        else if (p.Type == 1 && p.ObjectId == leagueId) return true;
                        else if (parentId.HasValue && p.Type == 1 && p.ObjectId == parentId) return true;
                    }
                    return false;
                }
                else return false;
            }
            else return false;

        }

    }
}
