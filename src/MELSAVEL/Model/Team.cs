/*
 * Loads teams with their season context and computes per-player totals from game events. The
 * roster, stats and schedule readers each build one multi-statement MySQL batch. The first
 * statement reads the team and assigns @lg to its league, and later statements filter on @lg, @tm
 * and @sn, so their order matters. When no season is passed, text replacement makes a statement
 * assign @sn from the league's current season. Util.Data.GetModel fills the team and its named
 * lists, which are then linked together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Data;
using MySql.Data.MySqlClient;

namespace MELSAVEL.Team
{
    public class Repo
    {
        public static string Query = "SELECT tm.TeamId, @lg := tm.LeagueId AS LeagueId, tm.Name, tm.Abbreviation, ts.SeasonId, ts.Active " +
                                     "FROM Teams2 tm INNER JOIN TeamToSeason ts ON ts.TeamId = tm.TeamId INNER JOIN Leagues2 lg ON lg.LeagueId = tm.LeagueId ";

        /// <summary>Gets the roster for a team in a season.</summary>
        /// <param name="teamId">The team ID.</param>
        /// <param name="seasonId">The season ID.</param>
        /// <returns>The roster view model.</returns>
        public static Model GetRoster(int teamId, int? seasonId)
        {
            // These pieces filter on session variables rather than their own parameters. They rely
            // on @lg set by the team statement, and on @sn, which is either bound as a parameter
            // or assigned by the replacement below.
            string seasonQuery = Season.Repo.Query + "WHERE sn.LeagueId = @lg;";
            string teamQuery = Repo.Query + "WHERE tm.LeagueId = @lg AND ts.SeasonId = @sn;";
            string playerQuery = Player.Repo.Query + "WHERE i.TeamId = @tm AND i.SeasonId = @sn;";
            string leagueQuery = League.Repo.Query + "WHERE lg.LeagueId = @lg;";

            // The team statement comes first, so @lg holds the team's league before the season,
            // league and team statements use it.
            string query = Repo.Query + " WHERE tm.TeamId = @tm;" + seasonQuery + leagueQuery + teamQuery + playerQuery;

            MySqlCommand command = new MySqlCommand(query);
            command.Parameters.AddWithValue("@tm", teamId);

            // Without a season, every ts.SeasonId, in the select lists becomes @sn :=
            // lg.CurrentSeason AS SeasonId. The team row then both reports the league's current
            // season and sets @sn for the later statements. A comparison such as ts.SeasonId = @sn
            // has no comma and is left alone.
            if (!seasonId.HasValue) command.CommandText = query.Replace("ts.SeasonId,", "@sn := lg.CurrentSeason AS SeasonId,");
            else command.Parameters.AddWithValue("@sn", seasonId);

            // The names follow the statement order of the batch, with the empty first entry
            // standing for the team row itself.
            Model team = Util.Data.GetModel<Model>(command, new string[] { "", "Seasons", "League", "Teams", "Players" });

            // The league gets the same team list, and its Season is picked from the loaded
            // seasons. With seasonId null and CurrentSeason 12, the season whose SeasonId is 12 is
            // chosen, or null if none matches.
            team.League.Teams = team.Teams;
            team.League.Season = team.Seasons.FirstOrDefault(s => s.SeasonId == (seasonId ?? team.League.CurrentSeason));

            return team;
        }

        /// <summary>Gets the stats for a team in a season.</summary>
        /// <param name="teamId">The team ID.</param>
        /// <param name="seasonId">The season ID.</param>
        /// <returns>The team view model.</returns>
        public static Model GetStats(int teamId, int? seasonId)
        {
            string seasonQuery = Season.Repo.Query + "WHERE sn.LeagueId = @lg;";
            string teamQuery = Repo.Query + "WHERE tm.LeagueId = @lg AND ts.SeasonId = @sn;";
            string playerQuery = Player.Repo.Query + "WHERE i.TeamId = @tm AND i.SeasonId = @sn;";
            // Goals, penalties and game rosters count only from completed games of GameType 0 in
            // the chosen season. Each is joined through Games2 to reach the game's season,
            // completion flag and type.
            string goalQuery = Goal.Repo.Query + "INNER JOIN Games2 gm ON gm.GameId = gl.GameId " +
                                                 "WHERE gl.TeamId = @tm AND gm.Seasonid = @sn AND gm.Completed = 1 AND gm.GameType = 0;";
            string penaltyQuery = Penalty.Repo.Query + "INNER JOIN Games2 gm ON gm.GameId = pn.GameId " +
                                                       "WHERE pn.TeamId = @tm AND gm.SeasonId = @sn AND gm.Completed = 1 AND gm.GameType = 0;";
            string rosterQuery = GameRoster.Repo.Query + "INNER JOIN Games2 gm ON gm.GameId = gr.GameId " +
                                                         "WHERE gr.TeamId = @tm AND gm.SeasonId = @sn AND gm.Completed = 1 AND gm.GameType = 0;";
            string leagueQuery = League.Repo.Query + "WHERE lg.LeagueId = @lg;";


            string query = Repo.Query + " WHERE tm.TeamId = @tm;" + seasonQuery + leagueQuery + teamQuery + playerQuery + goalQuery + penaltyQuery + rosterQuery;
            MySqlCommand command = new MySqlCommand(query);
            command.Parameters.AddWithValue("@tm", teamId);

            // Here the replacement targets lg.CurrentSeason, so @sn is assigned wherever that
            // column is selected. Statements placed after that point read the league's current
            // season.
            if (!seasonId.HasValue) command.CommandText = query.Replace("lg.CurrentSeason", "@sn := lg.CurrentSeason AS CurrentSeason");
            else command.Parameters.AddWithValue("@sn", seasonId);

            Model team = Util.Data.GetModel<Model>(command, new string[] { "", "Seasons", "League", "Teams", "Players", "Goals", "Penalties", "Rosters" });

            team.League.Teams = team.Teams;
            team.League.Season = team.Seasons.FirstOrDefault(s => s.SeasonId == (seasonId ?? team.League.CurrentSeason));
            calculatePlayerStats(team);

            return team;
        }

        /// <summary>Gets the schedule for a team in a season.</summary>
        /// <param name="teamId">The team ID.</param>
        /// <param name="seasonId">The season ID.</param>
        /// <returns>The team model.</returns>
        public static Model GetSchedule(int teamId, int? seasonId = 0)
        {
            string seasonQuery = Season.Repo.Query + "WHERE sn.LeagueId = @lg;";
            string teamQuery = Repo.Query + "WHERE tm.LeagueId = @lg AND ts.SeasonId = @sn;";
            // Removing @sn := from the game select keeps that statement from reassigning @sn, so
            // it filters on the value already set. Games are taken where the team plays either
            // home or away.
            string gameQuery = Game.Repo.Query.Replace("@sn := ", "") + "WHERE gm.SeasonId = @sn AND (gm.HomeId = @tm OR gm.AwayId = @tm);";
            string goalQuery = Goal.Repo.Query + "INNER JOIN Games2 gm ON gm.GameId = gl.GameId WHERE gm.SeasonId = @sn AND (gm.HomeId = @tm OR gm.AwayId = @tm);";
            string shootoutQuery = Shootout.Repo.Query + "INNER JOIN Games2 gm ON gm.GameId = sh.GameId WHERE gm.SeasonId = @sn AND (gm.HomeId = @tm OR gm.AwayId = @tm);";
            string leagueQuery = League.Repo.Query + "WHERE lg.LeagueId = @lg;";


            string query = Repo.Query + " WHERE tm.TeamId = @tm;" + seasonQuery + leagueQuery + teamQuery + gameQuery + goalQuery + shootoutQuery;
            MySqlCommand command = new MySqlCommand(query);
            command.Parameters.AddWithValue("@tm", teamId);

            // A missing season and the default 0 both mean the league's current season; any other
            // value is bound as @sn.
            if (!seasonId.HasValue || seasonId == 0) command.CommandText = query.Replace("lg.CurrentSeason", "@sn := lg.CurrentSeason AS CurrentSeason");
            else command.Parameters.AddWithValue("@sn", seasonId);

            Model team = Util.Data.GetModel<Model>(command, new string[] { "", "Seasons", "League", "Teams", "Games", "Goals", "Shootouts" });

            team.League.Teams = team.Teams;
            // Zero is turned into null before the fallback. So seasonId 0 and null both select the
            // season matching CurrentSeason, while 7 selects season 7.
            team.League.Season = team.Seasons.FirstOrDefault(s => s.SeasonId == ((seasonId != 0 ? seasonId : null) ?? team.League.CurrentSeason));

            // Goals and shootouts are loaded for all of the team's games at once and handed out
            // here by GameId, so each game holds only its own events.
            foreach (Game.Model gm in team.Games)
            {
                gm.Goals = team.Goals.Where(gl => gl.GameId == gm.GameId).ToList();
                gm.Shootouts = team.Shootouts.Where(sh => sh.GameId == gm.GameId).ToList();
            }

            return team;
        }

        /// <summary>Gets a team.</summary>
        /// <param name="teamId">The team ID.</param>
        /// <returns>The team model.</returns>
        public static Model GetTeam(int teamId)
        {
            MySqlCommand command = new MySqlCommand("SELECT TeamId, LeagueId, Name, Abbreviation FROM Teams2 WHERE TeamId = @t;");
            command.Parameters.AddWithValue("@t", teamId);

            return Util.Data.GetModel<Model>(command);
        }

        /// <summary>Gets a team in a given season.</summary>
        /// <param name="teamId">The team ID.</param>
        /// <param name="seasonId">The season ID.</param>
        /// <returns>The team model.</returns>
        public static Model GetTeam(int teamId, int seasonId)
        {
            // The TeamToSeason join makes the lookup succeed only when the team is entered in that
            // season.
            MySqlCommand command = new MySqlCommand("SELECT t.TeamId, t.LeagueId, t.Name, t.Abbreviation FROM Teams2 t " +
                                                    "INNER JOIN TeamToSeason s ON s.TeamId = t.TeamId WHERE t.TeamId = @t AND s.SeasonId = @s;");
            command.Parameters.AddWithValue("@t", teamId);
            command.Parameters.AddWithValue("@s", seasonId);

            return Util.Data.GetModel<Model>(command);
        }

        /// <summary>Gets the teams for a season.</summary>
        /// <param name="seasonId">The season ID.</param>
        /// <returns>The team models.</returns>
        public static List<Model> GetTeams(int seasonId)
        {
            MySqlCommand command = new MySqlCommand("SELECT t.TeamId, t.LeagueId, t.Name, t.Abbreviation FROM Teams2 t " +
                                                    "INNER JOIN TeamToSeason ts ON ts.TeamId = t.TeamId WHERE ts.SeasonId = @s;");
            command.Parameters.AddWithValue("@s", seasonId);

            return Util.Data.GetModels<Model>(command);
        }

        /// <summary>Gets the teams for an array of IDs.</summary>
        /// <param name="teamIds">The team IDs.</param>
        /// <returns>A list of team models.</returns>
        public static List<Model> GetTeams(int[] teamIds)
        {
            // With no IDs there is no query, and an empty list returns directly. Otherwise @t0,
            // @t1 and so on are added, one per ID, and the last comma is trimmed.
            if (teamIds.Length != 0)
            {
                MySqlCommand command = new MySqlCommand("SELECT TeamId, LeagueId, Name, Abbreviation FROM Teams2 WHERE TeamId IN (");

                for (int i = 0; i < teamIds.Length; i++)
                {
                    command.CommandText += "@t" + i + ",";
                    command.Parameters.AddWithValue("@t" + i, teamIds[i]);
                }
                command.CommandText = command.CommandText.Trim(',') + ");";

                return Util.Data.GetModels<Model>(command);
            }
            return new List<Model>();
        }

        /// <summary>Gets the team's admin permissions.</summary>
        /// <param name="teamId">The team ID.</param>
        /// <returns>A list of permission view models.</returns>
        public static List<Permission.ViewModel> GetPermissions(int teamId)
        {
            // Only Type 3 permissions whose object is this team are listed. Each is joined to its
            // profile for a display name built as first name, space, last name.
            MySqlCommand command = new MySqlCommand("SELECT p.PermissionId, p.ProfileId, CONCAT(pr.FirstName, ' ', pr.LastName) AS Name, pr.Email FROM Permissions p INNER JOIN Profiles pr ON pr.ProfileId = p.ProfileId WHERE p.objectId = @t AND p.Type = 3;");
            command.Parameters.AddWithValue("@t", teamId);

            return Util.Data.GetModels<Permission.ViewModel>(command);
        }

        /// <summary>Checks if a profile can manage the given team.</summary>
        /// <param name="teamId">The team ID.</param>
        /// <param name="profileId">The profile ID.</param>
        /// <returns>True/false</returns>
        public static bool Authorized(int teamId, int profileId)
        {
            // This follows the same pattern as the season check, with one more route: a Type 3
            // permission on this team itself. League or parent Type 1 or 2 permissions, and any
            // Type 0 permission, also qualify.
            MySqlCommand command = new MySqlCommand("SELECT p1.PermissionId " +
                                        "FROM Teams2 t " +
                                        "INNER JOIN Leagues2 l ON l.LeagueId = t.LeagueId " +
                                        "LEFT JOIN Permissions p1 ON ((p1.ObjectId = l.LeagueId OR p1.ObjectId = l.ParentLeagueId) AND (p1.Type = 1 OR p1.Type = 2)) OR (p1.ObjectId = t.TeamId AND p1.Type = 3) OR p1.Type = 0 " +
                                        "WHERE t.TeamId = @t AND p1.ProfileId = @p;");
            command.Parameters.AddWithValue("@t", teamId);
            command.Parameters.AddWithValue("@p", profileId);

            return Util.Data.GetInt(command) > 0;
        }

        /// <summary>Calculates the stats for the given players.</summary>
        /// <param name="team">The team that contains players and stats.</param>
        private static void calculatePlayerStats(Model team)
        {
            foreach (Player.Model pl in team.Players)
            {
                // The player's goal involvements are gathered once and then split: scoring counts
                // toward Goals, and either assist slot counts toward Assists.
                IEnumerable<Goal.Model> goals = team.Goals.Where(gl => gl.Scorer == pl.PlayerId || gl.PrimaryAssist == pl.PlayerId || gl.SecondaryAssist == pl.PlayerId);
                IEnumerable<Penalty.Model> penalties = team.Penalties.Where(pn => pn.Player == pl.PlayerId);

                pl.Goals = goals.Count(gl => gl.Scorer == pl.PlayerId);
                pl.Assists = goals.Count(gl => gl.PrimaryAssist == pl.PlayerId || gl.SecondaryAssist == pl.PlayerId);
                pl.Pim = penalties.Sum(pn => pn.GetPim());
                // Games played merges game IDs from rosters, goals and penalties, so a player who
                // appears only on the scoresheet still counts. For example, roster games {1, 2}, a
                // goal in game 3 and a penalty in game 2 give {1, 2, 3}, which is three games.
                pl.GamesPlayed = team.Rosters.Where(gr => gr.PlayerId == pl.PlayerId).Select(gr => gr.GameId).Union(goals.Select(gl => gl.GameId)).Union(penalties.Select(pn => pn.GameId)).Distinct().Count();
            }
        }
    }
}
