using MySql.Data.MySqlClient;

namespace MELSAVEL.Roster
{
    public class Repo
    {
        /// <summary>Changes who played in a game, in one transaction.</summary>
        /// <param name="gameId">The game ID.</param>
        /// <param name="homeId">The home team ID.</param>
        /// <param name="awayId">The away team ID.</param>
        /// <param name="removed">The players to take off the game's rosters.</param>
        /// <param name="added">The players to add for the home team.</param>
        /// <param name="addedAway">The players to add for the away team.</param>
        /// <returns>Whether or not the rosters were saved.</returns>
        public static bool SaveRoster(int gameId, int homeId, int awayId, int[] removed, int[] added, int[] addedAway)
        {
            MySqlCommand command = new MySqlCommand();
            command.Parameters.AddWithValue("@g", gameId);
            command.Parameters.AddWithValue("@h", homeId);
            command.Parameters.AddWithValue("@a", awayId);

            for (int i = 0; i < removed.Length; i++)
            {
                command.CommandText += "DELETE FROM GameRosters WHERE GameId = @g AND PlayerId = @r" + i + ";";
                command.Parameters.AddWithValue("@r" + i, removed[i]);
            }
            for (int i = 0; i < added.Length; i++)
            {
                command.CommandText += "INSERT INTO GameRosters (GameId, TeamId, PlayerId) VALUES (@g, @h, @p" + i + ");";
                command.Parameters.AddWithValue("@p" + i, added[i]);
            }
            for (int i = 0; i < addedAway.Length; i++)
            {
                command.CommandText += "INSERT INTO GameRosters (GameId, TeamId, PlayerId) VALUES (@g, @a, @q" + i + ");";
                command.Parameters.AddWithValue("@q" + i, addedAway[i]);
            }

            return command.CommandText.Length == 0 || Util.Data.ExecuteTransaction(command);
        }
    }
}
