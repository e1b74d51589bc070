/*
 * Serves a team's pages (summary, roster, stats and schedule views) and a downloadable iCalendar
 * file of its schedule. Each action loads a team model from Repo and treats a TeamId of zero or
 * less as a missing team. Roster alone also works out the visitor's access level through
 * accessLevel, which reads the profile id from the request and response and checks it against
 * Permission.Repo, so Roster is the only page here whose content depends on who is signed in.
 */
using MELSAVEL.Game;
using System;
using System.Web.Mvc;
using MELSAVEL.Util;
using MELSAVEL.League;
using MELSAVEL.Season;
using MELSAVEL.Permission;
using System.Linq;
using System.Web;
using System.Text;

namespace MELSAVEL.Team
{
    public class TeamController : Controller
    {
        public ActionResult Summary(int id)
        {
            var model = Repo.GetTeam(id);
            if (model.TeamId > 0)
            {
                ViewBag.Team = model;
                return View();
            }
            else
            {
                return HttpNotFound();
            }
        }

        public ActionResult Roster(int id, int? option)
        {
            var model = Repo.GetRoster(id, option);
            if (model.TeamId > 0)
            {
                ViewBag.Team = model;
                ViewBag.League = model.League;
                // The level runs from 0 to 3 and lets the view decide what the visitor may see or
                // change; accessLevel shows how each value arises.
                var level = this.accessLevel(id, model.League);
                ViewBag.Level = level;
                // Levels 2 and 3 (a league-scoped or global permission) also receive the team's
                // permission list; team-only holders at level 1 and anonymous visitors do not.
                if (level >= 2)
                {
                    ViewBag.Perms = Repo.GetPermissions(id);
                }
                return View(model);
            }
            else
            {
                return HttpNotFound();
            }
        }

        public ActionResult Stats(int id, int? option)
        {
            var model = Repo.GetStats(id, option);
            if (model.TeamId > 0)
            {
                ViewBag.Team = model;
                ViewBag.League = model.League;
                return View(model);
            }
            else
            {
                return HttpNotFound();
            }
        }

        public ActionResult Schedule(int id, int option)
        {
            var model = Repo.GetSchedule(id, option);
            if (model.TeamId > 0)
            {
                ViewBag.League = model.League;
                ViewBag.Team = model;
                return View(model);
            }
            else
            {
                return HttpNotFound();
            }
        }

        public ActionResult iCal(int id)
        {
            var model = Repo.GetSchedule(id, 0);
            if (model.TeamId > 0)
            {
                var iCal = new DDay.iCal.iCalendar();
                iCal.ProductID = model.Name + @" " + model.League.Name;
                iCal.AddProperty("X-WR-CALNAME", model.Name + @" " + model.League.Name);
                // The calendar name and time zone header are written into the feed so calendar
                // clients can label it and place its events.
                iCal.AddProperty("X-WR-TIMEZONE", "America/New_York");

                iCal.AddLocalTimeZone();

                // Games with no time of day are left out, since no start time can be built for
                // them.
                foreach (var g in model.Games.Where(g => g.Time.HasValue))
                {
                    var e = iCal.Create<DDay.iCal.Event>();
                    // The UID depends only on the game id, so a client refreshing the feed can
                    // match an existing event instead of adding a copy.
                    e.UID = "ProjectHockey-" + g.GameId;
                    // Start is the game's date plus its time-of-day ticks, e.g. a midnight date
                    // plus a 19:30 time gives 19:30 that day; every event is given a fixed
                    // one-hour length.
                    e.Start = new DDay.iCal.iCalDateTime(g.Date.AddTicks(g.Time.Value.Ticks));
                    e.End = e.Start.AddHours(1);
                    if (g.Completed)
                    {
                        // Completed games show both scores in the title, e.g. "Hawks (3) @ Wolves
                        // (2) ".
                        e.Summary = g.AwayName + @" (" + g.AwayScore + @") @ " + g.HomeName + @" (" + g.HomeScore + @") ";
                    }
                    else
                    {
                        e.Summary = g.AwayName + @" @ " + g.HomeName;
                    }
                    e.Location = g.Location;
                }

                var ctx = new DDay.iCal.Serialization.SerializationContext();
                var factory = new DDay.iCal.Serialization.iCalendar.SerializerFactory();
                // Get a serializer for our object
                var serializer = factory.Build(iCal.GetType(), ctx) as DDay.iCal.Serialization.IStringSerializer;
                var serializediCal = serializer.SerializeToString(iCal);
                string contentType = "text/calendar";
                byte[] data = Encoding.UTF8.GetBytes(serializediCal);

                // Spaces in the team name become hyphens in the download name, so "Blue Sharks" is
                // saved as "Blue-Sharks.ics".
                return File(data, contentType, model.Name.Replace(@" ", @"-") + ".ics");
            }
            else
            {
                return null;
            }
        }

        //Core
        private int accessLevel(int teamId, League.Model league)
        {
            // Maps the current profile to a level: 3 for any Type 0 permission whatever its
            // object, 2 for Type 1 or 2 on this league or its parent league, 1 for Type 3 on this
            // team, else 0. A profile id of zero or less gives 0.
            int pid = Helpers.GetProfileId(Request, Response);
            if (pid > 0)
            {
                var perms = MELSAVEL.Permission.Repo.GetPermissions(pid);
                if (perms.Count > 0)
                {
                    // Sorting by Type ascending makes the first match the strongest: a user
                    // holding Type 3 for this team and Type 1 for its league gets 2, because the
                    // Type 1 entry is reached first and returns.
                    foreach (var perm in perms.OrderBy(p => p.Type))
                    {
                        if (perm.Type == 0)
                        {
                            return 3;
                        }

                        if (perm.Type == 1 || perm.Type == 2)
                        {
                            if (perm.ObjectId == league.LeagueId || perm.ObjectId == league.ParentLeagueId)
                            {
                                return 2;
                            }
                        }

                        if (perm.Type == 3 && perm.ObjectId == teamId)
                        {
                            return 1;
                        }
                    }
                    // Permissions that match neither this team nor its league fall through to 0.
                    return 0;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }
    }
}
