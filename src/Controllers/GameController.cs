/*
 * Handles the game pages and edits: the box score view, status changes, saving, forfeits, deletes,
 * goal and penalty removal, and roster saves. Each action ends in a redirect with a TempData
 * message, except SaveGameRosters, which returns JSON. Two gates are used. canManage goes through
 * accessLevel, which grants a level from an admin, league/org or either team's permission.
 * Repo.Authorized accepts only admin and league/org permissions. So Status, SaveRoster and
 * SaveGameRosters are open to team permission holders, while Forfeit, Delete, DeleteGoal,
 * DeletePenalty and edits of existing games through Save are not.
 */
using MELSAVEL.Goal;
using MELSAVEL.League;
using MELSAVEL.Penalty;
using MELSAVEL.Roster;
using MELSAVEL.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace MELSAVEL.Game
{
    public class GameController : Controller
    {
        public ActionResult Boxscore(int id)
        {
            // GetGame loads the game with its season, league, teams, rink, goals, penalties,
            // shootouts and rosters in one batch; a GameId of zero or less is taken as no such
            // game.
            Game.Model game = Game.Repo.GetGame(id);

            if (game.GameId > 0)
            {
                ViewBag.League = game.League;
                // The access level (0 none, 1 away team, 2 home team, 3 admin or league) is
                // carried on the model into the view.
                game.AccessLevel = accessLevel(game);

                return View(game);
            }
            else
                return HttpNotFound();
        }

        public ActionResult Status(int id, bool status)
        {
            // Team permission holders pass this check too, since canManage accepts any access
            // level above zero.
            if (canManage(id))
            {
                // Only the Completed flag changes; an unauthorized request gets the same message
                // as a database failure.
                if (Repo.UpdateGameStatus(id, status))
                    TempData["Success"] = "Game updated successfully.";
                else
                    TempData["Error"] = "Server error.";
            }
            else
                TempData["Error"] = "Server error.";

            return Redirect("/game/" + id + "/boxscore");
        }

        [HttpPost]
        public ActionResult Save(Game.Model game)
        {
            int profileId = Util.Helpers.GetProfileId(Request, Response);

            if (game.Valid())
            {
                // an existing game is checked by its stored league, as its season is not saved
                if (!(game.GameId > 0 ? Repo.Authorized(game.GameId, profileId) : Season.Repo.Authorized(game.SeasonId, profileId)))
                    TempData["Error"] = "Not authorized to save games.";
                else if (Repo.SaveGame(game))
                    TempData["Success"] = "Game saved successfully.";
                else
                    TempData["Error"] = "Server error. Please try again shortly.";
            }
            else
                TempData["Error"] = "Parameters invalid. Please try again.";
            // Returns to the page the form came from; without a referrer it falls back to the
            // schedule of the league that owns game.SeasonId, which costs one more season lookup.
            return Redirect(Request.UrlReferrer?.AbsolutePath ?? "/league/" + Season.Repo.GetSeason(game.SeasonId).LeagueId + "/schedule");
        }

        [HttpPost]
        public ActionResult Forfeit(int gameId, bool forfeit, string notes, bool home = false, bool away = false)
        {
            int profileId = Util.Helpers.GetProfileId(Request, Response);

            // check authorization
            if (Repo.Authorized(gameId, profileId))
            {
                // When forfeit is false, both forfeit flags are cleared and Completed is reset to
                // false whatever home and away say, but the notes are still overwritten.
                if (Repo.Forfeit(gameId, forfeit, home, away, notes))
                    TempData["Success"] = forfeit ? "Forfeit added successfully." : "Forfeit removed successfully.";
                else
                    TempData["Error"] = "Server error. Please try again shortly.";
            }
            else
                TempData["Error"] = "Not authorized to forfeit games.";

            return Redirect(Request.UrlReferrer?.AbsolutePath ?? "/game/" + gameId + "/boxscore");
        }

        [HttpPost]
        public ActionResult Delete(int gameId)
        {
            int profileId = Util.Helpers.GetProfileId(Request, Response);

            // check authorization
            if (Repo.Authorized(gameId, profileId))
            {
                if (Repo.DeleteGame(gameId))
                    TempData["Success"] = "Game deleted successfully.";
                else
                    TempData["Error"] = "Server error. Please try again shortly.";
            }
            else
                TempData["Error"] = "Not authorized to delete games.";

            // Once the game is gone its box score no longer applies, so the fallback is the
            // profile's manage page.
            return Redirect(Request.UrlReferrer?.AbsolutePath ?? "/profile/manage");
        }

        [HttpPost]
        public ActionResult DeleteGoal(int goalId, int gameId)
        {
            // The goal must be found among this game's goals, so authority over one game cannot
            // delete another game's goal; the || short-circuits, so goals are only loaded for
            // authorized profiles.
            if (!Repo.Authorized(gameId, Util.Helpers.GetProfileId(Request, Response)) || !Goal.Repo.GetGoals(gameId).Exists(gl => gl.GoalId == goalId))
                TempData["Error"] = "Not authorized to delete goals.";
            else if (Goal.Repo.DeleteGoal(goalId))
                TempData["Success"] = "Goal deleted successfully.";
            else
                TempData["Error"] = "Server error. Please try again shortly.";

            return Redirect("/game/" + gameId + "/boxscore");
        }

        [HttpPost]
        public ActionResult DeletePenalty(int penaltyId, int gameId)
        {
            // Same check as DeleteGoal: the penalty must belong to the game the profile is
            // authorized for.
            if (!Repo.Authorized(gameId, Util.Helpers.GetProfileId(Request, Response)) || !Penalty.Repo.GetPenalties(gameId).Exists(pn => pn.PenaltyId == penaltyId))
                TempData["Error"] = "Not authorized to delete penalties.";
            else if (Penalty.Repo.DeletePenalty(penaltyId))
                TempData["Success"] = "Penalty deleted successfully.";
            else
                TempData["Error"] = "Server error. Please try again shortly.";

            return Redirect("/game/" + gameId + "/boxscore");
        }

        [HttpPost]
        public ActionResult SaveRoster(int gameId, int homeId, int awayId, string homePlayers, string awayPlayers, string current)
        {
            if (!canManage(gameId))
                TempData["Error"] = "Not authorized to change rosters.";
            else if (gameId > 0 && homeId > 0 && awayId > 0)
            {
                // Each list is a comma-separated string of player ids; null or empty gives an
                // empty array, and any entry that is not an integer makes int.Parse throw before
                // anything is saved.
                int[] home = !string.IsNullOrEmpty(homePlayers) ? homePlayers.Split(',').Select(x => int.Parse(x)).ToArray() : new int[0];
                int[] away = !string.IsNullOrEmpty(awayPlayers) ? awayPlayers.Split(',').Select(x => int.Parse(x)).ToArray() : new int[0];
                int[] cur = !string.IsNullOrEmpty(current) ? current.Split(',').Select(x => int.Parse(x)).ToArray() : new int[0];

                // Except yields distinct values, so each player appears once per set. Example:
                // home "5,6", away "7", current "5,8" gives added {6}, addedAway {7}, removed {8},
                // and player 5 is left as is.
                var added = home.Except(cur);
                var addedAway = away.Except(cur);
                var removed = cur.Except(home).Except(away);

                if (Roster.Repo.SaveRoster(gameId, homeId, awayId, removed.ToArray(), added.ToArray(), addedAway.ToArray()))
                    TempData["Success"] = "Rosters saved successfully.";
                else
                    TempData["Error"] = "Server error. Please try again shortly.";
            }
            else
                TempData["Error"] = "Parameters invalid. Please try again.";

            return Redirect("/game/" + gameId + "/boxscore");
        }

        [HttpPost]
        public JsonResult SaveGameRosters(List<GameRoster.Model> rosters, int gameId = 0)
        {
            // A profile id of 0 means no one is signed in, so nothing else is checked.
            if (Util.Helpers.GetProfileId(Request, Response) == 0)
                return Json(new { success = false, message = "Must login to make changes." });

            // The game to check comes from the first posted roster when a list is sent, otherwise
            // from gameId; GameRoster.Repo.Save also stores every row under that first roster's
            // game.
            if (!canManage(rosters != null ? rosters[0].GameId : gameId))
                return Json(new { success = false, message = "Not authorized to change rosters." });

            if (rosters != null)
            {
                // Every roster is validated before any write, so one invalid entry rejects the
                // whole list.
                foreach (var roster in rosters)
                    if (!roster.Valid())
                        return Json(new { success = false, message = "Invalid parameters. Please try again." });

                bool success = GameRoster.Repo.Save(rosters);
                return Json(new { success = success, message = success ? "Rosters saved successfully." : "Database error. Please try again shortly." });
            }
            else if (gameId > 0)
            {
                // A null list with a game id means the rosters were emptied, so every roster row
                // for the game is deleted.
                bool success = GameRoster.Repo.ClearGame(gameId);
                return Json(new { success = success, message = success ? "Rosters saved successfully." : "Database error. Please try again shortly." });
            }
            else
                return Json(new { success = false, message = "No parameters received. Please try again shortly." });
        }

        /// <summary>Whether the signed-in profile manages the game at any level that its box score offers.</summary>
        private bool canManage(int gameId)
        {
            Game.Model game = Repo.GetGame(gameId);
            // A missing game fails before any permission is read.
            return game.GameId > 0 && accessLevel(game) > 0;
        }

        private int accessLevel(Game.Model game)
        {
            int profileId = Util.Helpers.GetProfileId(Request, Response);
            int accessLevel = 0; // unauthorized

            if (profileId > 0)
            {
                var permissions = Permission.Repo.GetPermissions(profileId);

                if (permissions.Count > 0)
                {
                    // Sorting by Type puts admin (0) first, then league and organization (1, 2),
                    // then team (3), and the first match ends the loop, so the broadest permission
                    // wins. Example: a profile holding both the away team and the game's league
                    // gets 3, not 1.
                    foreach (var perm in permissions.OrderBy(p => p.Type))
                    {
                        if (perm.Type == 0) // admin
                        {
                            accessLevel = 3;
                            break;
                        }
                        else if ((perm.Type == 1 || perm.Type == 2) && (perm.ObjectId == game.League.LeagueId || perm.ObjectId == game.League.ParentLeagueId)) // league/org
                        {
                            // A league or organization permission counts when it names the game's
                            // league or that league's parent.
                            accessLevel = 3;
                            break;
                        }
                        else if (perm.Type == 3 && perm.ObjectId == game.AwayId) // team 1
                        {
                            // Level 1 marks the away team and level 2 the home team; a profile
                            // holding both gets whichever team permission comes first, as OrderBy
                            // keeps equal keys in their stored order.
                            accessLevel = 1;
                            break;
                        }
                        else if (perm.Type == 3 && perm.ObjectId == game.HomeId) // team 2
                        {
                            accessLevel = 2;
                            break;
                        }
                    }
                    return accessLevel;
                }
                else
                    return accessLevel;
            }
            else
                return accessLevel;
        }

    }
}
