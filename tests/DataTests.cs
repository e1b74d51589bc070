/*
 * Integration tests that run Util.Data against a database seeded for each test by TestLeague. They
 * check how result sets become models: several SELECTs filling one model, queries that return no
 * row, how columns are matched and converted, and the rollback of a failed transaction.
 */
using System;
using System.Linq;
using MySql.Data.MySqlClient;
using Xunit;

namespace MELSAVEL.Tests
{
    /// <summary>How Util.Data maps result sets onto the models that the pages read.</summary>
    public class DataTests
    {
        [Fact]
        public void SeveralSelectsFillOneModel()
        {
            var lg = new TestLeague();
            var cmd = new MySqlCommand("SELECT TeamId, Name FROM Teams2 WHERE TeamId = @t;" +
                                       "SELECT LeagueId, Name FROM Leagues2 WHERE LeagueId = 0;" +
                                       "SELECT PlayerId, TeamId FROM PlayerToTeam WHERE TeamId = @t;");
            cmd.Parameters.AddWithValue("@t", lg.Teams[0]);

            // The names apply in order: the team row fills the model itself, the second set fills
            // the single League property, and the third fills the Players list. LeagueId = 0
            // matches no row, so League becomes a fresh model with LeagueId 0 and empty lists.
            var team = Util.Data.GetModel<Team.Model>(cmd, new[] { "", "League", "Players" });
            Assert.Equal(lg.TeamNames[0], team.Name);
            Assert.Equal(0, team.League.LeagueId);
            // The IDs are sorted because the query sets no row order.
            Assert.Equal(new[] { lg.Players[0, 0], lg.Players[0, 1] }, team.Players.Select(p => p.PlayerId).OrderBy(p => p));
            // Goals is never selected, yet it is not null, because create sets each writable
            // generic list property to an empty list.
            Assert.NotNull(team.Goals);
            Assert.NotNull(team.League.Teams);
        }

        [Fact]
        public void MissingRowGivesANewModel()
        {
            // With no row, GetModel falls back to create, so ProfileId keeps its default of 0;
            // GetInt gives 0 and GetString gives null for the missing scalar.
            var profile = Util.Data.GetModel<Profile.Model>(new MySqlCommand("SELECT ProfileId FROM Profiles WHERE ProfileId = 0"));
            Assert.Equal(0, profile.ProfileId);
            Assert.Equal(0, Util.Data.GetInt(new MySqlCommand("SELECT ProfileId FROM Profiles WHERE ProfileId = 0")));
            Assert.Null(Util.Data.GetString(new MySqlCommand("SELECT Email FROM Profiles WHERE ProfileId = 0")));
        }

        [Fact]
        public void ColumnsWithoutAWritablePropertyAreSkippedAndValuesConverted()
        {
            var lg = new TestLeague();
            // The Unknown column matches no property, and Name must not take 'x', because read
            // skips any column whose property is missing or not writable.
            var cmd = new MySqlCommand("SELECT *, 'x' AS Name, 'y' AS Unknown FROM Players2 WHERE PlayerId = @p");
            cmd.Parameters.AddWithValue("@p", lg.Players[0, 0]);
            var player = Util.Data.GetModel<Player.Model>(cmd);
            Assert.StartsWith("P00 Last", player.Name);
            Assert.Null(player.Height);

            // The signed integer 1 reaches the bool Completed through Convert.ChangeType. The NULL
            // RinkId is skipped, so it stays null.
            var game = Util.Data.GetModels<Game.Model>(new MySqlCommand("SELECT @g := 7 AS GameId, CAST(1 AS SIGNED) AS Completed, TIME('19:30:00') AS Time, NULL AS RinkId, DATE('2030-01-02') AS Date")).Single();
            Assert.Equal(7, game.GameId);
            Assert.True(game.Completed);
            Assert.Equal(new TimeSpan(19, 30, 0), game.Time);
            Assert.Null(game.RinkId);
            Assert.Equal(new DateTime(2030, 1, 2), game.Date);
        }

        [Fact]
        public void InsertGivesItsIdAndTransactionIsAllOrNothing()
        {
            var lg = new TestLeague();
            // The INSERT yields no result set, so the scalar comes from SELECT LAST_INSERT_ID().
            var insert = new MySqlCommand("INSERT INTO Rinks (Name) VALUES ('Data rink'); SELECT LAST_INSERT_ID();");
            Assert.True(Util.Data.GetInt(insert) > 0);

            // The second statement fails, ExecuteTransaction rolls back, and the UPDATE that ran
            // first is undone, so the team keeps its old name.
            var cmd = new MySqlCommand("UPDATE Teams2 SET Name = 'renamed' WHERE TeamId = @t; INSERT INTO NoSuchTable VALUES (1);");
            cmd.Parameters.AddWithValue("@t", lg.Teams[0]);
            Assert.False(Util.Data.ExecuteTransaction(cmd));
            Assert.Equal(lg.TeamNames[0], Site.Scalar("SELECT Name FROM Teams2 WHERE TeamId = @0", lg.Teams[0]));
        }
    }
}
