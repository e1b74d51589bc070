/*
 * Reads and writes the MySQL Profiles table through parameterised commands that the Data helpers
 * execute. Each profile select shares one column list, so its row maps onto Model the same way.
 * The stored Password is the SHA-256 hash of the password followed by an 8-character random salt
 * kept in the Salt column. Checking or changing a password therefore first reads the salt and then
 * recomputes the hash. When the salt is missing, a lookup returns an empty Model, and callers
 * treat its ProfileId of 0 as not found.
 */
using System;
using System.Web;
using MySql.Data.MySqlClient;
using MELSAVEL.Util;


namespace MELSAVEL.Profile
{
    public class Repo
    {
        /// <summary>
        /// Ends in a space so that each method can append its own WHERE clause directly.
        /// </summary>
        private static readonly string query = @"SELECT ProfileId, FirstName, LastName, Email, DateCreated, ResetNeeded FROM Profiles ";
       
        #region select
        public static Model GetProfile(int profileId) 
        {
            var cmd = new MySqlCommand(query + "WHERE ProfileId = @p;");
            cmd.Parameters.AddWithValue("@p", profileId);
            return Data.GetModel<Model>(cmd);
        }

        public static Model GetProfile(string email)
        {
            var cmd = new MySqlCommand(query + "WHERE Email = @e;");
            cmd.Parameters.AddWithValue("@e", email);
            return Data.GetModel<Model>(cmd);
        }

        public static Model GetProfile(string email, string password)
        {
            var salt = getSalt(email);
            // An email with no salt has no profile, so an empty Model (ProfileId 0) is returned
            // without a second query.
            if (salt == null) return new Model();
            var encryptedPassword = getEncryptedPassword(salt, password);
            // The row must match both the email and the salted hash, so a wrong password finds no
            // row.
            var cmd = new MySqlCommand(query + "WHERE Email = @email AND Password = @pass");
            cmd.Parameters.AddWithValue("@email", email);
            cmd.Parameters.AddWithValue("@pass", encryptedPassword);
            return Data.GetModel<Model>(cmd);
        }

        public static Model GetProfile(int profileId, string password)
        {
            var salt = getSalt(profileId);
            // As with the email overload, a missing salt short-circuits to an empty Model.
            if (salt == null) return new Model();
            var encryptedPassword = getEncryptedPassword(salt, password);
            var cmd = new MySqlCommand(query + "WHERE ProfileId = @p AND Password = @pass");
            cmd.Parameters.AddWithValue("@p", profileId);
            cmd.Parameters.AddWithValue("@pass", encryptedPassword);
            return Data.GetModel<Model>(cmd);
        }

        /// <summary>
        /// Returns the specified profile's Id. Returns 0 if unable to find
        /// </summary>
        /// <param name="email">Email of the profile to look up</param>
        public static int GetProfileId(string email)
        {
            var cmd = new MySqlCommand("SELECT ProfileId FROM Profiles WHERE Email = @e;");
            cmd.Parameters.AddWithValue("@e", email);
            return Data.GetInt(cmd);
        }

        /// <summary>
        /// Creates the profile. Returns profile Id, or 0 if not inserted.
        /// </summary>
        /// <param name="profile">The profile to inser</param>
        /// <param name="password">Must be at least 8 characters</param>
        public static int CreateProfile(Model profile, string password) 
        {
            // Eight random characters become this profile's salt, stored next to the hash so that
            // later checks can recompute it.
            var salt = Helpers.RandomString(8);
            var encryptedPassword = getEncryptedPassword(salt, password);
            // Both statements run as one command. LAST_INSERT_ID returns the new row's id on the
            // same connection, and GetInt reads it back.
            var cmd = new MySqlCommand("INSERT INTO Profiles (FirstName, LastName, Email, Password, Salt, ResetNeeded, DateCreated) VALUES (@f, @l, @e, @pass ,@s, @r, @d); SELECT LAST_INSERT_ID();");
            // Trim needs non-null names and email; the controller's IsValid check guarantees them
            // before calling.
            cmd.Parameters.AddWithValue("@f", profile.FirstName.Trim());
            cmd.Parameters.AddWithValue("@l", profile.LastName.Trim());
            cmd.Parameters.AddWithValue("@e", profile.Email.Trim());
            cmd.Parameters.AddWithValue("@pass", encryptedPassword);
            cmd.Parameters.AddWithValue("@s", salt);
            cmd.Parameters.AddWithValue("@r", profile.ResetNeeded);
            // Only the date part of now is stored, so DateCreated holds midnight of the creation
            // day.
            cmd.Parameters.AddWithValue("@d", DateTime.Now.Date);
            return Data.GetInt(cmd);
        }
        #endregion

        #region update
        public static bool EditProfile(Model profile) 
        {
            // The email is overwritten directly; the controller checks for a clash with other
            // profiles before calling.
            var cmd = new MySqlCommand("UPDATE Profiles SET FirstName = @f, LastName = @l, Email = @e WHERE ProfileId = @p;");
            cmd.Parameters.AddWithValue("@f", profile.FirstName.Trim());
            cmd.Parameters.AddWithValue("@l", profile.LastName.Trim());
            cmd.Parameters.AddWithValue("@e", profile.Email.Trim());
            cmd.Parameters.AddWithValue("@p", profile.ProfileId);
            return Data.ExecuteCommand(cmd);
        }

        public static bool ChangePassword(int profileId, string password)
        {
            var salt = getSalt(profileId);
            // A missing salt means there is no such profile, reported as false without running the
            // update.
            if (salt == null) return false;
            var encryptedPassword = getEncryptedPassword(salt, password);
            // The existing salt is reused, so only the hash changes, and ResetNeeded is cleared in
            // the same statement.
            var cmd = new MySqlCommand("UPDATE Profiles SET Password = @pass, ResetNeeded = FALSE WHERE ProfileId = @p;");
            cmd.Parameters.AddWithValue("@pass", encryptedPassword);
            cmd.Parameters.AddWithValue("@p", profileId);
            return Data.ExecuteCommand(cmd);
        }
        #endregion
      
        /// <summary>
        /// Returns the salt for the given email profile
        /// </summary>
        private static string getSalt(string email)
        {
            var cmd = new MySqlCommand("SELECT Salt FROM Profiles WHERE Email = @e;");
            cmd.Parameters.AddWithValue("@e", email);
            return Data.GetString(cmd);
        }

        /// <summary>
        /// Returns the salt for the given profileId
        /// </summary>
        private static string getSalt(int profileId) 
        {
            var cmd = new MySqlCommand("SELECT Salt FROM Profiles WHERE ProfileId=@p");
            cmd.Parameters.AddWithValue("@p", profileId);
            return Data.GetString(cmd);
        }
        
        /// <summary>
        /// Returns the encrypted password given the salt and unencrypted password
        /// </summary>
        /// <param name="salt">must be the exact salt for the profile in question</param>
        private static byte[] getEncryptedPassword(string salt, string pass) 
        {
            var crypt = new System.Security.Cryptography.SHA256Managed();
            // The password and salt are concatenated in that order before UTF-8 encoding; for
            // example "secret" with salt "abcdefgh" hashes "secretabcdefgh". Every stored hash
            // depends on this order.
            return crypt.ComputeHash(System.Text.Encoding.UTF8.GetBytes(pass + salt));
        }
    }
}
