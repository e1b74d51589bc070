/*
 * Holds one player's roster entry for a team in a game and stores a game's rosters. Save replaces
 * every row of a game at once: it deletes them and inserts the posted list in one multi-row
 * statement. ClearGame only deletes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace MELSAVEL.GameRoster
{
    public class Model
    {
        public int RosterId { get; set; }
        public int GameId { get; set; }
        public int TeamId { get; set; }
        public int PlayerId { get; set; }
        public int? Number { get; set; }
        public String Name { get; set; }
        public int Goals { get; set; }
        public int Assists { get; set; }
        public int Pim { get; set; }
        /// <summary>
        /// Derived, not stored: goals plus assists.
        /// </summary>
        public int Points { get { return Goals + Assists; } }

        /// <summary>
        /// RosterId may be 0, PlayerId must be above 200, TeamId and GameId must be positive, and
        /// Number, when given, must be 0 to 199.
        /// </summary>
        public bool Valid()
        {
            if (RosterId < 0)
                return false;

            if (PlayerId <= 200)
                return false;

            if (TeamId <= 0)
                return false;

            if (GameId <= 0)
                return false;

            if (Number != null && (Number < 0 || Number > 199))
                return false;

            return true;
        }
    }

    public class Repo
    {
        /// <summary>
        /// Reads no Name or stat columns, so those stay at their defaults on loaded rows.
        /// </summary>
        public static String Query = "SELECT gr.RosterId, gr.GameId, gr.TeamId, gr.PlayerId, gr.Number FROM GameRosters gr ";

        public static List<Model> GetGameRosters(int gameId)
        {
            MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand(Query + "WHERE gr.GameId = @gm;");
            cmd.Parameters.AddWithValue("@gm", gameId);
            return MELSAVEL.Util.Data.GetModels<Model>(cmd);
        }
        
        public static bool Save(List<Model> rosters)
        {
            MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand("DELETE FROM GameRosters WHERE GameId = @g;INSERT INTO GameRosters (GameId, TeamId, PlayerId, Number) VALUES ");
            // Every row is stored under the first roster's GameId through @g; the GameId of later
            // entries is not read.
            cmd.Parameters.AddWithValue("@g", rosters.FirstOrDefault().GameId);

            int i = 0;
            foreach (var ros in rosters)
            {
                // Each row gets numbered parameters; with two rosters the text ends "(@g, @t0,
                // @p0, @n0),(@g, @t1, @p1, @n1)," and the trailing comma is trimmed below.
                cmd.CommandText += String.Format("(@g, @t{0}, @p{0}, @n{0}),", i);
                cmd.Parameters.AddWithValue("@t" + i, ros.TeamId);
                cmd.Parameters.AddWithValue("@p" + i, ros.PlayerId);
                cmd.Parameters.AddWithValue("@n" + i, ros.Number);
                i++;
            }

            cmd.CommandText = cmd.CommandText.Trim(',');
            // The delete and the insert are sent as one command through ExecuteTransaction.
            return MELSAVEL.Util.Data.ExecuteTransaction(cmd);
        }

        public static bool ClearGame(int gameId)
        {
            MySql.Data.MySqlClient.MySqlCommand cmd = new MySql.Data.MySqlClient.MySqlCommand("DELETE FROM GameRosters WHERE GameId = @g;");
            cmd.Parameters.AddWithValue("@g", gameId);

            return MELSAVEL.Util.Data.ExecuteCommand(cmd);
        }
    }
}
