/*
 * Tests the league pages of the running site end to end. Each test builds a fresh league with
 * TestLeague and writes games, goals, penalties and shootouts through its helpers or with raw SQL
 * through Site. It then fetches a page as an anonymous visitor, a team manager or the admin and
 * matches the rendered text. Page.Text reduces markup to words separated by single spaces, so each
 * table row is asserted as one space-joined string in column order. Saves are posted as forms, and
 * the path after redirects shows where the site sent the visitor.
 */
using Xunit;

namespace MELSAVEL.Tests
{
    public class LeagueTests
    {
        [Fact]
        public void UnknownLeagueIsNotFound()
        {
            // An id with no league gives 404 for the overview and for a subpage alike.
            Assert.Equal(404, new Site().Get("/league/999").Status);
            Assert.Equal(404, new Site().Get("/league/999/standings").Status);
        }

        [Fact]
        public void OverviewShowsCurrentSeasonGamesWithScores()
        {
            var lg = new TestLeague();
            int game = lg.Game(0, 1, true);
            lg.Goal(game, 0);
            lg.Goal(game, 0);
            lg.Goal(game, 1);

            var page = new Site().Get("/league/" + lg.LeagueId);
            Assert.Contains(lg.Name, page.Text);
            // Team index 0 scored twice and index 1 once, so the row reads 2 then 1, and the
            // completed game is marked Final.
            Assert.Contains(lg.TeamNames[0] + " 2 " + lg.TeamNames[1] + " 1 Final", page.Text);
            Assert.Contains("/game/" + game + "/boxscore", page.Html);
            // The scores subpath ends on the league overview after redirects.
            Assert.Equal("/league/" + lg.LeagueId, new Site().Get("/league/" + lg.LeagueId + "/scores").Path);
        }

        [Fact]
        public void StandingsCountWinsOvertimeShootoutAndForfeit()
        {
            var lg = new TestLeague();
            int regulation = lg.Game(0, 1, true);
            lg.Goal(regulation, 0);
            lg.Goal(regulation, 0);
            lg.Goal(regulation, 1);
            // Penalty type 0 is worth 2 minutes (see RuleTests), which is the PIM of 2 in team 1's
            // row below.
            Site.Sql("INSERT INTO Penalties2 (GameId, TeamId, Period, Time, Player, Offense, PenaltyType) VALUES (@0, @1, 1, '00:01:00', @2, 20, 0)", regulation, lg.Teams[1], lg.Players[1, 0]);
            int overtime = lg.Game(2, 3, true);
            lg.Goal(overtime, 2);
            lg.Goal(overtime, 3);
            // This is the overtime case: team 3 wins it 2 to 1, and team 2's loss lands in the T
            // column below.
            lg.Goal(overtime, 3, 4);
            int shootout = lg.Game(0, 2, true);
            lg.Goal(shootout, 0);
            lg.Goal(shootout, 2);
            Site.Sql("INSERT INTO Shootouts (GameId, TeamId, Scored) VALUES (@0, @1, TRUE), (@0, @2, FALSE)", shootout, lg.Teams[0], lg.Teams[2]);
            int forfeit = lg.Game(1, 3, true);
            // A home forfeit with no goals: team 1 is credited with the win and team 3 with the
            // loss, as their rows below show.
            Site.Sql("UPDATE Games2 SET HomeForfeit = TRUE WHERE GameId = @0", forfeit);
            lg.Goal(lg.Game(0, 3, false), 3); // not completed: not counted

            var text = new Site().Get("/league/" + lg.LeagueId + "/standings").Text;
            // GP W L T PTS GF GA PIM
            Assert.Contains(lg.TeamNames[0] + " 2 2 0 0 4 3 2 0", text);
            // Team 0 won 2-1 in regulation and won the 1-1 shootout, so W 2, PTS 4 at 2 per win,
            // GF 3, GA 2. Team 1 lost 1-2 and won the forfeit, so PTS 2 and PIM 2.
            Assert.Contains(lg.TeamNames[1] + " 2 1 1 0 2 1 2 2", text);
            // Team 2 lost in overtime and in the shootout; both count as T worth one point each,
            // so it has 2 points with no W or L.
            Assert.Contains(lg.TeamNames[2] + " 2 0 0 2 2 2 3 0", text);
            // Team 3 won in overtime 2-1 and lost the forfeit; its goal in the uncompleted game is
            // left out of GF.
            Assert.Contains(lg.TeamNames[3] + " 2 1 1 0 2 2 1 0", text);
            // Rows are ordered by points, so the 4-point team comes before the 2-point one.
            Assert.True(text.IndexOf(lg.TeamNames[0]) < text.IndexOf(lg.TeamNames[1]));
        }

        [Fact]
        public void AdminAddsAndEditsAGameOnTheSchedule()
        {
            var lg = new TestLeague();
            var admin = Site.Admin();
            string schedule = "/league/" + lg.LeagueId + "/schedule";
            // Only the admin's schedule page carries the game save form.
            Assert.Contains("action=\"/game/save\"", admin.Get(schedule).Html);
            Assert.DoesNotContain("action=\"/game/save\"", new Site().Get(schedule).Html);

            string[] game = { "GameId", "0", "SeasonId", lg.SeasonId.ToString(), "Date", "2030-12-24", "Time", "18:30", "GameType", "0", "AwayId", lg.Teams[0].ToString(), "HomeId", lg.Teams[1].ToString() };
            // A team manager posting the same form is refused, and no game row is created for the
            // season.
            Assert.Contains("Not authorized to save games.", lg.Manager(0).PostFrom(schedule, "/game/save", game).Text);
            Assert.Null(Site.Scalar("SELECT GameId FROM Games2 WHERE SeasonId = @0", lg.SeasonId));

            // PostFrom sends the schedule page as Referer, and the save redirects there, which is
            // why Path equals schedule.
            var page = admin.PostFrom(schedule, "/game/save", game);
            Assert.Equal(schedule, page.Path);
            Assert.Contains("Game saved successfully.", page.Text);
            Assert.Contains("Tue Dec 24, 2030 6:30 PM", page.Text);

            string gameId = Site.Scalar("SELECT GameId FROM Games2 WHERE SeasonId = @0", lg.SeasonId);
            // Naming the same team as away and home is refused.
            page = admin.PostFrom(schedule, "/game/save", "GameId", gameId, "SeasonId", lg.SeasonId.ToString(), "Date", "2030-12-26", "Time", "",
                "GameType", "0", "AwayId", lg.Teams[0].ToString(), "HomeId", lg.Teams[0].ToString());
            Assert.Contains("Parameters invalid.", page.Text);
            // A valid edit with an empty Time; the stored date and home team change.
            admin.PostFrom(schedule, "/game/save", "GameId", gameId, "SeasonId", lg.SeasonId.ToString(), "Date", "2030-12-26", "Time", "",
                "GameType", "0", "AwayId", lg.Teams[0].ToString(), "HomeId", lg.Teams[2].ToString());
            Assert.Equal("2030-12-26 " + lg.Teams[2], Site.Scalar("SELECT CONCAT(Date, ' ', HomeId) FROM Games2 WHERE GameId = @0", gameId));
        }

        [Fact]
        public void StatsListPointLeaders()
        {
            var lg = new TestLeague();
            int game = lg.Game(0, 1, true);
            lg.Goal(game, 0);
            lg.Goal(game, 0);

            var text = new Site().Get("/league/" + lg.LeagueId + "/stats").Text;
            // GP G A PTS PIM
            Assert.Contains("P00 " + Site.Scalar("SELECT LastName FROM Players2 WHERE PlayerId = @0", lg.Players[0, 0]) + " " + lg.TeamNames[0] + " 1 2 0 2 0", text);
            Assert.Contains(lg.TeamNames[0] + " 1 0 2 2 0", text);
        }

        [Fact]
        public void TeamsLinkToEachTeam()
        {
            var lg = new TestLeague();
            var page = new Site().Get("/league/" + lg.LeagueId + "/teams");
            foreach (int t in lg.Teams) Assert.Contains("href=\"/team/" + t + "\"", page.Html);
            Assert.Contains(lg.TeamNames[3], page.Text);
        }

        [Fact]
        public void SavedSeasonIsListedAndInvalidSeasonRefused()
        {
            var lg = new TestLeague();
            var admin = Site.Admin();
            string[] season = { "SeasonId", "0", "LeagueId", lg.LeagueId.ToString(), "SeasonStart", "3", "Year", "2031", "PeriodCount", "3", "PeriodLength", "00:15:00",
                "MinorPenaltyLength", "00:02:00", "MajorPenaltyLength", "00:05:00", "RosterLimit", "20", "RosterLockDate", "2031-05-01" };

            Assert.Contains("Not authorized to save seasons.", lg.Manager(0).Post("/season/save", season).Text);
            var page = admin.Post("/season/save", season);
            Assert.Equal("/league/" + lg.LeagueId + "/seasons", page.Path);
            Assert.Contains("Season saved successfully.", page.Text);
            // SeasonStart 3 with year 2031 is listed as Spring 2031.
            Assert.Contains("Spring 2031", page.Text);

            // Index 7 holds the value after "Year", so this resubmits the season for year 1700,
            // which is refused and stores no row.
            season[7] = "1700";
            page = admin.Post("/season/save", season);
            Assert.Contains("Parameters invalid. Please try again.", page.Text);
            Assert.Equal("0", Site.Scalar("SELECT COUNT(*) FROM Seasons2 WHERE LeagueId = @0 AND Year = 1700", lg.LeagueId));
        }
    }
}
