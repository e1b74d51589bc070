/*
 * Holds the MySQL queries for players. Players2 holds the people, PlayerToTeam rows place a player
 * on a team for a season, and PlayerInstances rows tie a player to a team instance. Reads go
 * through Data.GetModels or Data.GetModel into Model or ViewModel. Writes return a success flag,
 * except SavePlayer, which writes and reads the row back in one command. Several methods build IN
 * lists with one numbered parameter per id.
 */
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using MELSAVEL.Util;

namespace MELSAVEL.Player {
	public class Repo
	{
		/// <summary>
		/// Ends with a space so GetInstance can append its WHERE clause directly.
		/// </summary>
		public static string Query = 
			"SELECT i.InstanceId, p.PlayerId, i.TeamId, p.FirstName, p.LastName, i.Number, i.Position "+
			"FROM Players2 p INNER JOIN PlayerToTeam i ON i.PlayerId = p.PlayerId ";

		/// <summary>
		/// Has no trailing space, so any text appended to it needs its own leading space.
		/// </summary>
		public static string StatsQuery =
			"SELECT pl.PlayerId, pt.TeamId, CONCAT(pl.FirstName, ' ', pl.LastName) AS Name, pt.Number " + 
			"FROM Players2 pl INNER JOIN PlayerToTeam pt ON pt.PlayerId = pl.PlayerId";

		/// <summary>
		/// Shared by GetPlayer and SavePlayer; the trailing space lets a WHERE clause follow.
		/// </summary>
		private static string playerQuery =
			"SELECT * FROM Players2 ";

		public static Model GetPlayer(int playerId)
		{
			var cmd = new MySqlCommand(playerQuery  + "WHERE PlayerId = @p");
			cmd.Parameters.AddWithValue("@p", playerId);
			return Data.GetModel<Model>(cmd);
		}

		/// <summary>
		/// An empty array returns early, because the IN list would otherwise be empty. The season
		/// parameter is added after the loop, and since parameters are named, their order does not
		/// matter.
		/// </summary>
		public static List<Model> GetPlayers(int[] teamIds, int seasonId)
		{
			if (teamIds.Length == 0)
				return new List<Model>();

			var q = "SELECT p.PlayerId, i.TeamId, p.FirstName, p.LastName, i.Number, i.Position " +
			        "FROM Players2 p INNER JOIN PlayerToTeam i ON i.PlayerId = p.PlayerId " +
			        "WHERE i.SeasonId = @s AND i.TeamId IN(";
			var cmd = new MySqlCommand(q);

			for (var i = 0; i < teamIds.Length; ++i)
			{
				cmd.CommandText += "@t" + i + ",";
				cmd.Parameters.AddWithValue("@t" + i, teamIds[i]);
			}
			cmd.CommandText = cmd.CommandText.Trim(',') + ");";
			cmd.Parameters.AddWithValue("@s", seasonId);

			return Data.GetModels<Model>(cmd);
		}

		public static List<Model> GetPlayers(int teamId, int seasonId)
		{
			// Unlike the array overload, this also selects InstanceId and SeasonId. InstanceId is
			// the key that SaveInstance and RemoveInstance work with.
			var cmd = new MySqlCommand("SELECT i.InstanceId, p.PlayerId, i.TeamId, i.SeasonId, p.FirstName, p.LastName, i.Number, i.Position " + 
			                           "FROM Players2 p INNER JOIN PlayerToTeam i ON i.PlayerId = p.PlayerId " +
			                           "WHERE i.TeamId = @t AND i.SeasonId = @s");
			cmd.Parameters.AddWithValue("@t", teamId);
			cmd.Parameters.AddWithValue("@s", seasonId);
			return Data.GetModels<Model>(cmd);
		}

		public static List<Model> GetPlayerInstances(int teamInstanceId)
		{
			// The LEFT JOIN keeps an instance row even when no Players2 row matches, leaving the
			// player columns empty.
			var cmd = new MySqlCommand(
				"SELECT i.PlayerInstanceId, i.TeamInstanceId, i.PlayerId, p.ProfileId, p.FirstName, p.LastName, i.Number, i.Position, i.Sub, p.BirthDate, p.HomeCity, p.HomeRegion, p.LeftHanded, p.Height, p.Weight " +
				"FROM PlayerInstances i LEFT JOIN Players2 p ON p.PlayerId = i.PlayerId WHERE i.TeamInstanceId = @t;");
			cmd.Parameters.AddWithValue("@t", teamInstanceId);
			return Data.GetModels<Model>(cmd);
		}

		/// <summary>
		/// A teamId of 0 or less drops the team filter and returns every player placed on any team
		/// in the season. Name is first and last name joined by a space.
		/// </summary>
		public static List<ViewModel> GetViewModels(int seasonId, int teamId = 0)
		{
			var cmd = new MySqlCommand("SELECT p.PlayerId, i.TeamId, CONCAT(p.FirstName, ' ', p.LastName) AS Name, i.Number " +
								"FROM Players2 p INNER JOIN PlayerToTeam i ON i.PlayerId = p.PlayerId " +
								"WHERE i.SeasonId = @s");
			cmd.Parameters.AddWithValue("@s", seasonId);

			if (teamId > 0)
			{
				cmd.CommandText += " AND i.TeamId = @t";
				cmd.Parameters.AddWithValue("@t", teamId);
			}

			return Data.GetModels<ViewModel>(cmd);
		}


		public static List<Model> GetPlayerInstances(params int[] ids)
		{
			var q = "SELECT i.PlayerInstanceId, i.TeamInstanceId, i.PlayerId, p.ProfileId, p.FirstName, p.LastName, i.Number, i.Position, i.Sub, p.BirthDate, p.HomeCity, p.HomeRegion, p.LeftHanded, p.Height, p.Weight " +
			        "FROM PlayerInstances i LEFT JOIN Players2 p ON p.PlayerId = i.PlayerId " +
			        "WHERE i.TeamInstanceId IN (";

			var cmd = new MySqlCommand();
			for (var i = 0; i < ids.Length; ++i)
			{
				cmd.CommandText += "@t" + i + ",";
				cmd.Parameters.AddWithValue("@t" + i, ids[i]);
			}
			cmd.CommandText = q + cmd.CommandText.Trim(',') + ");";

			return Data.GetModels<Model>(cmd);
		}

		public static List<Model> FindPlayers(string firstName, string lastName)
		{
			// Strips apostrophes from both the stored names ('''' is a quoted single quote) and
			// the search terms, so O'Neil and ONeil match each other. The surrounding % signs let
			// a term match anywhere in the name. A null firstName becomes %%, which matches any
			// first name, but lastName must not be null.
			var cmd = new MySqlCommand("SELECT * FROM Players2 "+
				"WHERE REPLACE(FirstName,'''','') LIKE @f AND REPLACE(LastName,'''','') LIKE @l;");
			cmd.Parameters.AddWithValue("@f", "%" + (firstName ?? "").Trim().Replace("'","") + "%");
			cmd.Parameters.AddWithValue("@l", "%" + lastName.Trim().Replace("'", "") + "%");
			return Data.GetModels<Model>(cmd);
		}

		//
		// misc
		//
		public static List<Permission.ViewModel> GetPermissions(int teamId)
		{
			// Fills only the id, profile, name and email fields of Permission.ViewModel. The type
			// is fixed at 3, the team permission on this team.
			var cmd = new MySqlCommand("SELECT p.PermissionId, p.ProfileId, CONCAT(pr.FirstName, ' ', pr.LastName) AS Name, pr.Email "+
				"FROM Permissions p INNER JOIN Profiles pr ON pr.ProfileId = p.ProfileId INNER JOIN Teams2 t on t.TeamId = p.ObjectId "+
				"WHERE p.ObjectId = @t AND p.Type = 3;");
			cmd.Parameters.AddWithValue("@t", teamId);
			return Data.GetModels<Permission.ViewModel>(cmd);
		}

		// database functions
		public static Model SavePlayer(Model player)
		{
			var cmd = new MySqlCommand();
			// A positive PlayerId updates that row; otherwise a new row is inserted.
			if (player.PlayerId > 0)
			{
				cmd.CommandText = "UPDATE Players2 SET ProfileId = @pr, FirstName = @f, LastName = @l, BirthDate = @b, " +
				                  "HomeCity = @c, HomeRegion = @r, Height = @h, Weight = @w, LeftHanded = @left " +
				                  "WHERE PlayerId = @p;";
				cmd.Parameters.AddWithValue("@p", player.PlayerId);
			}
			else
				cmd.CommandText =
					"INSERT INTO Players2 (ProfileId, FirstName, LastName, BirthDate, HomeCity, HomeRegion, Height, Weight, LeftHanded) " +
					"VALUES (@pr, @f, @l, @b, @c, @r, @h, @w, @left);";

			// Appends a second statement that selects the saved row, by @p after an update or by
			// LAST_INSERT_ID() after an insert, so the method returns the stored player in one
			// round trip. For PlayerId 12 the text ends in ...WHERE PlayerId = @p;SELECT * FROM
			// Players2 WHERE PlayerId = @p;.
			cmd.CommandText += Repo.playerQuery +
			                   "WHERE PlayerId = " + (player.PlayerId > 0 ? "@p;" : "LAST_INSERT_ID();");

			cmd.Parameters.AddWithValue("@pr", player.ProfileId);
			cmd.Parameters.AddWithValue("@f", player.FirstName.Trim());
			cmd.Parameters.AddWithValue("@l", player.LastName.Trim());
			cmd.Parameters.AddWithValue("@b", player.BirthDate);
			// A blank or whitespace-only city is stored as NULL, while first and last names are
			// trimmed.
			cmd.Parameters.AddWithValue("@c", string.IsNullOrWhiteSpace(player.HomeCity) ? null : player.HomeCity.Trim());
			cmd.Parameters.AddWithValue("@r", player.HomeRegion);
			cmd.Parameters.AddWithValue("@h", player.Height);
			cmd.Parameters.AddWithValue("@w", player.Weight);
			cmd.Parameters.AddWithValue("@left", player.LeftHanded);
			return Data.GetModel<Model>(cmd);
		}

		public static bool SaveInstance(Model player)
		{
			var cmd = new MySqlCommand();
			// A positive InstanceId updates the player, number and position of an existing entry.
			// The update also matches TeamId, so entries of other teams stay unchanged. Otherwise
			// a new entry is inserted with team and season, which an update never changes.
			if (player.InstanceId > 0)
			{
				cmd.CommandText = "UPDATE PlayerToTeam SET PlayerId = @p, Number = @n, Position = @pos WHERE InstanceId = @i AND TeamId = @t;";
				cmd.Parameters.AddWithValue("@i", player.InstanceId);
				cmd.Parameters.AddWithValue("@t", player.TeamId);
			}
			else
			{
				cmd.CommandText = "INSERT INTO PlayerToTeam (PlayerId, TeamId, SeasonId, Number, Position) VALUES (@p, @t, @s, @n, @pos);";
				cmd.Parameters.AddWithValue("@t", player.TeamId);
				cmd.Parameters.AddWithValue("@s", player.SeasonId);
			}

			cmd.Parameters.AddWithValue("@p", player.PlayerId);
			cmd.Parameters.AddWithValue("@n", player.Number);
			cmd.Parameters.AddWithValue("@pos", player.Position);
			return Data.ExecuteCommand(cmd);
		}

		public static Model GetInstance(int instanceId)
		{
			// Query ends with a space, so the WHERE clause can follow directly.
			var cmd = new MySqlCommand(Query + "WHERE i.InstanceId = @i;");
			cmd.Parameters.AddWithValue("@i", instanceId);
			return Data.GetModel<Model>(cmd);
		}

		public static bool RemoveInstance(int instanceId)
		{
			var cmd = new MySqlCommand("DELETE FROM PlayerToTeam WHERE InstanceId = @i;");
			cmd.Parameters.AddWithValue("@i", instanceId);
			return Data.ExecuteCommand(cmd);
		}
	}
}
