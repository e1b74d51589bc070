/*
 * Runs the MySQL statements for the Penalties2 table: reads by one or many games,
 * insert-or-update, a player-only update and delete. Each method fills a parameterized command and
 * hands it to Data, which either executes it or maps the rows to models.
 */
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using MELSAVEL.Util;

namespace MELSAVEL.Penalty
{
	public class Repo
	{
		/// <summary>
		/// Ends with a space so a caller can append a WHERE clause directly.
		/// </summary>
		public static string Query =
			"SELECT pn.PenaltyId, pn.GameId, pn.TeamId, pn.Period, pn.Time, pn.Player, pn.Offense, pn.PenaltyType " +
			"FROM Penalties2 pn ";

		public static List<Model> GetPenalties(int gameId)
		{
			// The column list leaves out GameId even though rows are filtered by it.
			var cmd = new MySqlCommand("SELECT PenaltyId, TeamId, Period, Time, Player, Offense, PenaltyType FROM Penalties2 WHERE GameId = @g;");
			cmd.Parameters.AddWithValue("@g", gameId);
			return Data.GetModels<Model>(cmd);
		}

		public static List<Model> GetPenalties(int[] gameIds)
		{
			// An empty array returns early, because the built statement would otherwise end in IN
			// ();, which MySQL rejects.
			if (gameIds.Length == 0)
				return new List<Model>();

			var cmd = new MySqlCommand("SELECT PenaltyId, TeamId, Period, Time, Player, Offense, PenaltyType FROM Penalties2 WHERE GameId IN (");
			// Adds one placeholder per id, so {4, 9} becomes IN (@g0,@g1); once the trailing comma
			// is trimmed.
			for (var i = 0; i < gameIds.Length; ++i)
			{
				cmd.CommandText += "@g" + i + ",";
				cmd.Parameters.AddWithValue("@g" + i, gameIds[i]);
			}
			cmd.CommandText = cmd.CommandText.Trim(',') + ");";
			return Data.GetModels<Model>(cmd);
		}

		public static bool Save(Model penalty)
		{
			var cmd = new MySqlCommand();
			// A positive PenaltyId updates the row; anything else inserts. The update also matches
			// TeamId, so a row belonging to another team is left untouched. GameId is written only
			// on insert.
			if (penalty.PenaltyId > 0)
			{
				cmd.CommandText = "UPDATE Penalties2 SET TeamId = @tId, Period = @p, Time = @t, Player = @pl, Offense = @o, PenaltyType = @type WHERE PenaltyId = @pId AND TeamId = @tId;";
				cmd.Parameters.AddWithValue("@pId", penalty.PenaltyId);
			}
			else
			{
				cmd.CommandText = "INSERT INTO Penalties2 (GameId, TeamId, Period, Time, Player, Offense, PenaltyType) VALUES (@g, @tId, @p, @t, @pl, @o, @type);";
				cmd.Parameters.AddWithValue("@g", penalty.GameId);
			}
			cmd.Parameters.AddWithValue("@tId", penalty.TeamId);
			cmd.Parameters.AddWithValue("@p", penalty.Period);
			cmd.Parameters.AddWithValue("@t", penalty.Time);
			cmd.Parameters.AddWithValue("@pl", penalty.Player);
			cmd.Parameters.AddWithValue("@o", penalty.Offense);
			cmd.Parameters.AddWithValue("@type", penalty.PenaltyType);

			return Data.ExecuteCommand(cmd);
		}

		public static bool UpdatePlayer(Model penalty)
		{
			// Also matches TeamId, so only a penalty of the submitted team changes.
			var cmd = new MySqlCommand("UPDATE Penalties2 SET Player = @pl WHERE PenaltyId = @p AND TeamId = @tId;");
			cmd.Parameters.AddWithValue("@p", penalty.PenaltyId);
			cmd.Parameters.AddWithValue("@tId", penalty.TeamId);
			cmd.Parameters.AddWithValue("@pl", penalty.Player);
			return Data.ExecuteCommand(cmd);
		}

		public static bool DeletePenalty(int penaltyId)
		{
			var cmd = new MySqlCommand("DELETE FROM Penalties2 WHERE PenaltyId = @p;");
			cmd.Parameters.AddWithValue("@p", penaltyId);
			return Data.ExecuteCommand(cmd);
		}
	}
}
