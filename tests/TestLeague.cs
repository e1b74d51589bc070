/*
 * Builds a throwaway league in the database through Site's static helpers and keeps the generated
 * ids, so tests can add games and goals and sign in team managers. Game, Goal and Manager only
 * index into the Teams and Players arrays the constructor fills; team indexes run 0 to 3 and
 * player slots 0 to 1, and anything else throws.
 */
namespace MELSAVEL.Tests
{
    /// <summary>A league of a test's own: one current season, four teams, two players on each.</summary>
    public class TestLeague
    {
        public readonly int LeagueId, SeasonId;
        public readonly int[] Teams = new int[4];
        public readonly string[] TeamNames = new string[4];
        /// <summary>
        /// Indexed [team, slot]; Goal uses slot 0 as scorer and slot 1 as assister.
        /// </summary>
        public readonly int[,] Players = new int[4, 2];
        public readonly string Name = Site.Unique("League ");

        public TestLeague()
        {
            LeagueId = Site.Insert("INSERT INTO Leagues2 (Name, Active) VALUES (@0, TRUE)", Name);
            SeasonId = Site.Insert("INSERT INTO Seasons2 (LeagueId, SeasonStart, Year, RosterLockDate) VALUES (@0, 1, 2030, '2031-01-31')", LeagueId);
            // The season row needs the league id, so the league is inserted first and linked to
            // its season afterwards.
            Site.Sql("UPDATE Leagues2 SET CurrentSeason = @0 WHERE LeagueId = @1", SeasonId, LeagueId);
            for (int t = 0; t < 4; t++)
            {
                TeamNames[t] = Site.Unique("Team" + t + " ");
                Teams[t] = Site.Insert("INSERT INTO Teams2 (LeagueId, Name, Abbreviation) VALUES (@0, @1, @2)", LeagueId, TeamNames[t], "T" + t);
                Site.Sql("INSERT INTO TeamToSeason (TeamId, SeasonId) VALUES (@0, @1)", Teams[t], SeasonId);
                for (int p = 0; p < 2; p++)
                {
                    Players[t, p] = Site.Insert("INSERT INTO Players2 (FirstName, LastName) VALUES (@0, @1)", "P" + t + p, Site.Unique("Last"));
                    // Numbers are 10*t+p+1, so team 2's second player wears 22, and no two players
                    // in the league share a number.
                    Site.Sql("INSERT INTO PlayerToTeam (PlayerId, TeamId, SeasonId, Number, Position) VALUES (@0, @1, @2, @3, 'F')", Players[t, p], Teams[t], SeasonId, 10 * t + p + 1);
                }
            }
        }

        /// <summary>A regular-season game of teams[away] at teams[home].</summary>
        public int Game(int away, int home, bool completed, string date = "2030-11-01", string time = "19:00:00")
        {
            return Site.Insert("INSERT INTO Games2 (SeasonId, Date, Time, GameType, AwayId, HomeId, Completed) VALUES (@0, @1, @2, 0, @3, @4, @5)",
                SeasonId, date, time, Teams[away], Teams[home], completed);
        }

        /// <summary>A goal for teams[team] by its first player, assisted by its second.</summary>
        public int Goal(int gameId, int team, int period = 1)
        {
            return Site.Insert("INSERT INTO Goals2 (GameId, TeamId, Period, Time, Scorer, PrimaryAssist) VALUES (@0, @1, @2, '00:05:00', @3, @4)",
                gameId, Teams[team], period, Players[team, 0], Players[team, 1]);
        }

        /// <summary>A profile that manages teams[team]; returns a visitor signed in as it.</summary>
        public Site Manager(int team)
        {
            var email = Site.Unique("manager") + "@example.com";
            var site = new Site();
            site.Post("/profile/create", "FirstName", "Team", "LastName", "Manager", "Email", email, "password", "password1", "confirm", "password1");
            // Finds the profile by the unique email the Post just registered, so this must run
            // after it; if no profile was created, the SELECT yields no rows and nothing is
            // granted.
            Site.Sql("INSERT INTO Permissions (ProfileId, Type, ObjectId) SELECT ProfileId, 3, @0 FROM Profiles WHERE Email = @1", Teams[team], email);
            return site;
        }
    }
}
