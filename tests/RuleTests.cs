/*
 * Checks the game, goal, penalty and roster models directly, with no site or database. It builds
 * models in memory and calls their result, status, stats, validation and penalty-minute methods.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace MELSAVEL.Tests
{
    /// <summary>The rules of the models that the game pages rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Builds a completed game, away 1 at home 2, with one goal per period given. Goals
        /// alternate home, away, home, so game(1, 2, 4) ends home 2, away 1, with the last goal in
        /// period 4.
        /// </summary>
        private static Game.Model game(params int[] goalPeriods)
        {
            var g = new Game.Model { GameId = 1, AwayId = 1, HomeId = 2, Completed = true, Goals = new List<Goal.Model>(), Shootouts = new List<Shootout.Model>() };
            for (int i = 0; i < goalPeriods.Length; i++) g.Goals.Add(new Goal.Model { GameId = 1, TeamId = i % 2 == 0 ? 2 : 1, Period = goalPeriods[i] });
            return g;
        }

        [Fact]
        public void ResultAndStatusOfShootoutOvertimeAndForfeit()
        {
            var shootout = game(1, 2);
            shootout.Shootouts.Add(new Shootout.Model { GameId = 1, TeamId = 2, Scored = true });
            // Result(true) reads for the home team: goals are 1-1, and the home shootout goal
            // makes it a 2-1 shootout win.
            Assert.Equal("SOW, 2 - 1", shootout.Result(true));
            Assert.Equal("SOL, 1 - 2", shootout.Result(false));
            Assert.Equal("Final - SO", shootout.Status);

            var overtime = game(1, 2, 4);
            Assert.Equal("OTW, 2 - 1", overtime.Result(true));
            Assert.Equal("OTL, 1 - 2", overtime.Result(false));
            Assert.Equal("Final - OT", overtime.Status);

            var forfeit = game();
            forfeit.HomeForfeit = true;
            // A home forfeit is FL for home and FW for away, with no score.
            Assert.Equal("FL", forfeit.Result(true));
            Assert.Equal("FW", forfeit.Result(false));
        }

        [Fact]
        public void NumberOnlyScorersOfBothTeamsCountForTheirOwnTeam()
        {
            var g = game(1, 1);
            g.Goals.ForEach(gl => gl.Scorer = 9);
            g.Rosters = new List<GameRoster.Model>();
            g.Penalties = new List<Penalty.Model>();
            g.CalculateStats();
            // Scorer 9 becomes jersey number 9 in a separate roster row for each team, with one
            // goal each, instead of merging into one entry.
            Assert.Equal(new[] { "2 #9 1", "1 #9 1" }, g.Rosters.ConvertAll(r => r.TeamId + " #" + r.Number + " " + r.Goals));
        }

        [Fact]
        public void GoalAndPenaltyRefuseOutOfRangePeriodOrTime()
        {
            var goal = new Goal.Model { GameId = 1, TeamId = 1, Period = 3, Time = TimeSpan.FromMinutes(5), Scorer = 201 };
            Assert.True(goal.Valid(false));
            Assert.False(goal.Valid(true)); // editing needs an existing goal
            // A period of 11 and a time of 5 hours are each refused.
            goal.Period = 11;
            Assert.False(goal.Valid(false));
            goal.Period = 3;
            goal.Time = TimeSpan.FromHours(5);
            Assert.False(goal.Valid(false));

            var penalty = new Penalty.Model { GameId = 1, TeamId = 1, Period = 1, Time = TimeSpan.FromMinutes(30), Player = 201 };
            Assert.True(penalty.Valid(false));
            // 30:00 is accepted and 30:01 refused, so 30 minutes is an inclusive upper bound; a
            // period of 0 is refused.
            penalty.Time = TimeSpan.FromSeconds(1801);
            Assert.False(penalty.Valid(false));
            penalty.Time = TimeSpan.Zero;
            penalty.Period = 0;
            Assert.False(penalty.Valid(false));
        }

        [Fact]
        public void GameRosterRefusesJerseyNumberAsPlayer()
        {
            Assert.True(new GameRoster.Model { GameId = 1, TeamId = 1, PlayerId = 201 }.Valid());
            // 200 is refused and 201 accepted as a PlayerId.
            Assert.False(new GameRoster.Model { GameId = 1, TeamId = 1, PlayerId = 200 }.Valid());
        }

        [Theory]
        [InlineData(0, 2, 2)]
        [InlineData(1, 4, 4)]
        [InlineData(2, 5, 5)]
        [InlineData(3, 10, 10)]
        [InlineData(4, 10, 10)]
        [InlineData(5, 10, 10)]
        [InlineData(6, 0, 0)]
        public void PenaltyMinutesPerType(int type, int pim, int duration)
        {
            var penalty = new Penalty.Model { PenaltyType = type };
            Assert.Equal(pim, penalty.GetPim());
            // Called with 2 and 5; for every type the expected duration equals the expected
            // minutes, e.g. type 1 gives 4 and type 6 gives 0.
            Assert.Equal(duration, penalty.GetDuration(2, 5));
        }
    }
}
