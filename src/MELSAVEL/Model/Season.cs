/*
 * Reads and writes season rows in the Seasons2 table and answers whether a profile may manage a
 * season. Two select prefixes exist. The public one is aliased and assigns the MySQL user variable
 * @lg as it reads each row, so other repositories can chain it into multi-statement batches whose
 * later statements filter on @lg. The private one is plain and serves the lookups here. Save picks
 * UPDATE or INSERT from SeasonId and shares one parameter list between both.
 */
using System;
using System.Collections.Generic;
using System.Web;
using MySql.Data.MySqlClient;

namespace MELSAVEL.Season
{
    public class Repo
    {
        public static string Query = "SELECT sn.SeasonId, @lg := sn.LeagueId AS LeagueId, sn.SeasonStart, sn.Year, sn.YearRollover, sn.PeriodCount, sn.PeriodLength, sn.RunningTime, " +
                                                    "sn.TimeElapsed, sn.OlympicPointSystem, sn.MinorPenaltyLength, sn.MajorPenaltyLength, sn.RosterLimit, sn.RosterLockDate FROM Seasons2 sn ";
        /// <summary>
        /// This prefix is unaliased and has no variable assignments. It is used by the lookups in
        /// this class, each of which appends its own WHERE clause.
        /// </summary>
        private static string query = "SELECT SeasonId, LeagueId, SeasonStart, Year, YearRollover, PeriodCount, PeriodLength, RunningTime, " +
                                                    "TimeElapsed, OlympicPointSystem, MinorPenaltyLength, MajorPenaltyLength, RosterLimit, RosterLockDate FROM Seasons2 ";

        /// <summary>Gets a season.</summary>
        /// <param name="seasonId">The season ID.</param>
        /// <returns>A season view model.</returns>
        public static Model GetSeason(int seasonId)
        {
            MySqlCommand command = new MySqlCommand(query + "WHERE SeasonId = @s");
            command.Parameters.AddWithValue("@s", seasonId);

            return Util.Data.GetModel<Model>(command);
        }

        /// <summary>Gets a league's current season.</summary>
        /// <param name="leagueId">The league ID.</param>
        /// <returns>The season ID.</returns>
        public static int GetCurrentSeason(int leagueId)
        {
            MySqlCommand command = new MySqlCommand("SELECT CurrentSeason FROM Leagues2 WHERE LeagueId = @l;");
            command.Parameters.AddWithValue("@l", leagueId);

            return Util.Data.GetInt(command);
        }

        /// <summary>Gets a league's seasons.</summary>
        /// <param name="leagueId">The league ID.</param>
        /// <returns>The seasons.</returns>
        public static List<Model> GetSeasons(int leagueId)
        {
            MySqlCommand command = new MySqlCommand(query + "WHERE LeagueId = @l;");
            command.Parameters.AddWithValue("@l", leagueId);

            return Util.Data.GetModels<Model>(command);
        }

        /// <summary>Saves a season.</summary>
        /// <param name="season">The season.</param>
        /// <returns>Whether or not the season was saved.</returns>
        public static bool Save(Model season)
        {
            MySqlCommand command = new MySqlCommand();

            // A positive SeasonId means the row exists. The UPDATE keys on it and leaves LeagueId
            // unchanged, while the INSERT supplies LeagueId and no SeasonId.
            if (season.SeasonId > 0)
            {
                command.CommandText = "UPDATE Seasons2 SET SeasonStart = @start, Year = @year, YearRollover = @roll, PeriodCount = @pCount, " +
                                                          "PeriodLength = @pLength, RunningTime = @running, TimeElapsed = @elapsed, OvertimeFormat = @ot, " +
                                                          "OlympicPointSystem = @point, Tiebreakers = @tie, MinorPenaltyLength = @min, MajorPenaltyLength = @maj, RosterLimit = @limit, RosterLockDate = @lock WHERE SeasonId = @s;";
                command.Parameters.AddWithValue("@s", season.SeasonId);
            }
            else
            {
                command.CommandText = "INSERT INTO Seasons2 (LeagueId, SeasonStart, Year, YearRollover, PeriodCount, PeriodLength, RunningTime, TimeElapsed, " +
                                                          "OvertimeFormat, OlympicPointSystem, Tiebreakers, MinorPenaltyLength, MajorPenaltyLength, RosterLimit, RosterLockDate) " +
                                                          "VALUES (@l, @start, @year, @roll, @pCount, @pLength, @running, @elapsed, @ot, @point, @tie, @min, @maj, @limit, @lock);";
                command.Parameters.AddWithValue("@l", season.LeagueId);
            }
            // These parameters are common to both statements, so they are added once, after the
            // branch has chosen the SQL text.
            command.Parameters.AddWithValue("@start", season.SeasonStart);
            command.Parameters.AddWithValue("@year", season.Year);
            command.Parameters.AddWithValue("@roll", season.YearRollover);
            command.Parameters.AddWithValue("@pCount", season.PeriodCount);
            command.Parameters.AddWithValue("@pLength", season.PeriodLength);
            command.Parameters.AddWithValue("@running", season.RunningTime);
            command.Parameters.AddWithValue("@elapsed", season.TimeElapsed);
            command.Parameters.AddWithValue("@ot", season.OvertimeFormat);
            command.Parameters.AddWithValue("@point", season.OlympicPointSystem);
            command.Parameters.AddWithValue("@tie", season.Tiebreakers);
            command.Parameters.AddWithValue("@min", season.MinorPenaltyLength);
            command.Parameters.AddWithValue("@maj", season.MajorPenaltyLength);
            command.Parameters.AddWithValue("@limit", season.RosterLimit);
            // Only the date part of RosterLockDate is stored, so a lock date with a time of day is
            // cut back to midnight.
            command.Parameters.AddWithValue("@lock", season.RosterLockDate.Date);

            // The result of Util.Data.ExecuteCommand is passed straight back, and the controller
            // turns false into a server-error message.
            return Util.Data.ExecuteCommand(command);
        }

        /// <summary>Checks if a profile can manage the given season.</summary>
        /// <param name="seasonId">The season ID.</param>
        /// <param name="profileId">The profile ID.</param>
        /// <returns>True/false</returns>
        public static bool Authorized(int seasonId, int profileId)
        {
            // A profile qualifies through a Type 1 or 2 permission on the season's league or on
            // that league's parent. It also qualifies through any Type 0 permission, whatever its
            // object. The WHERE clause then keeps only rows for the given profile.
            MySqlCommand command = new MySqlCommand("SELECT p.PermissionId FROM Seasons2 s INNER JOIN Leagues2 l ON l.LeagueId = s.LeagueId LEFT JOIN Permissions p " +
                                                   "ON ((p.ObjectId = l.LeagueId OR p.ObjectId = l.ParentLeagueId) AND (p.Type = 1 OR p.Type = 2)) OR p.Type = 0 " +
                                                   "WHERE s.SeasonId = @s AND p.ProfileId = @p;");
            command.Parameters.AddWithValue("@s", seasonId);
            command.Parameters.AddWithValue("@p", profileId);

            // Any result that is not a positive permission ID is treated as denied.
            return Util.Data.GetInt(command) > 0;
        }
    }
}
