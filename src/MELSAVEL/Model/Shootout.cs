/*
 * Maps shootout rows, each one team's attempt in a game and whether it scored.
 */
namespace MELSAVEL.Shootout
{
    public class Repo
    {
        /// <summary>
        /// The trailing space lets callers append a WHERE clause.
        /// </summary>
        public static string Query = "SELECT sh.GameId, sh.TeamId, sh.Scored FROM Shootouts sh ";
    }

    public class Model
    {
        public int GameId { get; set; }
        public int TeamId { get; set; }
        public bool Scored { get; set; }
    }
}
