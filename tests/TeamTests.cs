/*
 * Tests the team pages of the running site: summary links, roster and player upkeep by managers,
 * granting and removing team-manager permissions, team stats and schedule, and the iCalendar feed.
 * Each test builds its own TestLeague and acts as an anonymous visitor, a manager from lg.Manager
 * or the admin. It checks rendered text and redirect paths, database rows through Site.Scalar and
 * mail through Site.LastMailTo. Refusals are checked by their messages, often followed by a check
 * that nothing changed.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace MELSAVEL.Tests
{
    public class TeamTests
    {
        [Fact]
        public void SummaryLinksToTheTeamPages()
        {
            var lg = new TestLeague();
            var page = new Site().Get("/team/" + lg.Teams[0]);
            Assert.Contains(lg.TeamNames[0], page.Text);
            foreach (string link in new[] { "/roster", "/stats", "/schedule/0", "/ical" }) Assert.Contains("href=\"/team/" + lg.Teams[0] + link + "\"", page.Html);
            // An unknown team id gives 404.
            Assert.Equal(404, new Site().Get("/team/999999").Status);
        }

        [Fact]
        public void ManagerKeepsTheRosterAndPlayers()
        {
            var lg = new TestLeague();
            var manager = lg.Manager(0);
            string roster = "/team/" + lg.Teams[0] + "/roster/" + lg.SeasonId, team = lg.Teams[0].ToString(), season = lg.SeasonId.ToString();
            // Anonymous visitors see the roster, P00 included, but not the form that adds roster
            // entries.
            Assert.Contains("P00", new Site().Get(roster).Text);
            Assert.DoesNotContain("/player/save-instance", new Site().Get(roster).Html);

            string last = Site.Unique("Rookie");
            // The manager of another team cannot add a player to this team.
            Assert.Contains("You do not have permission to save this player.", lg.Manager(1).Post("/player/saveajax", "TeamId", team, "FirstName", "Ron", "LastName", last).Html);
            string json = manager.Post("/player/saveajax", "TeamId", team, "FirstName", "Ron", "LastName", last).Html;
            // The new player's id is read from the JSON answer.
            string playerId = Regex.Match(json, "\"PlayerId\":(\\d+)").Groups[1].Value;
            // With no TeamId and an empty first name, the save fails.
            Assert.Contains("Error saving player.", manager.Post("/player/saveajax", "FirstName", "", "LastName", last).Html);
            // Search matches a prefix: the first 9 characters are "Rookie" plus 3 of Unique's hex
            // digits.
            Assert.Contains("\"PlayerId\":" + playerId, manager.Post("/player/search", "lastName", last.Substring(0, 9)).Html);
            // A last name under 3 letters, or none at all, is refused whatever the first name.
            Assert.Contains("Must provide at least 3 letters of last name.", manager.Post("/player/search", "firstName", "Ron", "lastName", "Ro").Html);
            Assert.Contains("Must provide at least 3 letters of last name.", manager.Post("/player/search", "firstName", "Ron").Html);

            // InstanceId 0 adds a roster entry, and the save redirects to the roster for that
            // season.
            var page = manager.Post("/player/save-instance", "InstanceId", "0", "PlayerId", playerId, "TeamId", team, "SeasonId", season, "Number", "77", "Position", "D");
            Assert.Equal(roster, page.Path);
            Assert.Contains("77 Ron " + last + " D", page.Text);
            // A form for player id 12 with no instance, number or position is refused.
            Assert.Contains("Parameters invalid.", manager.Post("/player/save-instance", "PlayerId", "12", "TeamId", team, "SeasonId", season).Text);
            // Anonymous visitors cannot change the roster.
            Assert.Contains("You do not have permission to change this roster.", new Site().Post("/player/save-instance", "PlayerId", playerId, "TeamId", team, "SeasonId", season).Text);

            string instance = Site.Scalar("SELECT InstanceId FROM PlayerToTeam WHERE PlayerId = @0", playerId);
            // Posting the existing InstanceId updates that entry to number 78 and position F, as
            // the roster shows after the rename below.
            manager.Post("/player/save-instance", "InstanceId", instance, "PlayerId", playerId, "TeamId", team, "SeasonId", season, "Number", "78", "Position", "F");
            Assert.Contains("You do not have permission to save this player.", new Site().Post("/player/save", "PlayerId", playerId, "TeamId", team, "FirstName", "Bob", "LastName", last).Text);
            page = manager.Post("/player/save", "PlayerId", playerId, "TeamId", team, "FirstName", "Rob", "LastName", last);
            // The player save redirects to the roster with no season in the path.
            Assert.Equal("/team/" + team + "/roster", page.Path);
            Assert.Contains("78 Rob " + last + " F", page.Text);

            // An anonymous removal whose ret points off the site ends on the team roster with a
            // refusal, so the outside address is not followed.
            page = new Site().Post("/player/remove-instance/" + instance + "?ret=" + System.Uri.EscapeDataString("http://localhost:9/"));
            Assert.Equal("/team/" + team + "/roster", page.Path);
            Assert.Contains("You do not have permission to change this roster.", page.Text);
            // With the roster as ret, the manager's removal succeeds and the player leaves the
            // roster.
            page = manager.Post("/player/remove-instance/" + instance + "?ret=" + System.Uri.EscapeDataString(roster));
            Assert.Contains("Roster entry removed successfully.", page.Text);
            Assert.DoesNotContain(last, page.Text);
        }

        [Fact]
        public void LeagueManagersGrantAndRemoveTeamManagers()
        {
            var lg = new TestLeague();
            string roster = "/team/" + lg.Teams[1] + "/roster";
            // Team managers get no link for granting permissions.
            Assert.DoesNotContain("/permission/add", lg.Manager(1).Get(roster).Html);

            var admin = Site.Admin();
            var known = lg.Manager(0);
            // Read as the profile with the highest id right after lg.Manager(0), and used as that
            // manager's address.
            string knownEmail = Site.Scalar("SELECT Email FROM Profiles ORDER BY ProfileId DESC LIMIT 1");
            // A team manager is refused. The admin then grants type 3 on team 1, and a mail naming
            // the team goes to the address.
            Assert.Contains("Not authorized to grant permissions.", known.Post("/permission/add", "Type", "3", "ObjectId", lg.Teams[1].ToString(), "email", knownEmail).Text);
            var page = admin.Post("/permission/add", "Type", "3", "ObjectId", lg.Teams[1].ToString(), "email", knownEmail);
            Assert.Contains("Permission granted successfully.", page.Text);
            Assert.Contains(knownEmail, page.Text);
            Assert.Contains(lg.TeamNames[1], Site.LastMailTo(knownEmail));

            string newEmail = Site.Unique("new") + "@example.com";
            // For an unknown address the grant creates a profile flagged ResetNeeded and mails a
            // temporary password; signing in with it lands on /profile/reset.
            admin.Post("/permission/add", "Type", "3", "ObjectId", lg.Teams[1].ToString(), "email", newEmail);
            Assert.Equal("True", Site.Scalar("SELECT ResetNeeded FROM Profiles WHERE Email = @0", newEmail));
            string key = Regex.Match(Site.LastMailTo(newEmail), "temporary password (\\w+)").Groups[1].Value;
            Assert.Equal("/profile/reset", new Site().SignIn(newEmail, key).Path);

            string permission = Site.Scalar("SELECT p.PermissionId FROM Permissions p INNER JOIN Profiles pr ON pr.ProfileId = p.ProfileId WHERE pr.Email = @0", newEmail);
            // Team 2's manager cannot remove the permission; the admin can, and the address drops
            // off the list.
            Assert.Contains("Not authorized to remove permissions.", lg.Manager(2).Post("/permission/remove/" + permission).Text);
            page = admin.Post("/permission/remove/" + permission);
            Assert.Contains("Permission removed successfully.", page.Text);
            Assert.DoesNotContain(newEmail, page.Text);
        }

        [Fact]
        public void StatsAndScheduleOfATeam()
        {
            var lg = new TestLeague();
            int won = lg.Game(0, 1, true);
            lg.Goal(won, 0);
            lg.Goal(won, 0);
            lg.Goal(won, 1);
            // PenaltyType 2 on Players[0,1] gives the 5 PIM in the teammate's row below.
            Site.Sql("INSERT INTO Penalties2 (GameId, TeamId, Period, Time, Player, Offense, PenaltyType) VALUES (@0, @1, 1, '00:01:00', @2, 20, 2)", won, lg.Teams[0], lg.Players[0, 1]);
            // Team 0 is second, so it plays at home to team 2; the null time shows as Time TBD on
            // the schedule.
            lg.Game(2, 0, false, "2030-11-08", null);

            // GP G A PTS PIM
            var text = new Site().Get("/team/" + lg.Teams[0] + "/stats").Text;
            // Rows begin with a jersey number, then the name, then GP G A PTS PIM. The row ending
            // " 1 0 2 2 5" is the teammate with both assists and the 5-minute penalty.
            Assert.Contains("1 P00 " + Site.Scalar("SELECT LastName FROM Players2 WHERE PlayerId = @0", lg.Players[0, 0]) + " 1 2 0 2 0", text);
            Assert.Contains(" 1 0 2 2 5", text);

            text = new Site().Get("/team/" + lg.Teams[0] + "/schedule/" + lg.SeasonId).Text;
            Assert.Contains("Fri Nov 1, 2030 7:00 PM @ " + lg.TeamNames[1], text);
            // Team 0's result is shown from its own side: a 2-1 win.
            Assert.Contains("W, 2 - 1", text);
            Assert.Contains("Fri Nov 8, 2030 Time TBD vs " + lg.TeamNames[2], text);
        }

        [Fact]
        public void CalendarHasAnEventPerTimedGame()
        {
            var lg = new TestLeague();
            // In the played game team 1 wins 1-0, and the summary puts each team's score after its
            // name.
            int played = lg.Game(0, 1, true);
            lg.Goal(played, 1);
            lg.Game(2, 0, false, "2030-11-08", "20:15:00");
            // A game with no time gets no event, which leaves two VEVENTs.
            lg.Game(3, 0, false, "2030-11-15", null);

            var page = new Site().Get("/team/" + lg.Teams[0] + "/ical");
            // iCalendar lines end in CRLF.
            Assert.StartsWith("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:", page.Html);
            Assert.Contains("BEGIN:VTIMEZONE", page.Html);
            Assert.Equal(2, Regex.Matches(page.Html, "BEGIN:VEVENT").Count);
            // The completed game's summary carries scores and a trailing space before the line
            // end; the future game's has neither.
            Assert.Contains("SUMMARY:" + lg.TeamNames[0] + " (0) @ " + lg.TeamNames[1] + " (1) \r\n", page.Html);
            Assert.Contains("SUMMARY:" + lg.TeamNames[2] + " @ " + lg.TeamNames[0] + "\r\n", page.Html);
            // The 20:15 game's start time appears as 201500 at the end of a line.
            Assert.Contains("T201500\r\n", page.Html);
        }
    }
}
