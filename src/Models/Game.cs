/*
 * Reads and writes games in the MySQL table Games2, building parameterized commands and handing
 * them to the Data helpers. Reads often batch several SELECT statements in one command. Each
 * result set is mapped by name onto the model, and the code then links related records by id in
 * memory. Writes return the boolean result of Data.ExecuteCommand. Authorized is the league-level
 * permission check the controller uses for most edits.
 */
using MELSAVEL.League;
using MELSAVEL.Shared;
using MELSAVEL.Shootout;
using MELSAVEL.Util;
using MELSAVEL.Goal;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace MELSAVEL.Game
{
    public class Repo
    {

        public static String Query = @"SELECT gm.GameId, @sn := gm.SeasonId AS SeasonId, gm.Date, gm.Time, gm.RinkId, gm.SurfaceId, gm.GameType, @away := gm.AwayId AS AwayId, @home := gm.HomeId AS HomeId, gm.Description, gm.Notes, gm.Completed, gm.AwayForfeit, gm.HomeForfeit, CONCAT(IFNULL(rn.Name,'Location TBD'), IF(sf.Name IS NOT NULL, CONCAT(' - ', sf.Name), '')) AS Location, IFNULL(away.Name,'*Team TBD*') AS AwayName, IFNULL(home.Name,'*Team TBD*') AS HomeName FROM Games2 gm LEFT JOIN Rinks rn ON rn.RinkId = gm.Rinkid LEFT JOIN Surfaces sf ON sf.SurfaceId = gm.SurfaceId LEFT JOIN Teams2 away ON away.TeamId = gm.Awayid LEFT JOIN Teams2 home ON home.TeamId = gm.HomeId ";
        /// <summary>
        /// Plain stored columns with no joins or names, for callers that only need the row itself.
        /// </summary>
        private static String query = @"SELECT GameId, SeasonId, Date, Time, RinkId, SurfaceId, GameType, HomeId, AwayId, Description, Notes, Completed, HomeForfeit, AwayForfeit FROM Games2 ";

        public static String ViewModelQuery = @"SELECT g.GameId, g.SeasonId, g.Date, g.Time, g.GameType, r.Name AS RinkName, sf.Name AS SurfaceName, g.AwayId, a.Name AS AwayName, a.Abbreviation AS AwayAbbr, g.HomeId, h.Name AS HomeName, h.Abbreviation AS HomeAbbr, g.Completed, g.Description, g.Notes FROM Games2 g LEFT JOIN Rinks r on r.RinkId = g.RinkId LEFT JOIN Surfaces sf ON sf.SurfaceId = g.SurfaceId LEFT JOIN Teams2 h ON h.TeamId = g.HomeId LEFT JOIN Teams2 a ON a.TeamId = g.AwayId ";
        /// <summary>
        /// Unlike ViewModelQuery, it inner-joins the season and league, so a game whose season or
        /// league row is missing is left out, and it adds season and league names.
        /// </summary>
        public static String viewModelQuery = @"SELECT g.GameId, g.SeasonId, s.SeasonStart AS SeasonStart, s.Year AS SeasonYear, s.YearRollover AS SeasonYearRollover, l.Name, pl.Name AS ParentLeagueName, g.Date, g.Time, g.GameType, r.Name AS RinkName, sr.Name AS SurfaceName, g.HomeId, h.Name AS HomeName, h.Abbreviation AS HomeAbbr, g.AwayId, a.Name AS AwayName, a.Abbreviation AS AwayAbbr, g.Completed, g.Description FROM Games2 g INNER JOIN Seasons2 s ON s.SeasonId = g.SeasonId INNER JOIN Leagues2 l ON l.LeagueId = s.LeagueId LEFT JOIN Leagues2 pl ON pl.LeagueId = l.ParentLeagueId LEFT JOIN Rinks r on r.RinkId = g.RinkId LEFT JOIN Surfaces sr ON sr.SurfaceId = g.SurfaceId LEFT JOIN Teams2 h ON h.TeamId = g.HomeId LEFT JOIN Teams2 a ON a.TeamId = g.AwayId ";

        /// <summary>
        /// Also carries the rink and surface ids and the forfeit flags alongside team names and
        /// abbreviations.
        /// </summary>
        public static String StubQuery = @"SELECT gm.GameId, gm.SeasonId, gm.Date, gm.Time, gm.GameType, r.RinkId, r.Name AS RinkName, sr.SurfaceId, sr.Name AS SurfaceName, gm.HomeId, h.Name AS HomeName, h.Abbreviation AS HomeAbbr, gm.AwayId, a.Name AS AwayName, a.Abbreviation AS AwayAbbr, gm.Completed, gm.Description, gm.AwayForfeit, gm.HomeForfeit FROM Games2 gm LEFT JOIN Rinks r on r.RinkId = gm.RinkId LEFT JOIN Surfaces sr ON sr.SurfaceId = gm.SurfaceId LEFT JOIN Teams2 h ON h.TeamId = gm.HomeId LEFT JOIN Teams2 a ON a.TeamId = gm.AwayId ";

        public static List<Game.Model> GetGames(DateTime date)
        {
            // Replace adds sn.LeagueId to the head of Query, which holds a single SELECT, so each
            // game knows its league; DISTINCT keeps one row per league even when that league plays
            // several games that day. All four statements share @d.
            MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(Query.Replace("SELECT", "SELECT sn.LeagueId, ") + "INNER JOIN Seasons2 sn ON sn.SeasonId = gm.SeasonId WHERE gm.Date = @d;" +
                                                                                              League.Repo.Query.Replace("SELECT", "SELECT DISTINCT") + "INNER JOIN Seasons2 sn ON sn.LeagueId = lg.LeagueId INNER JOIN Games2 gm ON gm.SeasonId = sn.SeasonId WHERE gm.Date = @d;" +
                                                                                              Goal.Repo.Query + "INNER JOIN Games2 gm ON gm.GameId = gl.GameId WHERE gm.Date = @d;" + 
                                                                                              Shootout.Repo.Query + "INNER JOIN Games2 gm ON gm.GameId = sh.GameId WHERE gm.Date = @d;");
            // date.Date drops the time of day so the match is on the calendar date alone.
            cmd.Parameters.AddWithValue("@d", date.Date);

            // The names map the four result sets, in statement order, onto the lists of
            // DatabaseModel.
            DatabaseModel result = Data.GetModel<DatabaseModel>(cmd, new string[] { "Games", "Leagues", "Goals", "Shootouts" });
            foreach (var gm in result.Games)
            {
                // Leagues, goals and shootouts are joined back to their games in memory by id; a
                // game whose league is absent gets null.
                gm.League = result.Leagues.FirstOrDefault(lg => lg.LeagueId == gm.LeagueId);
                gm.Goals = result.Goals.Where(gl => gl.GameId == gm.GameId).ToList();
                gm.Shootouts = result.Shootouts.Where(sh => sh.GameId == gm.GameId).ToList();
            }
            
            return result.Games;
        }

        public static Game.Model GetGame(int gameId)
        {
            // Only @gm is a command parameter; @sn, @away and @home in the later statements are
            // the user variables set by Query, so Query must stay first in the batch.
            MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(Query +
                                                                                               "WHERE gm.GameId = @gm;" +
                                                                                              Season.Repo.Query + "WHERE sn.SeasonId = @sn;" +
                                                                                              League.Repo.Query + "WHERE lg.LeagueId = @lg;" +
                                                                                              Team.Repo.Query + "WHERE ts.SeasonId = @sn;" +
                                                                                              Rink.Repo.Query + "WHERE rn.RinkId = @rn;" +
                                                                                              Rink.Repo.SurfaceQuery + "WHERE sf.SurfaceId = @sf;" +
                                                                                              Goal.Repo.Query + "WHERE gl.GameId = @gm;" +
                                                                                              Penalty.Repo.Query + "WHERE pn.GameId = @gm;" +
                                                                                              Shootout.Repo.Query + "WHERE sh.GameId = @gm;" +
                                                                                              GameRoster.Repo.Query + " WHERE gr.GameId = @gm;" +
                                                                                              Player.Repo.Query + " WHERE i.SeasonId = @sn AND (i.TeamId = @away OR i.TeamId = @home);");
            cmd.Parameters.AddWithValue("@gm", gameId);

            // The empty first name maps the first result set onto the game itself and the rest
            // fill the named members in statement order, so this array must follow the order of
            // the batch.
            var game = Data.GetModel<Game.Model>(cmd, new string[] { "", "Season", "League", "Teams", "Rink", "Surface", "Goals", "Penalties", "Shootouts", "Rosters", "Players" });
            if (game.GameId > 0)
            {
                // Copies the season's teams and the season onto the league object as well.
                game.League.Teams = game.Teams;
                game.League.Season = game.Season;

                // Away and Home are picked from the season's team list, so an unset id or a team
                // not in that season leaves them null.
                if (game.AwayId.HasValue)
                    game.Away = game.Teams.FirstOrDefault(t => t.TeamId == game.AwayId);
                if (game.HomeId.HasValue)
                    game.Home = game.Teams.FirstOrDefault(t => t.TeamId == game.HomeId);
            }

            return game;
        }

        public static List<Game.Model> GetGames(int seasonId, DateTime date)
        {
            MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(query + "WHERE SeasonId = @s AND Date = @d;");
            cmd.Parameters.AddWithValue("@s", seasonId);
            cmd.Parameters.AddWithValue("@d", date.Date);

            return Data.GetModels<Game.Model>(cmd);
        }

        public static List<Game.Model> GetGamesForLeague(int leagueId, DateTime date)
        {
            // Matches the league itself or any league whose parent it is, so an organization id
            // also returns the games of its child leagues.
            MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(Game.Repo.Query + "INNER JOIN Seasons2 s ON s.SeasonId = gm.SeasonId INNER JOIN Leagues2 l ON l.LeagueId = s.LeagueId LEFT JOIN Leagues2 pl ON pl.LeagueId = l.ParentLeagueId WHERE gm.Date = @d AND (l.LeagueId = @l OR pl.LeagueId = @l)");
            cmd.Parameters.AddWithValue("@d", date.Date);
            cmd.Parameters.AddWithValue("@l", leagueId);

            return Data.GetModels<Game.Model>(cmd);
        }

        /// <summary>
        /// Collects today's games for each admin or league/org permission; team permissions add
        /// nothing. Results are concatenated without removing duplicates, so overlapping
        /// permissions, such as admin plus a league, list the same game twice.
        /// </summary>
        public static List<Game.Model> GetGames(List<Permission.Model> permissions)
        {
            List<Game.Model> list = new List<Game.Model>();

            DateTime date = DateTime.Now;
            foreach (var perm in permissions)
            {
                if (perm.Type == 0) // admin
                    list.AddRange(Game.Repo.GetGames(date));
                else if (perm.Type == 1 || perm.Type == 2) // league/org
                    list.AddRange(Game.Repo.GetGamesForLeague(perm.ObjectId, date));
            }
            return list;
        }

        public static bool UpdateGameStatus(int gameId, bool completed)
        {
            // Changes only Completed; forfeit flags and notes stay as they are.
            MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand("UPDATE Games2 SET Completed = @c WHERE GameId = @g");
            cmd.Parameters.AddWithValue("@c", completed);
            cmd.Parameters.AddWithValue("@g", gameId);

            return Data.ExecuteCommand(cmd);
        }

        public static bool SaveGame(Game.Model game)
        {
            MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand();

            // A positive GameId updates the row in place and leaves its SeasonId unchanged;
            // otherwise a new row is inserted under game.SeasonId. Neither branch writes Notes,
            // Completed or the forfeit flags.
            if (game.GameId > 0)
            {
                cmd.CommandText = "UPDATE Games2 SET Date = @d, Time = @t, RinkId = @r, SurfaceId = @s, GameType = @g, HomeId = @h, AwayId = @a, Description = @ds WHERE GameId = @id;";
                cmd.Parameters.AddWithValue("@id", game.GameId);
            }
            else
            {
                cmd.CommandText = "INSERT INTO Games2 (SeasonId, Date, Time, RinkId, SurfaceId, GameType, HomeId, AwayId, Description) VALUES (@sId, @d, @t, @r, @s, @g, @h, @a, @ds);";
                cmd.Parameters.AddWithValue("@sId", game.SeasonId);
            }

            cmd.Parameters.AddWithValue("@d", game.Date);
            cmd.Parameters.AddWithValue("@t", game.Time);
            cmd.Parameters.AddWithValue("@r", game.RinkId);
            cmd.Parameters.AddWithValue("@s", game.SurfaceId);
            cmd.Parameters.AddWithValue("@g", game.GameType);
            cmd.Parameters.AddWithValue("@h", game.HomeId);
            cmd.Parameters.AddWithValue("@a", game.AwayId);
            // Blank or whitespace descriptions are stored as NULL; all others are trimmed.
            cmd.Parameters.AddWithValue("@ds", string.IsNullOrWhiteSpace(game.Description) ? null : game.Description.Trim());

            return Data.ExecuteCommand(cmd);
        }

        public static bool Forfeit(int gameId, bool forfeit, bool home, bool away, string notes)
        {
            // Completed follows the forfeit flag, so adding a forfeit completes the game and
            // removing one reopens it.
            MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand("UPDATE Games2 SET Completed = @c, AwayForfeit = @a, HomeForfeit = @h, Notes = @n WHERE GameId = @g");
            cmd.Parameters.AddWithValue("@g", gameId);
            cmd.Parameters.AddWithValue("@c", forfeit);
            // Removing a forfeit clears both side flags regardless of the home and away arguments.
            cmd.Parameters.AddWithValue("@a", forfeit ? away : false);
            cmd.Parameters.AddWithValue("@h", forfeit ? home : false);
            // Blank notes become NULL; other notes are stored as given, untrimmed.
            cmd.Parameters.AddWithValue("@n", string.IsNullOrWhiteSpace(notes) ? null : notes);

            return Data.ExecuteCommand(cmd);
        }

        public static bool DeleteGame(int gameId)
        {
            // Removes only the Games2 row; this command touches no goals, penalties or rosters.
            MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand("DELETE FROM Games2 WHERE GameId = @g");
            cmd.Parameters.AddWithValue("@g", gameId);

            return Data.ExecuteCommand(cmd);
        }

        public static bool Authorized(int gameId, int profileId)
        {
            bool auth = false;

            // A profile id of 0 is refused without a query.
            if (profileId != 0)
            {
                // check permissions for leagues/orgs
                MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand("SELECT p.PermissionId FROM Games2 g INNER JOIN Seasons2 s ON s.SeasonId = g.SeasonId INNER JOIN Leagues2 l ON l.LeagueId = s.LeagueId LEFT JOIN Permissions p ON((p.ObjectId = l.LeagueId OR p.ObjectId = l.ParentLeagueId) AND(p.Type = 1 OR p.Type = 2)) OR p.Type = 0 WHERE g.GameId = @g AND p.ProfileId = @p");
                cmd.Parameters.AddWithValue("@g", gameId);
                cmd.Parameters.AddWithValue("@p", profileId);

                // Authorization holds when the first PermissionId read is above zero. That takes a
                // league or organization permission (type 1 or 2) on the game's league or its
                // parent, or any admin permission (type 0), held by this profile. Team permissions
                // (type 3) never match.
                auth = Data.GetInt(cmd) > 0;
            }

            return auth;
        }


        /// <summary>
        /// Only attaches to each game the goals and shootouts whose GameId matches, replacing any
        /// lists it already had; it computes nothing from them.
        /// </summary>
        public static void CalculateGameStats(List<Game.Model> games, List<Goal.Model> goals, List<Shootout.Model> shootouts)
        {
            foreach (var gm in games)
            {
                gm.Goals = goals.Where(gl => gl.GameId == gm.GameId).ToList();
                gm.Shootouts = shootouts.Where(sh => sh.GameId == gm.GameId).ToList();
            }
        }
    }
}
