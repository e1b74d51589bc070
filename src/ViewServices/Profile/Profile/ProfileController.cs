/*
 * Handles sign-in, sign-out, account creation, password reset and change, and profile editing.
 * Sign-in state is an encrypted profile id in the "_aspx" cookie, written by setProfileCookie
 * through setCookie and read back by getProfileId. Each guarded action calls getProfileId first
 * and redirects to sign-in when it returns 0. Password resets carry the profile id between
 * requests in TempData, set either by signing in to a profile flagged for reset or by decrypting
 * an emailed link, and the reset POST accepts only that stored id. Messages for the next view
 * travel in TempData "Error" and "Success", and all data access goes through the static methods of
 * Repo.
 */
using MELSAVEL.Profile;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;


namespace MELSAVEL.Profile
{
    public class ProfileController : Controller
    {
        # region session
        public ActionResult Manage()
        {
            var profileId = getProfileId();
            if (profileId > 0) 
            {
                var model = Permission.Repo.GetPermissionList(profileId);
                ViewBag.Profile = Repo.GetProfile(profileId);
                return View(model);
            }
            return RedirectToAction("sign-in");
        }

        [ActionName("todays-games")]
        public ActionResult TodaysGames()
        {
            var profileId = getProfileId();
            if (profileId > 0) 
            {
                List<Permission.Model> permissions = Permission.Repo.GetPermissions(profileId);
                if (permissions.Count > 0)
                {
                    // Games are shown only when at least one permission has a Type below 3. For
                    // example, types {3, 5} send the user back to manage, while types {2, 5} list
                    // games.
                    if (permissions.Min(p => p.Type) < 3)
                    {
                        // The whole permission list is passed on, not only the entries with a Type
                        // below 3.
                        List<Game.Model> model = Game.Repo.GetGames(permissions);
                        return View(model);
                    }
                }
                return RedirectToAction("manage");
            }
            return RedirectToAction("sign-in");
        }
        #endregion

        #region authentication
        [ActionName("sign-in")]
        public ActionResult SignIn()
        {
            int profileId = getProfileId();
            // A visitor who is already signed in goes straight to manage instead of seeing the
            // form, as in Create and ForgotPassword.
            if (profileId > 0) return RedirectToAction("manage");
            return View();
        }
        
        [HttpPost, ActionName("sign-in")]
        public ActionResult SignIn(string email, string password, string remember)
        {
            var profile = Repo.GetProfile(email, password);
            // An unknown email or a wrong password gives a Model whose ProfileId is 0, so failure
            // is tested on the id.
            if (profile.ProfileId > 0) 
            {
                // A profile flagged for reset gets no sign-in cookie. Its id and email pass
                // through TempData to Reset, which renders only when that id is present.
                if (profile.ResetNeeded)
                {
                    TempData["ProfileId"] = profile.ProfileId;
                    TempData["Email"] = profile.Email;
                    TempData["Success"] = "Please update your password.";
                    return RedirectToAction("reset");
                }
                // The checkbox posts "on" only when it is ticked. A ticked box makes the cookie
                // last 30 days; otherwise it is a session cookie.
                setProfileCookie(profile.ProfileId, email, password, remember == "on");
                return RedirectToAction("manage");
            } 
            else
            {
                TempData["Error"] = "Sign in failed. Email and password combination not found.";
                return View();
            }
        }

        [ActionName("sign-out")]
        public ActionResult SignOut()
        {
            // Setting the expiry a day in the past makes the browser drop each cookie. The _aspy
            // and _aspz pair is cleared too, because getProfileId still signs a visitor in from
            // it.
            Response.Cookies["_aspx"].Expires = DateTime.Now.AddDays(-1);
            Response.Cookies["_aspy"].Expires = DateTime.Now.AddDays(-1);
            Response.Cookies["_aspz"].Expires = DateTime.Now.AddDays(-1);
            Response.Cookies["p"].Expires = DateTime.Now.AddDays(-1); //to remove old cookie
            return RedirectToAction("sign-in");
        }
        #endregion
        
        #region profile management

        public ActionResult Create()
        {
            int profileId = getProfileId();
            if (profileId > 0) return RedirectToAction("manage");
            return View();
        }
        
        [HttpPost]
        public ActionResult Create(Model profile, string password, string confirm)
        {
            // The checks run in order and only the first failure is reported, so a taken email is
            // reported before the fields are validated.
            if (Repo.GetProfileId(profile.Email) > 0)
            {
                TempData["Error"] = "That email is already in use. Use the Forgot Password link, or try another email.";
            }
            else if (!profile.IsValid(false))
            {
                TempData["Error"] = "Could not validate parameters. Make sure Javascript is enabled and please try again.";
            }
            else if (!Util.Helpers.ValidPassword(password, confirm))
            {   
                TempData["Error"] = "Invalid password. Passwords must match and be at least 8 characters long.";
            }
            else 
            {
                // The new profile is signed in at once with a session cookie, which is never
                // remembered.
                var profileId = Repo.CreateProfile(profile, password);
                setProfileCookie(profileId, null, null, false);
                TempData["Success"] = "New profile created successfully.";
                return RedirectToAction("manage");
            }
            return View();
        }

        [ActionName("forgot-password")]
        public ActionResult ForgotPassword()
        {
            int profileId = getProfileId();
            if (profileId > 0) return RedirectToAction("manage");
            return View();
        }

        [HttpPost, ActionName("forgot-password")]
        public ActionResult ForgotPassword(string email)
        {
            // Only a known email triggers the instructions, and the id found here is passed along
            // with the address.
            int profileId = Repo.GetProfileId(email);
            if (profileId > 0) 
            {
                Util.Email.SendPasswordResetInstructions(email, profileId);
                TempData["Success"] = "Reset initiated. Please check your email for further instructions.";
                return RedirectToAction("sign-in");
            }
            else
            { 
                TempData["Error"] = "Email not found. Please try again, or create a new account.";
                return View();
            }
        }

        public ActionResult Reset()
        {
            // Convert.ToInt32 turns a missing TempData entry (null) into 0, so opening this page
            // without a flagged sign-in redirects to sign-in.
            int profileId = Convert.ToInt32(TempData["ProfileId"]);
            if (profileId > 0)
            {
                ViewBag.ProfileId = profileId;
                ViewBag.Email = TempData["Email"];
                // Reading TempData marks the entry for removal. Keep holds ProfileId for the
                // reset-password POST, which compares the posted id against it.
                TempData.Keep("ProfileId");
                // The named view is the same reset-password form that the emailed link opens.
                return View("Reset-Password");
            }
            else
            {
                return RedirectToAction("sign-in");
            }
        }

        [ActionName("reset-password")]
        public ActionResult ResetPassword(string xy)
        {
            try
            {
                // The decrypted token must split on spaces into exactly three parts: a date, a
                // time and a profile id.
                string[] values = new Util.Encryptor().DecryptString(xy).Split(' ');
                if (values.Length == 3)
                {
                    // The first two parts are joined back into one timestamp, and the link is
                    // honoured until one hour after it.
                    DateTime reset = Convert.ToDateTime(values[0] + " " + values[1]);
                    var profile = Repo.GetProfile(Convert.ToInt32(values[2]));
                    if (profile.ProfileId > 0 && DateTime.Now <= reset.AddHours(1))
                    { 
                        // Storing the id here lets the following POST change the password for this
                        // profile.
                        TempData["ProfileId"] = profile.ProfileId;
                        ViewBag.ProfileId = profile.ProfileId;
                        ViewBag.Email = profile.Email;
                        return View();
                    }
                }
            }
            catch (Exception) { }
            // Any failure to decrypt, parse or look up the token ends here, with the same message
            // as an expired link. Invalid tells the view there is no usable form.
            TempData["Error"] = "Password reset request is expired or invalid.";
            ViewBag.Invalid = true;
            return View();
        }

        [HttpPost, ActionName("reset-password")]
        public ActionResult ResetPassword(int profileId, string email, string password, string confirm)
        {
            // the profile must come from a valid reset link or a sign-in that needs a reset
            if (profileId <= 0 || profileId != Convert.ToInt32(TempData.Peek("ProfileId")))
            {
                // Peek, unlike reading through the indexer, leaves ProfileId in TempData. A
                // missing entry converts to 0, which never matches a positive id.
                TempData["Error"] = "Invalid parameters. Please try again.";
            }
            else if (!Util.Helpers.ValidPassword(password, confirm))
            {
                TempData["Error"] = "Invalid password. Passwords must match and be at least 8 characters long.";
            }
            else
            {
                // Repo.ChangePassword also clears ResetNeeded, so the next sign-in no longer
                // detours to reset.
                if (Repo.ChangePassword(profileId, password))
                {
                    // The id is removed only after a successful change, so a failed attempt can be
                    // retried from the same form.
                    TempData.Remove("ProfileId");
                    TempData["Success"] = "Password reset succussfully.";
                    setProfileCookie(profileId, null, null, false);
                    return RedirectToAction("manage");
                }
                else
                {
                    TempData["Error"] = "Server error. Please try again in a few moments."; 
                }
            }
            // Refilling ViewBag puts the id and email back on the redisplayed form, which the next
            // POST needs.
            ViewBag.ProfileId = profileId;
            ViewBag.Email = email;
            return View();
        }
        
        [ActionName("my-profile")]
        public ActionResult MyProfile()
        {
            int profileId = getProfileId();
            if (profileId > 0) 
            {
                Model model = Repo.GetProfile(profileId);
                return View(model);
            }
            return RedirectToAction("sign-in");
        }
        
        public ActionResult Edit()
        {
            int profileId = getProfileId();
            if (profileId > 0) 
            {
                Model model = Repo.GetProfile(profileId);
                return View(model);
            }
            return RedirectToAction("sign-in");
        }

        [HttpPost]
        public ActionResult Edit(Model profile, string originalEmail)
        {
            // The posted id must equal the id in the signed-in cookie, so this form edits only the
            // signed-in profile.
            if (profile.ProfileId <= 0 || profile.ProfileId != getProfileId())
                return RedirectToAction("sign-in");
            // The uniqueness check is skipped when the email is unchanged; otherwise the profile
            // would find its own row.
            if (originalEmail != profile.Email && Repo.GetProfileId(profile.Email) > 0)
            {
                TempData["Error"] = "That email is already in use. Please try another.";
                return View(profile);
            }
            // IsValid(true) also requires a positive id, and it runs after the email clash check.
            if (profile.IsValid(true))
            {
                if (Repo.EditProfile(profile))
                {
                    TempData["Success"] = "Profile updated successfully";
                    return RedirectToAction("manage");
                }
                else
                { 
                    TempData["Error"] = "Server error. Please try again in a few moments."; 
                }        
            }
            else 
            {
                TempData["Error"] = "Parameters invalid. Please try again."; 
            }
            return View(profile);
        }

        [ActionName("change-password")]
        public ActionResult ChangePassword()
        {
            int profileId = getProfileId();
            if (profileId > 0) 
            {
                ViewBag.ProfileId = profileId;
                return View();
            }
            return RedirectToAction("sign-in");
        }

        [HttpPost, ActionName("change-password")]
        public ActionResult ChangePassword(int profileId, string current, string password, string confirm)
        {
            // Verifying the current password for the posted id comes first. A wrong password, an
            // unknown id or a missing salt all yield ProfileId 0.
            if (Repo.GetProfile(profileId, current).ProfileId > 0)
            {
                if (Util.Helpers.ValidPassword(password, confirm))
                {
                    if (Repo.ChangePassword(profileId, password))
                    {
                        TempData["Success"] = "Password changed succussfully.";
                        return RedirectToAction("manage");
                    }
                    else
                    {
                        TempData["Error"] = "Server error. Please try again in a few moments."; 
                    }
                }
                else
                { 
                    TempData["Error"] = "Invalid password. Passwords must match and be at least 8 characters long."; 
                }
            }
            else
            { 
                TempData["Error"] = "Current password is incorrect."; 
            }

            // The id goes back into ViewBag so that the redisplayed form posts the same profile
            // again.
            ViewBag.ProfileId = profileId;
            return View();
        }
        #endregion

        #region helpers
        private void setProfileCookie(int profileId, string email, string password, bool remember)
        {
            // a remembered sign-in keeps the profile's cookie for 30 days, never the password
            setCookie("_aspx", profileId.ToString(), true, remember ? 30 : 0);
        }

        /// <summary>
        /// Safely sets cookies
        /// </summary>
        /// <param name="name">Name of cookie to set</param>
        /// <param name="value">Value of cookie to set</param>
        /// <param name="encrypt">True will encrypt the value, false will set as-is</param>
        /// <param name="expiration">Amount of days to preserve the cookie</param>
        private void setCookie(string name, string value, bool encrypt, double expiration)
        {
            // A new Encryptor is made for each call. EncryptToString is the counterpart of the
            // DecryptString call in getProfileId.
            var encryptor = new Util.Encryptor();
            var cookie = new HttpCookie(name, encrypt ? encryptor.EncryptToString(value) : value);
            // HttpOnly keeps the cookie out of reach of page scripts.
            cookie.HttpOnly = true;
            // Secure is left off only for localhost, so a plain-HTTP development host still
            // receives the cookie back.
            if (Request.Url.Host != "localhost") cookie.Secure = true;
            // An expiration of 0 or less leaves Expires unset, which makes a session cookie that
            // ends with the browser session.
            if (expiration > 0) cookie.Expires = DateTime.Now.AddDays(expiration);
            Response.Cookies.Add(cookie);
        }

        /// <summary>
        /// Returns the profile's Id, and renews cookie if necessary. Returns 0 if not signed in.
        /// </summary>
        private int getProfileId()
        {
            var encryptor = new Util.Encryptor();
            if (Request.Cookies["_aspx"] != null)
            {
                var value = Request.Cookies["_aspx"].Value;
                // A cookie that fails to decrypt or to parse counts as signed out instead of
                // raising an error.
                try { return Convert.ToInt32(encryptor.DecryptString(value)); }
                catch (Exception) { return 0; }
            }
            else if (Request.Cookies["_aspy"] != null && Request.Cookies["_aspz"] != null)
            {
                // Without _aspx, the _aspy and _aspz cookies hold an encrypted email and password.
                // If they still sign in, a fresh session _aspx cookie is written, so later
                // requests take the first branch.
                var email = encryptor.DecryptString(Request.Cookies["_aspy"].Value);
                var pass = encryptor.DecryptString(Request.Cookies["_aspz"].Value);
                var profileId = Repo.GetProfile(email, pass).ProfileId;
                if (profileId > 0) 
                {
                    setProfileCookie(profileId, null, null, false);
                    return profileId;
                }
            }
            // A failed sign-in from the pair, or no cookies at all, returns 0.
            return 0;
        }

        # endregion
    }
}
