/*
 * Reads and writes rows of the Permissions table, where each row grants a profile a role Type over
 * an object id. GetPermission and GetPermissions return bare models, GetPermissionList adds team
 * and league names for display, and Add and Delete change single rows. Model.Valid checks a
 * permission before it is added, and ViewModel carries the joined fields.
 */
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using MELSAVEL.Util;

namespace MELSAVEL.Permission {
	public class Repo
	{
		public static Model GetPermission(int permissionId)
		{
			var cmd = new MySqlCommand("SELECT PermissionId, ProfileId, Type, ObjectId FROM Permissions WHERE PermissionId = @p;");
			cmd.Parameters.AddWithValue("@p", permissionId);
			return Data.GetModel<Model>(cmd);
		}

		public static List<Model> GetPermissions(int profileId)
		{
			var cmd = new MySqlCommand("SELECT PermissionId, ProfileId, Type, ObjectId FROM Permissions WHERE ProfileId = @p;");
			cmd.Parameters.AddWithValue("@p", profileId);
			return Data.GetModels<Model>(cmd);
		}

		/// <summary>
		/// Returns only Type 3 rows, and joins ObjectId as a team id. The inner joins drop rows
		/// whose profile, team or league is missing. ParentName is the league name, followed by ' |
		/// ' and the parent league name when the league has a parent.
		/// </summary>
		public static List<ViewModel> GetPermissionList(int profileId)
		{
			var cmd = new MySqlCommand("SELECT p.PermissionId, p.ProfileId, CONCAT(pr.FirstName, ' ', pr.LastName) AS Name, pr.Email, "+
				"p.Type, p.ObjectId, t.Name AS ObjectName, CONCAT(l.Name, IF(pl.Name IS NULL, '', CONCAT( ' | ', pl.Name))) AS ParentName "+
				"FROM Permissions p INNER JOIN Profiles pr ON pr.ProfileId = p.ProfileId INNER JOIN Teams2 t on t.TeamId = p.ObjectId " +
				"INNER JOIN Leagues2 l on l.LeagueId = t.LeagueId LEFT JOIN Leagues2 pl ON pl.LeagueId = l.ParentLeagueId "+
				"WHERE p.ProfileId = @p AND p.Type = 3;");

			cmd.Parameters.AddWithValue("@p", profileId);
			return Data.GetModels<ViewModel>(cmd);
		}

		public static bool Add(Model perm)
		{
			var cmd = new MySqlCommand("INSERT INTO Permissions (ProfileId, Type, ObjectId) VALUES (@p, @t, @o);");
			cmd.Parameters.AddWithValue("@p", perm.ProfileId);
			cmd.Parameters.AddWithValue("@t", perm.Type);
			cmd.Parameters.AddWithValue("@o", perm.ObjectId);
			return Data.ExecuteCommand(cmd);
		}

		public static bool Delete(int permissionId)
		{
			var cmd = new MySqlCommand("DELETE FROM Permissions WHERE PermissionId = @p;");
			cmd.Parameters.AddWithValue("@p", permissionId);
			return Data.ExecuteCommand(cmd);
		}
	}

	public class ViewModel
	{
		public int PermissionId { get; set; }
		public int ProfileId { get; set; }
		public string Name { get; set; }
		public string Email { get; set; }
		public int Type { get; set; }
		public int ObjectId { get; set; }
		public string ObjectName { get; set; }
		public string ParentName { get; set; }

		/// <summary>
		/// Reads Type as a PermissionType value and shows the enum name with spaces in place of
		/// underscores.
		/// </summary>
		public string Role
		{
			get { return System.Enum.GetName(typeof(Util.PermissionType), Type).Replace("_", " "); }
		}
	}

	public class Model {
		public int PermissionId { get; set; }
		public int ProfileId { get; set; }
		public int Type { get; set; }
		public int ObjectId { get; set; }

		/// <summary>
		/// Type must lie between 0 and 3 and ObjectId must be positive. ProfileId is not checked
		/// here.
		/// </summary>
		public bool Valid()
		{
			// making assumptions in these checks
			if (Type < 0 || Type > 3)
				return false;

			if (ObjectId <= 0)
				return false;

			return true;
		}
	}
}
