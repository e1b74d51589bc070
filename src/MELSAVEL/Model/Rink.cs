/*
 * Reads rinks and their surfaces from MySQL with parameterized commands and maps each result onto
 * the small Model and SurfaceModel classes through Util.Data. The array-based lookups build an IN
 * list with one parameter per ID. They skip the database entirely when given no IDs and return an
 * empty list instead.
 */
using System;
using System.Collections.Generic;
using System.Web;
using MySql.Data.MySqlClient;

namespace MELSAVEL.Rink
{
    public class Repo
    {
        /// <summary>
        /// Shared select prefixes carry table aliases (rn, sf) and a trailing space, so a caller
        /// can append a WHERE or JOIN clause directly.
        /// </summary>
        public static string Query = "SELECT rn.RinkId, rn.Name, rn.Address, rn.City, rn.State, rn.Postal FROM Rinks rn ";
        public static string SurfaceQuery = "SELECT sf.SurfaceId, sf.RinkId, sf.Name FROM Surfaces sf ";

        /// <summary>Gets a rink.</summary>
        /// <param name="rinkId">The rink ID.</param>
        /// <returns>The rink model.</returns>
        public static Model GetRink(int rinkId)
        {
            MySqlCommand command = new MySqlCommand("SELECT RinkId, Name FROM Rinks WHERE RinkId = @r");
            command.Parameters.AddWithValue("@r", rinkId);

            return Util.Data.GetModel<Model>(command);
        }

        /// <summary>Gets a surface.</summary>
        /// <param name="surfaceId">The surface ID.</param>
        /// <returns>The surface model.</returns>
        public static SurfaceModel GetSurface(int surfaceId)
        {
            MySqlCommand command = new MySqlCommand("SELECT SurfaceId, Name FROM Surfaces WHERE SurfaceId = @s");
            command.Parameters.AddWithValue("@s", surfaceId);

            return Util.Data.GetModel<SurfaceModel>(command);
        }

        /// <summary>Gets the rinks for an array of IDs.</summary>
        /// <param name="rinkIds">The rink IDs.</param>
        /// <returns>A list of rink models.</returns>
        public static List<Model> GetRinks(int[] rinkIds)
        {
            // An empty array returns early because an IN list with no members would not be valid
            // SQL.
            if (rinkIds.Length != 0)
            {
                MySqlCommand command = new MySqlCommand("SELECT RinkId, Name FROM Rinks WHERE RinkId IN (");

                for (int i = 0; i < rinkIds.Length; i++)
                {
                    // Each ID gets its own placeholder. For IDs {5, 9} the text grows to ...IN
                    // (@r0,@r1, and the trim below drops the final comma before closing with );.
                    command.CommandText += "@r" + i + ",";
                    command.Parameters.AddWithValue("@r" + i, rinkIds[i]);
                }
                command.CommandText = command.CommandText.Trim(',') + ");";

                return Util.Data.GetModels<Model>(command);
            }
            return new List<Model>();
        }

        /// <summary>Gets the rinks for a league.</summary>
        /// <param name="leagueId">The league ID.</param>
        /// <returns>A list of league rinks.</returns>
        public static List<Model> GetRinksForLeague(int leagueId)
        {
            // The join on Leagues2 fetches the requested league's row so its ParentLeagueId can be
            // compared. A rink qualifies when it is linked to the league itself or to that parent.
            MySqlCommand command = new MySqlCommand("SELECT r.RinkId, r.Name FROM Rinks r " +
                                                    "INNER JOIN RinkToLeague rtl ON rtl.RinkId = r.RinkId " +
                                                    "INNER JOIN Leagues2 l ON l.LeagueId = @l " +
                                                    "WHERE rtl.LeagueId = @l OR rtl.LeagueId = l.ParentLeagueId;");
            command.Parameters.AddWithValue("@l", leagueId);

            return Util.Data.GetModels<Model>(command);
        }

        /// <summary>Gets the surfaces given a list of rink IDs.</summary>
        /// <param name="rinkIds">The rink IDs.</param>
        /// <returns>A list of surface models.</returns>
        public static List<SurfaceModel> GetSurfaces(int[] rinkIds)
        {
            // This uses the same empty-input rule and IN-list building as GetRinks, but against
            // Surfaces keyed by RinkId, so one rink can yield several surfaces.
            if (rinkIds.Length == 0) return new List<SurfaceModel>();

            MySqlCommand command = new MySqlCommand("SELECT SurfaceId, RinkId, Name FROM Surfaces WHERE RinkId IN (");

            for (int i = 0; i < rinkIds.Length; i++)
            {
                command.CommandText += "@r" + i + ",";
                command.Parameters.AddWithValue("@r" + i, rinkIds[i]);
            }
            command.CommandText = command.CommandText.Trim(',') + ");";

            return Util.Data.GetModels<SurfaceModel>(command);
        }
    }

    public class Model
    {
        public int RinkId { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A surface belongs to one rink through RinkId. GetSurfaces fills it, while GetSurface selects
    /// only SurfaceId and Name, which leaves RinkId at 0.
    /// </summary>
    public class SurfaceModel
    {
        public int SurfaceId { get; set; }
        public int RinkId { get; set; }
        public string Name { get; set; }
    }
}
