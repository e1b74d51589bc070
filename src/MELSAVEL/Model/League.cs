using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;

namespace MELSAVEL.League
{
    public class Repo
    {
        /// <summary>
        /// The self-join fills ParentLeagueName. The trailing space lets a WHERE clause be
        /// appended.
        /// </summary>
        public static string Query = "SELECT lg.LeagueId, lg.ParentLeagueId, lg.Name, lg.Abbreviation, lg.Logo, lg.CurrentSeason, lg.Contact, lg.Rules, lg.SponsorImage, lg.SponsorLink, " +
                                     "lg.Active, pl.Name AS ParentLeagueName FROM Leagues2 lg LEFT JOIN Leagues2 pl ON pl.LeagueId = lg.ParentLeagueId ";

        // games of the season, and their goals and shootouts; @sn is the season
        private static string gameQuery = Game.Repo.Query.Replace("@sn := ", "") + "WHERE gm.SeasonId = @sn ORDER BY gm.Date, gm.Time;" +
                                          ofGames(Goal.Repo.Query, "gl", "gm.SeasonId = @sn;") +
                                          ofGames(Shootout.Repo.Query, "sh", "gm.SeasonId = @sn;");
        private static string statsFilter = "gm.SeasonId = @sn AND gm.Completed = 1 AND gm.GameType = 0;";

        /// <summary>A repository's query, over rows of alias, limited to the games that the filter selects.</summary>
        private static string ofGames(string query, string alias, string filter)
        {
            // The filter must bring its own ';', since each piece is appended into one batch.
            return query + "INNER JOIN Games2 gm ON gm.GameId = " + alias + ".GameId WHERE " + filter;
        }

        /// <summary>Gets a league with its current season's teams.</summary>
        /// <param name="leagueId">The league ID.</param>
        /// <returns>The league model.</returns>
        public static Model GetLeague(int leagueId)
        {
            // With no query and no names, only the league, seasons and teams result sets are read.
            return getLeague(leagueId, null, "", new string[0]);
        }

        /// <summary>Gets a league with its current season's games.</summary>
        /// <param name="leagueId">The league ID.</param>
        /// <returns>The league model.</returns>
        public static Model GetOverview(int leagueId)
        {
            // Names must follow the order of the result sets in gameQuery: games, goals,
            // shootouts.
            Model league = getLeague(leagueId, null, gameQuery, new string[] { "Games", "Goals", "Shootouts" });
            Game.Repo.CalculateGameStats(league.Games, league.Goals, league.Shootouts);
            return league;
        }

        /// <summary>Gets a league with the standings of a season.</summary>
        /// <param name="leagueId">The league ID.</param>
        /// <param name="seasonId">The season ID, or null for the current season.</param>
        /// <returns>The league model.</returns>
        public static Model GetStandings(int leagueId, int? seasonId)
        {
            // Removing "@sn := " keeps this statement from assigning @sn, so it reads the value
            // the league statement set.
            string query = Game.Repo.Query.Replace("@sn := ", "") + "WHERE " + statsFilter +
                           ofGames(Goal.Repo.Query, "gl", statsFilter) +
                           ofGames(Shootout.Repo.Query, "sh", statsFilter) +
                           ofGames(Penalty.Repo.Query, "pn", statsFilter);

            // Names follow the statement order above.
            Model league = getLeague(leagueId, seasonId, query, new string[] { "Games", "Goals", "Shootouts", "Penalties" });
            league.CalculateTeamStats();
            return league;
        }

        /// <summary>Gets a league with the schedule of a season, and the rinks to play at.</summary>
        /// <param name="leagueId">The league ID.</param>
        /// <param name="seasonId">The season ID, or null for the current season.</param>
        /// <returns>The league model.</returns>
        public static Model GetSchedule(int leagueId, int? seasonId)
        {
            Model league = getLeague(leagueId, seasonId, gameQuery, new string[] { "Games", "Goals", "Shootouts" });
            Game.Repo.CalculateGameStats(league.Games, league.Goals, league.Shootouts);

            league.Rinks = Rink.Repo.GetRinksForLeague(leagueId);
            league.Surfaces = Rink.Repo.GetSurfaces(league.Rinks.Select(rn => rn.RinkId).ToArray());
            return league;
        }

        /// <summary>Gets a league with the point leaders of a season.</summary>
        /// <param name="leagueId">The league ID.</param>
        /// <param name="seasonId">The season ID, or null for the current season.</param>
        /// <returns>The league model.</returns>
        public static Model GetPointLeaders(int leagueId, int? seasonId)
        {
            string query = Player.Repo.Query + "WHERE i.SeasonId = @sn;" +
                           ofGames(Goal.Repo.Query, "gl", statsFilter) +
                           ofGames(Penalty.Repo.Query, "pn", statsFilter) +
                           ofGames(GameRoster.Repo.Query, "gr", statsFilter);

            Model league = getLeague(leagueId, seasonId, query, new string[] { "Players", "Goals", "Penalties", "Rosters" });
            league.CalculateLeaders();
            return league;
        }

        /// <summary>Checks if a profile can manage the given league.</summary>
        /// <param name="leagueId">The league ID.</param>
        /// <param name="profileId">The profile ID.</param>
        /// <returns>True/false</returns>
        public static bool Authorized(int leagueId, int profileId)
        {
            // Type 0 permissions match any league. Types 1 and 2 match the league or its parent.
            MySqlCommand command = new MySqlCommand("SELECT p.PermissionId FROM Leagues2 l LEFT JOIN Permissions p " +
                                                   "ON ((p.ObjectId = l.LeagueId OR p.ObjectId = l.ParentLeagueId) AND (p.Type = 1 OR p.Type = 2)) OR p.Type = 0 " +
                                                   "WHERE l.LeagueId = @l AND p.ProfileId = @p;");
            command.Parameters.AddWithValue("@l", leagueId);
            command.Parameters.AddWithValue("@p", profileId);

            return Util.Data.GetInt(command) > 0;
        }

        /// <summary>Gets a league, its seasons, the given season and its teams, then the result sets of a query over the season @sn.</summary>
        private static Model getLeague(int leagueId, int? seasonId, string query, string[] names)
        {
            // @sn is a MySQL user variable set in the first statement from @s, or from the
            // league's current season when @s is null. Later statements in the batch read it, so
            // the league statement must stay first.
            MySqlCommand command = new MySqlCommand(Query.Replace("lg.CurrentSeason", "lg.CurrentSeason, @sn := IFNULL(@s, lg.CurrentSeason) AS SeasonId") + "WHERE lg.LeagueId = @l;" +
                                                    Season.Repo.Query + "WHERE sn.LeagueId = @l;" +
                                                    Team.Repo.Query + "WHERE ts.SeasonId = @sn;" + query);
            command.Parameters.AddWithValue("@l", leagueId);
            command.Parameters.AddWithValue("@s", seasonId);

            // The result sets are named in statement order, and the empty name is the league row
            // itself.
            Model league = Util.Data.GetModel<Model>(command, new string[] { "", "Seasons", "Teams" }.Concat(names).ToArray());
            // Season stays null if the id is not among the league's seasons.
            league.Season = league.Seasons.FirstOrDefault(sn => sn.SeasonId == (seasonId ?? league.CurrentSeason));
            return league;
        }
    }
}
