/*
 * Tests profile creation, sign-in, management, editing and password reset through the running
 * site, with each Site instance acting as one browser with its own cookie jar. The create helper
 * registers a unique address and leaves that visitor signed in, so a test keeps or drops that
 * session by choosing which Site it passes. Reset mail is read back from the site's mail folder
 * through Site.LastMailTo. Reset tokens of chosen ages are built with the app's own Util.Encryptor
 * to find where they expire.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace MELSAVEL.Tests
{
    public class ProfileTests
    {
        /// <summary>
        /// Shared by create and the sign-in tests; the password-change tests move on to password2
        /// and password3.
        /// </summary>
        private const string Password = "password1";

        /// <summary>Creates a profile through the site; the visitor is then signed in.</summary>
        private static string create(Site site, string first = "Casey")
        {
            // Unique keeps addresses apart across tests and runs, since each email may belong to
            // only one profile.
            string email = Site.Unique("casey") + "@example.com";
            site.Post("/profile/create", "FirstName", first, "LastName", "Jones", "Email", email, "password", Password, "confirm", Password);
            return email;
        }

        [Fact]
        public void CreateProfileSignsInOrAnswersWhyNot()
        {
            var site = new Site();
            string email = Site.Unique("casey") + "@example.com";
            // A confirm that differs from the password is refused, and an empty first name fails
            // validation.
            Assert.Contains("Invalid password.", site.Post("/profile/create", "FirstName", "Casey", "LastName", "Jones", "Email", email, "password", Password, "confirm", "password2").Text);
            Assert.Contains("Could not validate parameters.", site.Post("/profile/create", "FirstName", "", "LastName", "Jones", "Email", email, "password", Password, "confirm", Password).Text);

            // Success redirects to /profile/manage and shows the new name.
            var page = site.Post("/profile/create", "FirstName", "Casey", "LastName", "Jones", "Email", email, "password", Password, "confirm", Password);
            Assert.Equal("/profile/manage", page.Path);
            Assert.Contains("New profile created successfully. Casey Jones", page.Text);
            // A second visitor reusing the address is refused.
            Assert.Contains("That email is already in use.", new Site().Post("/profile/create", "FirstName", "C", "LastName", "J", "Email", email, "password", Password, "confirm", Password).Text);
        }

        [Fact]
        public void SignInRemembersAndSignOutForgets()
        {
            // A throwaway visitor creates the profile, so this visitor starts signed out.
            string email = create(new Site());
            var site = new Site();
            Assert.Contains("Sign in failed.", site.SignIn(email, "wrong password").Text);
            // With remember set, the checkbox is sent as "on".
            Assert.Equal("/profile/manage", site.SignIn(email, Password, true).Path);

            // a later visit with only the lasting cookies, none of which holds the password
            var later = new Site();
            // Only cookies expiring more than 29 days out are copied, so the fresh visitor gets in
            // on the lasting remember cookie alone.
            foreach (Cookie c in site.Cookies.GetCookies(new Uri(Site.Url))) if (c.Expires > DateTime.Now.AddDays(29)) later.Cookies.Add(c);
            Assert.Equal("/profile/manage", later.Get("/profile/manage").Path);
            // After a remembered sign-in, the visitor's jar holds no cookie under this name.
            Assert.Null(site.Cookies.GetCookies(new Uri(Site.Url))["_aspz"]);

            // Signing out redirects to sign-in, and afterwards the manage page does too, so the
            // remembered sign-in is cleared as well.
            Assert.Equal("/profile/sign-in", site.Get("/profile/sign-out").Path);
            Assert.Equal("/profile/sign-in", site.Get("/profile/manage").Path);
        }

        [Fact]
        public void ManageListsTeamsAndTodaysGamesForManagers()
        {
            var lg = new TestLeague();
            // The game is dated today; with no time given it shows as 7:00 PM below.
            int today = lg.Game(0, 1, false, DateTime.Today.ToString("yyyy-MM-dd"));
            var manager = lg.Manager(2);

            var page = manager.Get("/profile/manage");
            Assert.Contains("href=\"/team/" + lg.Teams[2] + "/roster\"", page.Html);
            Assert.Contains(lg.TeamNames[2] + " (" + lg.Name + ") - Team Manager", page.Text);
            // Team managers get no today's-games link, and asking for that page sends them back to
            // manage.
            Assert.DoesNotContain("/profile/todays-games", page.Html);
            Assert.Equal("/profile/manage", manager.Get("/profile/todays-games").Path);
            // Anonymous visitors are sent to sign-in.
            Assert.Equal("/profile/sign-in", new Site().Get("/profile/manage").Path);

            var admin = Site.Admin();
            Assert.Contains("/profile/todays-games", admin.Get("/profile/manage").Html);
            page = admin.Get("/profile/todays-games");
            Assert.Contains("href=\"/game/" + today + "/boxscore\"", page.Html);
            // The admin's list shows both team names and the time, and links the game to its box
            // score.
            Assert.Contains(lg.TeamNames[0] + " @ " + lg.TeamNames[1] + ", 7:00 PM", page.Text);
        }

        [Fact]
        public void EditKeepsEmailsUniqueAndPasswordChangesWithTheCurrentOne()
        {
            // A second profile, whose address is later tried as a conflicting new email.
            string taken = create(new Site());
            var site = new Site();
            string email = create(site);
            string id = Site.Scalar("SELECT ProfileId FROM Profiles WHERE Email = @0", email);

            // Changing to the other profile's address is refused, while keeping this address and
            // renaming succeeds.
            Assert.Contains("That email is already in use.", site.Post("/profile/edit", "ProfileId", id, "FirstName", "Casey", "LastName", "Jones", "Email", taken, "originalEmail", email).Text);
            Assert.Equal("/profile/manage", site.Post("/profile/edit", "ProfileId", id, "FirstName", "Kasey", "LastName", "Jones", "Email", email, "originalEmail", email).Path);
            Assert.Contains("Kasey Jones Email: " + email, site.Get("/profile/my-profile").Text);
            string takenId = Site.Scalar("SELECT ProfileId FROM Profiles WHERE Email = @0", taken);
            // Posting another profile's id from this session leaves that profile's name unchanged.
            site.Post("/profile/edit", "ProfileId", takenId, "FirstName", "Kasey", "LastName", "Jones", "Email", taken, "originalEmail", taken);
            Assert.Equal("Casey", Site.Scalar("SELECT FirstName FROM Profiles WHERE ProfileId = @0", takenId));

            // The current password must match before the new one is stored; afterwards sign-in
            // takes the new one.
            Assert.Contains("Current password is incorrect.", site.Post("/profile/change-password", "profileId", id, "current", "nope", "password", "password2", "confirm", "password2").Text);
            Assert.Contains("Password changed succussfully.", site.Post("/profile/change-password", "profileId", id, "current", Password, "password", "password2", "confirm", "password2").Text);
            Assert.Equal("/profile/manage", new Site().SignIn(email, "password2").Path);
        }

        [Fact]
        public void PasswordIsResetThroughTheMailedLink()
        {
            string email = create(new Site());
            var site = new Site();
            // An unknown address is refused.
            Assert.Contains("Email not found.", site.Post("/profile/forgot-password", "email", "nobody-" + email).Text);
            Assert.Contains("Reset initiated.", site.Post("/profile/forgot-password", "email", email).Text);

            // The link is cut from the newest mail to the address, and its xy value is the
            // encrypted reset token.
            string link = Regex.Match(Site.LastMailTo(email), Regex.Escape(Site.Url) + "(/profile/reset-password\\?xy=[\\w-]+)").Groups[1].Value;
            var page = site.Get(link);
            string id = Regex.Match(page.Html, "name=\"profileId\" value=\"(\\d+)\"").Groups[1].Value;
            Assert.Equal(Site.Scalar("SELECT ProfileId FROM Profiles WHERE Email = @0", email), id);

            // A fresh visitor who never opened the link is refused, so the reset post depends on
            // this visitor having opened it.
            Assert.Contains("Invalid parameters.", new Site().Post("/profile/reset-password", "profileId", id, "email", email, "password", "password4", "confirm", "password4").Text);
            page = site.Post("/profile/reset-password", "profileId", id, "email", email, "password", "password3", "confirm", "password3");
            Assert.Equal("/profile/manage", page.Path);
            Assert.Equal("/profile/manage", new Site().SignIn(email, "password3").Path);

            // Tokens encrypt a "yyyy-MM-dd HH:mm:ss id" string. One stamped 50 minutes ago still
            // opens the form and one stamped 2 hours ago is refused, so the limit lies between the
            // two.
            var encryptor = new Util.Encryptor();
            string fresh = encryptor.EncryptToString(DateTime.Now.AddMinutes(-50).ToString("yyyy-MM-dd HH:mm:ss") + " " + id);
            Assert.Contains("name=\"profileId\" value=\"" + id + "\"", site.Get("/profile/reset-password?xy=" + fresh).Html);
            string old = encryptor.EncryptToString(DateTime.Now.AddHours(-2).ToString("yyyy-MM-dd HH:mm:ss") + " " + id);
            Assert.Contains("Password reset request is expired or invalid.", site.Get("/profile/reset-password?xy=" + old).Text);
        }
    }
}
