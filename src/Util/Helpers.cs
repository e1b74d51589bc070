/*
 * Sign-in lookup and checks on form input for the site. GetProfileId first reads an encrypted
 * profile ID from one cookie. Failing that, it decrypts an email and password from two other
 * cookies, looks the profile up, and on a match issues the ID cookie so that later requests take
 * the short path. The other methods check form values on their own, and RandomString builds
 * strings from cryptographic random bytes.
 */
using System;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Web;

namespace MELSAVEL.Util
{
    public class Helpers
    {
        /// <summary>
        /// Returns the signed in profile's Id, and renews the cookie if necessary. Returns 0 if not signed in.
        /// </summary>
        public static int GetProfileId(HttpRequestBase request, HttpResponseBase response)
        {
            var encryptor = new Encryptor();
            // A "_aspx" cookie that is present but fails to decrypt or to parse as a number gives
            // 0 at once, and the email and password cookies are not tried.
            if (request.Cookies["_aspx"] != null)
            {
                try { return Convert.ToInt32(encryptor.DecryptString(request.Cookies["_aspx"].Value)); }
                catch (Exception) { return 0; }
            }
            else if (request.Cookies["_aspy"] != null && request.Cookies["_aspz"] != null)
            {
                var email = encryptor.DecryptString(request.Cookies["_aspy"].Value);
                var pass = encryptor.DecryptString(request.Cookies["_aspz"].Value);
                // A ProfileId above 0 counts as a match; any other value falls through to the
                // final return of 0.
                var profileId = Profile.Repo.GetProfile(email, pass).ProfileId;
                if (profileId > 0)
                {
                    var cookie = new HttpCookie("_aspx", encryptor.EncryptToString(profileId.ToString()));
                    cookie.HttpOnly = true;
                    if (request.Url.Host != "localhost") cookie.Secure = true;
                    response.Cookies.Add(cookie);
                    return profileId;
                }
            }
            return 0;
        }

        public static bool ValidEmail(string email)
        {
            try
            {
                // Comparing the parsed Address with the trimmed input rejects forms that
                // MailAddress accepts but rewrites, such as a display name followed by an address
                // in angle brackets.
                return !string.IsNullOrWhiteSpace(email) && new MailAddress(email).Address == email.Trim();
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>Passwords must match and be at least 8 characters long.</summary>
        public static bool ValidPassword(string password, string confirm)
        {
            return password != null && password == confirm && password.Length >= 8;
        }

        public static string RandomString(int length)
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";
            var bytes = new byte[length];
            using (var random = new RNGCryptoServiceProvider()) random.GetBytes(bytes);

            var result = new char[length];
            // Each byte, 0 to 255, picks an index modulo the table's 57 characters; for example, a
            // byte of 200 gives index 29.
            for (int i = 0; i < length; i++) result[i] = chars[bytes[i] % chars.Length];
            return new string(result);
        }

        public static bool ValidDate(DateTime date)
        {
            return date.Year >= 1800 && date.Year <= 3000;
        }

        /// <summary>A game without a time is allowed; otherwise a time of day.</summary>
        public static bool ValidTime(TimeSpan? time)
        {
            // The range is half-open: 00:00:00 passes, while 24:00:00 and any negative span fail.
            return !time.HasValue || (time.Value >= TimeSpan.Zero && time.Value < TimeSpan.FromDays(1));
        }
    }
}
