/*
 * Reads and writes goal rows in the Goals2 table with parameterized MySQL commands and hands each
 * command to Data, which maps result rows to Goal.Model or executes changes. Reads fetch goals for
 * one game, several games, or a season and game type; writes insert, update, rescore or delete
 * single goals.
 */
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using MELSAVEL.Util;

namespace MELSAVEL.Goal
{
    public class Repo
    {
        /// <summary>
        /// Column list with alias gl, ending in a space so a clause can be appended.
        /// </summary>
        public static string Query = "SELECT gl.GoalId, gl.GameId, gl.TeamId, gl.Period, gl.Time, gl.Scorer, gl.PrimaryAssist, gl.SecondaryAssist, gl.SpecialType " +
                                     "FROM Goals2 gl ";

        /// <summary>
        /// An empty array returns an empty list without querying, since "IN ()" is not valid SQL.
        /// </summary>
        public static List<Model> GetGoals(int[] gameIds)
        {
            if (gameIds.Length == 0)
                return new List<Model>();

            MySqlCommand cmd = new MySqlCommand(
                "SELECT GoalId, GameId, TeamId, Period, Time, Scorer, PrimaryAssist, SecondaryAssist, SpecialType FROM Goals2 WHERE GameId IN (");
            
            // One parameter per id: [4, 9] gives "IN (@g0,@g1" before the closing step.
            for (int i = 0; i < gameIds.Length; i++)
            {
                cmd.CommandText += "@g" + i + ",";
                cmd.Parameters.AddWithValue("@g" + i, gameIds[i]);
            }

            // Trimming drops the trailing comma left by the loop before the list is closed.
            cmd.CommandText = cmd.CommandText.Trim(',') + ");";

            return Data.GetModels<Model>(cmd);
        }

        public static List<Model> GetGoals(int gameId)
        {
            MySqlCommand cmd =
                new MySqlCommand(
                    "SELECT GoalId, GameId, TeamId, Period, Time, Scorer, PrimaryAssist, SecondaryAssist, SpecialType FROM Goals2 WHERE GameId = @g;");
            cmd.Parameters.AddWithValue("@g", gameId);

            return Data.GetModels<Model>(cmd);
        }

        /// <summary>
        /// Loads only team and scorer and assist columns for completed games of one season and game
        /// type, keeping goals where any of the three ids is above 125.
        /// </summary>
        public static List<Model> GetAllGoals(int seasonId, int gameType)
        {
            MySqlCommand cmd =
                new MySqlCommand("SELECT g.TeamId, g.Scorer, g.PrimaryAssist, g.SecondaryAssist " +
                                 "FROM Goals2 g " +
                                 "INNER JOIN Games2 ga ON ga.GameId = g.GameId WHERE ga.SeasonId = @s AND ga.Completed = 1 AND ga.GameType = @g " +
                                 "AND (g.Scorer > 125 || g.PrimaryAssist > 125 || g.SecondaryAssist > 125);");
            cmd.Parameters.AddWithValue("@s", seasonId);
            cmd.Parameters.AddWithValue("@g", gameType);

            return Data.GetModels<Model>(cmd);
        }

        public static bool SaveGoal(Goal.Model goal)
        {
            MySqlCommand cmd = new MySqlCommand();

            // A positive GoalId means an existing row to update; otherwise a new row is inserted.
            // The @g parameter holds GoalId for the update but GameId for the insert.
            if (goal.GoalId > 0)
            {
                // The WHERE clause also matches TeamId, so the update only affects a goal already
                // recorded for the same team.
                cmd.CommandText = string.Format("UPDATE Goals2 SET TeamId = @tId, Period = @p, Time = @t, Scorer = @s, " +
                                                "PrimaryAssist = @pa, SecondaryAssist = @sa, SpecialType = @st WHERE GoalId = @g AND TeamId = @tId;");
                cmd.Parameters.AddWithValue("@g", goal.GoalId);
            }
            else
            {
                cmd.CommandText = string.Format("INSERT INTO Goals2 (GameId, TeamId, Period, Time, Scorer, PrimaryAssist, SecondaryAssist, SpecialType) " +
                                                "VALUES (@g, @tId, @p, @t, @s, @pa, @sa, @st);");
                cmd.Parameters.AddWithValue("@g", goal.GameId);
            }

            cmd.Parameters.AddWithValue("@tId", goal.TeamId);
            cmd.Parameters.AddWithValue("@p", goal.Period);
            cmd.Parameters.AddWithValue("@t", goal.Time);
            cmd.Parameters.AddWithValue("@s", goal.Scorer);
            cmd.Parameters.AddWithValue("@pa", goal.PrimaryAssist);
            cmd.Parameters.AddWithValue("@sa", goal.SecondaryAssist);
            cmd.Parameters.AddWithValue("@st", goal.SpecialType);

            return Data.ExecuteCommand(cmd);
        }

        /// <summary>
        /// Changes only scorer and assists, with the same goal and team match as the update in
        /// SaveGoal.
        /// </summary>
        public static bool UpdatePoints(Goal.Model goal)
        {
            MySqlCommand cmd = new MySqlCommand("UPDATE Goals2 SET Scorer = @s, PrimaryAssist = @pa, SecondaryAssist = @sa WHERE GoalId = @g AND TeamId = @tId;");
            cmd.Parameters.AddWithValue("@g", goal.GoalId);
            cmd.Parameters.AddWithValue("@tId", goal.TeamId);
            cmd.Parameters.AddWithValue("@s", goal.Scorer);
            cmd.Parameters.AddWithValue("@pa", goal.PrimaryAssist);
            cmd.Parameters.AddWithValue("@sa", goal.SecondaryAssist);

            return Data.ExecuteCommand(cmd);
        }

        /// <summary>
        /// Removes the goal by id alone, with no team check.
        /// </summary>
        public static bool DeleteGoal(int goalId)
        {
            MySqlCommand cmd = new MySqlCommand("DELETE FROM Goals2 WHERE GoalId = @g;");
            cmd.Parameters.AddWithValue("@g", goalId);

            return Data.ExecuteCommand(cmd);
        }
    }
}
