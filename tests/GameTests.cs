/*
 * End-to-end tests that drive the site's game pages through a Site client and then read the
 * database directly with Site.Scalar. They cover box scores, goals, penalties, completing a game,
 * forfeits and deletion, and rosters. Each test builds its own TestLeague. In the posted forms and
 * the existing comment, team 0 is away and team 1 is home, Manager(n) acts for team n, and
 * Manager(2) belongs to neither team of the game. Site.Admin() is the account that passes the
 * admin-only actions.
 */
using Xunit;

namespace MELSAVEL.Tests
{
    public class GameTests
    {
        /// <summary>
        /// Despite its name, this returns the first and last name joined by a space, the form in
        /// which names appear on the box score.
        /// </summary>
        private static string lastName(int playerId)
        {
            return Site.Scalar("SELECT CONCAT(FirstName, ' ', LastName) FROM Players2 WHERE PlayerId = @0", playerId);
        }

        [Fact]
        public void BoxScoreShowsScoringPenaltiesAndPlayerLines()
        {
            var lg = new TestLeague();
            // The three goals below give team 0 one goal in period 1, and team 1 one goal in
            // period 2 and one in period 4, so the game is decided in overtime.
            int game = lg.Game(0, 1, true);
            lg.Goal(game, 0, 1);
            lg.Goal(game, 1, 2);
            lg.Goal(game, 1, 4);
            Site.Sql("INSERT INTO Penalties2 (GameId, TeamId, Period, Time, Player, Offense, PenaltyType) VALUES (@0, @1, 2, '00:01:00', @2, 20, 0)", game, lg.Teams[1], lg.Players[1, 1]);

            var page = new Site().Get("/game/" + game + "/boxscore");
            Assert.Contains("Final - OT", page.Text);
            // This traces the line score as periods 1 to 3, overtime, then the total: team 0 has 1
            // 0 0 0 and 1, and team 1 has 0 1 0 1 and 2.
            Assert.Contains(lg.TeamNames[0] + " 1 0 0 0 1 " + lg.TeamNames[1] + " 0 1 0 1 2", page.Text);
            // Expects the Goal helper's default time of 5:00, with the team's first player scoring
            // and its second assisting.
            Assert.Contains("1 5:00 T0 " + lastName(lg.Players[0, 0]) + " ASST: " + lastName(lg.Players[0, 1]), page.Text);
            Assert.Contains("2 1:00 T1 " + lastName(lg.Players[1, 1]) + " Tripping Minor 2min", page.Text);
            // The numbers after each name trace as goals, assists, points and penalty minutes.
            // Player 0 of team 1 scored both team goals; player 1 assisted both and took the
            // two-minute penalty inserted above.
            Assert.Contains("11 " + lastName(lg.Players[1, 0]) + " 2 0 2 0", page.Text);
            Assert.Contains("12 " + lastName(lg.Players[1, 1]) + " 0 2 2 2", page.Text);
            // An anonymous visitor gets no goal form.
            Assert.DoesNotContain("action=\"/goal/save\"", page.Html);
            // An unknown game ID gives 404.
            Assert.Equal(404, new Site().Get("/game/999999/boxscore").Status);

            // the away team's manager records for the away team only
            var text = lg.Manager(0).Get("/game/" + game + "/boxscore").Text;
            Assert.Contains("Goal for " + lg.TeamNames[0], text);
            Assert.DoesNotContain("Goal for " + lg.TeamNames[1], text);
        }

        [Fact]
        public void ManagerRecordsAndEditsGoalsOfOwnTeam()
        {
            var lg = new TestLeague();
            int game = lg.Game(0, 1, false);
            var manager = lg.Manager(0);
            string g = game.ToString(), team = lg.Teams[0].ToString();

            // Empty assist fields are accepted. A time of 0:05:30 is stored and later matched as
            // 00:05:30.
            var page = manager.Post("/goal/save", "GoalId", "0", "GameId", g, "TeamId", team, "Period", "2", "Time", "0:05:30",
                "Scorer", lg.Players[0, 0].ToString(), "PrimaryAssist", "", "SecondaryAssist", "");
            Assert.Equal("/game/" + g + "/boxscore", page.Path);
            Assert.Contains("Goal saved successfully.", page.Text);
            string goalId = Site.Scalar("SELECT GoalId FROM Goals2 WHERE GameId = @0 AND Time = '00:05:30' AND Period = 2", game);
            Assert.NotNull(goalId);

            // Because this post carries an existing GoalId, it changes that row instead of adding
            // one; the count stays at 1 below.
            manager.Post("/goal/save", "manager", "true", "GoalId", goalId, "GameId", g, "TeamId", team, "Period", "2", "Time", "00:05:30",
                "Scorer", lg.Players[0, 1].ToString(), "PrimaryAssist", lg.Players[0, 0].ToString());
            Assert.Equal(lg.Players[0, 1] + " " + lg.Players[0, 0], Site.Scalar("SELECT CONCAT(Scorer, ' ', PrimaryAssist) FROM Goals2 WHERE GoalId = @0", goalId));

            // A post with no GoalId and a short time form is refused. The next post is refused
            // because the team is not the manager's.
            Assert.Contains("Parameters invalid.", manager.Post("/goal/save", "GameId", g, "TeamId", team, "Period", "1", "Time", "5:30", "Scorer", "9").Text);
            Assert.Contains("You do not have permission to save this goal.",
                manager.Post("/goal/save", "GameId", g, "TeamId", lg.Teams[1].ToString(), "Period", "1", "Time", "0:01:00", "Scorer", "9").Text);
            // Neither refused post added a row.
            Assert.Equal("1", Site.Scalar("SELECT COUNT(*) FROM Goals2 WHERE GameId = @0", game));
        }

        [Fact]
        public void GoalsAreDeletedByEitherAction()
        {
            var lg = new TestLeague();
            int game = lg.Game(0, 1, false);
            int first = lg.Goal(game, 0), second = lg.Goal(game, 1);
            var admin = Site.Admin();
            // There are two delete routes, /goal/delete and /game/deletegoal. The first refuses
            // even the manager whose team scored the goal, and the second refuses an anonymous
            // visitor; both goals remain.
            string goal = "/goal/delete?goalId=" + first + "&gameId=" + game;

            Assert.Contains("You do not have permission to delete this goal.", lg.Manager(0).Post(goal).Text);
            Assert.Contains("Not authorized to delete goals.", new Site().Post("/game/deletegoal?goalId=" + second + "&gameId=" + game).Text);
            Assert.Equal("2", Site.Scalar("SELECT COUNT(*) FROM Goals2 WHERE GameId = @0", game));

            // In the admin's box score, the form action shows & encoded as &amp;.
            Assert.Contains("<form method=\"post\" action=\"" + goal.Replace("&", "&amp;") + "\">", admin.Get("/game/" + game + "/boxscore").Html);
            Assert.Contains("Goal deleted successfully.", admin.Post(goal).Text);
            // The second route sends the admin back to the box score, leaving no goals.
            Assert.Equal("/game/" + game + "/boxscore", admin.Post("/game/deletegoal?goalId=" + second + "&gameId=" + game).Path);
            Assert.Equal("0", Site.Scalar("SELECT COUNT(*) FROM Goals2 WHERE GameId = @0", game));
        }

        [Fact]
        public void PenaltiesAreRecordedEditedAndDeleted()
        {
            var lg = new TestLeague();
            int game = lg.Game(0, 1, false);
            var manager = lg.Manager(1);
            string g = game.ToString(), team = lg.Teams[1].ToString();

            var page = manager.Post("/penalty/save", "PenaltyId", "0", "GameId", g, "TeamId", team, "Period", "3", "Time", "0:12:00",
                "Player", lg.Players[1, 0].ToString(), "Offense", "11", "PenaltyType", "2");
            Assert.Contains("Penalty saved successfully.", page.Text);
            // The saved penalty shows at once in the returned page.
            Assert.Contains("Hooking Major 5min", page.Text);
            string penaltyId = Site.Scalar("SELECT PenaltyId FROM Penalties2 WHERE GameId = @0", game);

            manager.Post("/penalty/save", "manager", "true", "PenaltyId", penaltyId, "GameId", g, "TeamId", team, "Period", "3", "Time", "00:12:00",
                "Player", lg.Players[1, 1].ToString(), "Offense", "11", "PenaltyType", "2");
            Assert.Equal(lg.Players[1, 1].ToString(), Site.Scalar("SELECT Player FROM Penalties2 WHERE PenaltyId = @0", penaltyId));
            // the other team's manager cannot change it
            lg.Manager(0).Post("/penalty/save", "manager", "true", "PenaltyId", penaltyId, "GameId", g, "TeamId", lg.Teams[0].ToString(), "Period", "3", "Time", "00:12:00",
                "Player", lg.Players[0, 0].ToString(), "Offense", "11", "PenaltyType", "2");
            Assert.Equal(lg.Players[1, 1].ToString(), Site.Scalar("SELECT Player FROM Penalties2 WHERE PenaltyId = @0", penaltyId));

            string delete = "/game/deletepenalty?penaltyId=" + penaltyId + "&gameId=" + g;
            // Managers may save penalties but not delete them; only the admin's delete removes the
            // row.
            Assert.Contains("Not authorized to delete penalties.", manager.Post(delete).Text);
            Assert.Contains("Penalty deleted successfully.", Site.Admin().Post(delete).Text);
            Assert.Null(Site.Scalar("SELECT PenaltyId FROM Penalties2 WHERE PenaltyId = @0", penaltyId));
        }

        [Fact]
        public void ManagersOfTheGameCompleteAndReopenIt()
        {
            var lg = new TestLeague();
            int game = lg.Game(0, 1, false);
            string completed = "SELECT Completed FROM Games2 WHERE GameId = @0";

            // Both an anonymous visitor and a manager from outside the game get the error page,
            // and Completed stays False.
            Assert.Contains("Server error.", new Site().Get("/game/" + game + "/status?status=true").Text);
            Assert.Contains("Server error.", lg.Manager(2).Get("/game/" + game + "/status?status=true").Text);
            Assert.Equal("False", Site.Scalar(completed, game));

            var manager = lg.Manager(0);
            // The status is changed by a GET, and the same manager can set it back to false.
            Assert.Contains("Game updated successfully.", manager.Get("/game/" + game + "/status?status=true").Text);
            Assert.Equal("True", Site.Scalar(completed, game));
            manager.Get("/game/" + game + "/status?status=false");
            Assert.Equal("False", Site.Scalar(completed, game));
        }

        [Fact]
        public void OnlyAdminsAndLeagueManagersForfeitAndDeleteGames()
        {
            var lg = new TestLeague();
            int game = lg.Game(0, 1, false);
            string boxscore = "/game/" + game + "/boxscore", schedule = "/league/" + lg.LeagueId + "/schedule";

            var manager = lg.Manager(0);
            // Managers of a team cannot forfeit or delete its games; both columns read 0 after the
            // attempts.
            Assert.Contains("Not authorized to forfeit games.", manager.PostFrom(boxscore, "/game/forfeit", "gameId", game.ToString(), "forfeit", "true", "home", "true", "notes", "").Text);
            Assert.Contains("Not authorized to delete games.", manager.PostFrom(schedule, "/game/delete", "gameId", game.ToString()).Text);
            Assert.Equal("0 0", Site.Scalar("SELECT CONCAT(Completed, ' ', HomeForfeit) FROM Games2 WHERE GameId = @0", game));

            var admin = Site.Admin();
            // With home=true, HomeForfeit and Completed become 1 and AwayForfeit stays 0; the page
            // names team 1, the home team, as forfeiting, along with the note.
            var page = admin.PostFrom(boxscore, "/game/forfeit", "gameId", game.ToString(), "forfeit", "true", "home", "true", "notes", "No show");
            Assert.Equal(boxscore, page.Path);
            Assert.Contains("Forfeit added successfully.", page.Text);
            Assert.Contains("Forfeit by " + lg.TeamNames[1] + " No show", page.Text);
            Assert.Equal("1 0 1", Site.Scalar("SELECT CONCAT(Completed, ' ', AwayForfeit, ' ', HomeForfeit) FROM Games2 WHERE GameId = @0", game));

            string deleteForm = "<form method=\"post\" action=\"/game/delete\"><input type=\"hidden\" name=\"gameId\" value=\"" + game + "\" />";
            // The delete form shows on the schedule only for the admin, and a delete returns to
            // the schedule.
            Assert.DoesNotContain("action=\"/game/delete\"", new Site().Get(schedule).Html);
            Assert.Contains(deleteForm, admin.Get(schedule).Html);
            page = admin.PostFrom(schedule, "/game/delete", "gameId", game.ToString());
            Assert.Equal(schedule, page.Path);
            Assert.Contains("Game deleted successfully.", page.Text);
            Assert.Null(Site.Scalar("SELECT GameId FROM Games2 WHERE GameId = @0", game));
        }

        [Fact]
        public void RostersAreSavedFromTheFormAndAsJson()
        {
            var lg = new TestLeague();
            int game = lg.Game(0, 1, false);
            // The roster query lists TeamId:PlayerId pairs ordered by player ID, or gives null
            // when the game has no roster rows.
            string g = game.ToString(), rosters = "SELECT GROUP_CONCAT(CONCAT(TeamId, ':', PlayerId) ORDER BY PlayerId) FROM GameRosters WHERE GameId = @0";
            var manager = lg.Manager(0);
            Assert.Contains("Not authorized to change rosters.", lg.Manager(2).Post("/game/saveroster", "gameId", g, "homeId", lg.Teams[1].ToString(), "awayId", lg.Teams[0].ToString(), "current", "").Text);

            // An empty current list means nothing is removed, so all three posted players are
            // added. The expected string assumes team 0's players have lower IDs than team 1's.
            manager.Post("/game/saveroster", "gameId", g, "homeId", lg.Teams[1].ToString(), "awayId", lg.Teams[0].ToString(),
                "homePlayers", lg.Players[1, 0].ToString(), "awayPlayers", lg.Players[0, 0] + "," + lg.Players[0, 1], "current", "");
            Assert.Equal(lg.Teams[0] + ":" + lg.Players[0, 0] + "," + lg.Teams[0] + ":" + lg.Players[0, 1] + "," + lg.Teams[1] + ":" + lg.Players[1, 0], Site.Scalar(rosters, game));
            // The current list names all three players while only one away player is posted again;
            // the other two are taken off and that one is kept.
            var page = manager.Post("/game/saveroster", "gameId", g, "homeId", lg.Teams[1].ToString(), "awayId", lg.Teams[0].ToString(),
                "awayPlayers", lg.Players[0, 1].ToString(), "current", lg.Players[0, 0] + "," + lg.Players[0, 1] + "," + lg.Players[1, 0]);
            Assert.Contains("Rosters saved successfully.", page.Text);
            Assert.Equal(lg.Teams[0] + ":" + lg.Players[0, 1], Site.Scalar(rosters, game));

            // The JSON route replaces the game's rosters with the posted list, leaving only team
            // 1's second player.
            string json = "{\"rosters\":[{\"GameId\":" + g + ",\"TeamId\":" + lg.Teams[1] + ",\"PlayerId\":" + lg.Players[1, 1] + "}]}";
            Assert.Contains("Must login to make changes.", new Site().PostJson("/game/savegamerosters", json).Html);
            Assert.Contains("Not authorized to change rosters.", lg.Manager(2).PostJson("/game/savegamerosters", json).Html);
            Assert.Contains("\"success\":true", manager.PostJson("/game/savegamerosters", json).Html);
            Assert.Equal(lg.Teams[1] + ":" + lg.Players[1, 1], Site.Scalar(rosters, game));
            // A post naming player 12 is refused.
            Assert.Contains("Invalid parameters.", manager.PostJson("/game/savegamerosters", json.Replace(lg.Players[1, 1].ToString(), "12")).Html);
            // A body with only gameId empties the rosters, so the query returns null.
            Assert.Contains("\"success\":true", manager.PostJson("/game/savegamerosters", "{\"gameId\":" + g + "}").Html);
            Assert.Null(Site.Scalar(rosters, game));
        }
    }
}
