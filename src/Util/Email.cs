using System;
using System.Configuration;
using System.IO;
using System.Net.Configuration;
using System.Net.Mail;
using System.Web;

namespace MELSAVEL.Util
{
    /// <summary>Mail to profiles, sent with the mail settings of Web.config.</summary>
    public class Email
    {
        /// <summary>Mails a link to reset the password, valid for an hour.</summary>
        public static void SendPasswordResetInstructions(string email, int profileId)
        {
            // The token is the local time in sortable form, a space, then the profile Id. The
            // tests build reset tokens in this same format, so the two must change together.
            var xy = new Encryptor().EncryptToString(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + profileId);
            send(email, "Password reset",
                "A password reset was requested for your profile. Follow this link within an hour to choose a new password:\n\n" +
                siteUrl() + "/profile/reset-password?xy=" + xy);
        }

        /// <summary>Tells an existing profile that it was given a permission.</summary>
        public static void SendPermissionNotification(Profile.Model newProfile, Profile.Model profile, Permission.Model perm)
        {
            send(newProfile.Email, "New permission",
                "Hello " + newProfile.Name + ",\n\n" + profile.Name + " made you " + role(perm) + ".\n\n" +
                "Sign in at " + siteUrl() + "/profile/sign-in to use it.");
        }

        /// <summary>Tells a new address its permission and the temporary password to sign in with.</summary>
        public static void SendPermissionInvitation(string email, string key, Profile.Model profile, Permission.Model perm)
        {
            send(email, "Invitation",
                profile.Name + " made you " + role(perm) + ".\n\n" +
                "Sign in at " + siteUrl() + "/profile/sign-in with this email and the temporary password " + key + ", then choose your own password.");
        }

        /// <summary>
        /// Names the permission for the mail text. Underscores in the enum name become spaces and
        /// the result is lowercased.
        /// </summary>
        private static string role(Permission.Model perm)
        {
            var name = Enum.GetName(typeof(PermissionType), perm.Type).Replace("_", " ").ToLower();
            // Only type 3 names a team, so only it looks up its ObjectId as a team Id. A Type with
            // no enum name gives null and Replace throws.
            return perm.Type == 3 ? name + " of " + Team.Repo.GetTeam(perm.ObjectId).Name : name;
        }

        private static string siteUrl()
        {
            // If SiteUrl is missing, concatenation treats null as empty and the links carry only
            // the path.
            return ConfigurationManager.AppSettings["SiteUrl"];
        }

        private static void send(string to, string subject, string body)
        {
            // One client per message, disposed once the message is sent.
            using (var client = new SmtpClient())
            {
                // Mono's SmtpClient reads the host but not the delivery method; a relative pickup folder is in the site folder
                var settings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                client.DeliveryMethod = settings.DeliveryMethod;
                // A relative pickup folder is resolved against the application root and created if
                // absent, so the first mail does not fail on a missing folder.
                if (settings.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
                    client.PickupDirectoryLocation = Directory.CreateDirectory(Path.Combine(HttpRuntime.AppDomainAppPath, settings.SpecifiedPickupDirectory.PickupDirectoryLocation)).FullName;

                client.Send(new MailMessage { To = { to }, Subject = subject, Body = body });
            }
        }
    }
}
