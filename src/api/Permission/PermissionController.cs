using System.Web.Mvc;

namespace MELSAVEL.Permission {
	public class PermissionController : Controller
	{
		[HttpPost]
		public ActionResult Add(Model perm, string email)
		{
			// if we're not signed in there's no point, nothing we can do really
			var profileId = Util.Helpers.GetProfileId(Request, Response);
			if (profileId > 0)
			{
				// load the profile of the signed in user, to be used in email notifications
				var profile = MELSAVEL.Profile.Repo.GetProfile(profileId);
				// only those who manage the object can grant permissions on it
				if (!manages(perm, profileId))
					TempData["Error"] = "Not authorized to grant permissions.";
				// verify that submitted email is formatted properly
				else if (Util.Helpers.ValidEmail(email))
				{
					// load this profile
					var newProfile = MELSAVEL.Profile.Repo.GetProfile(email);
					// if we got a valid response it means there's a valid record with this email.
					// if not we won't even bother with an error since the email won't get
					// replies anyway so we can pretend it went fine
					if (newProfile.ProfileId > 0)
					{
						// Valid does not look at ProfileId, so it is filled in from the looked-up
						// profile.
						perm.ProfileId = newProfile.ProfileId;
						if (perm.Valid())
						{
							if (Repo.Add(perm))
							{
								Util.Email.SendPermissionNotification(newProfile, profile, perm);
								TempData["Success"] = "Permission granted successfully.";
							}
							else
								TempData["Error"] = "Server error. Please try again shortly.";
						}
						else
							TempData["Error"] = "Invalid parameters. Please try again.";
					}
					else
					{
						// profile didn't exist. create one that's marked for a reset and
						// send an email to the entered address, pretending this is all fine
						// just in case it is a valid email somehow the attacker can't check
						// try to insert new profile record with a random key.
						var p = new Profile.Model();
						p.Email = email;
						p.ResetNeeded = true;
						p.FirstName = "";
						p.LastName = "";
						// The same key is stored with the new profile and sent in the invitation
						// email.
						var key = Util.Helpers.RandomString(8);
						var id = MELSAVEL.Profile.Repo.CreateProfile(p, key);
						if (id > 0)
						{
							// now that we've created a profile record successfully, we've got
							// a profileId and we can add permissions to the player model.
							perm.ProfileId = id;

							if (Repo.Add(perm))
							{
								Util.Email.SendPermissionInvitation(email, key, profile, perm);
								TempData["Success"] = "Permission granted successfully.";
							}
							else
								TempData["Error"] = "Server error. Please try again shortly.";
						}
						else
							TempData["Error"] = "Server error. Please try again shortly.";
					}
				}
				else
					TempData["Error"] = "Invalid email.";

				return Redirect("/team/" + perm.ObjectId + "/roster");
			}
			else
				return Redirect("/profile/sign-in");
		}

		[HttpPost]
		public ActionResult Remove(int id)
		{
			var perm = Repo.GetPermission(id);
			if (perm.PermissionId > 0)
			{
				// Authorization uses the stored permission's type and object, not request data.
				if (!manages(perm, Util.Helpers.GetProfileId(Request, Response)))
					TempData["Error"] = "Not authorized to remove permissions.";
				else if (Repo.Delete(id))
					TempData["Success"] = "Permission removed successfully.";
				else
					TempData["Error"] = "Server error. Please try again shortly.";

				// Only team permissions have a page to return to; for other types MVC renders the
				// null result as empty.
				switch (perm.Type)
				{
					case 3: return Redirect("/team/" + perm.ObjectId + "/roster");
					default: return null;
				}
			}

			// A PermissionId of 0 is treated as not found.
			return HttpNotFound();
		}

		/// <summary>Whether a profile manages the object of a permission: the team, or anything for an admin.</summary>
		private static bool manages(Model perm, int profileId)
		{
			// Type 3 is checked against that team; any other type needs the caller to hold a Type
			// 0 permission.
			return perm.Type == 3 ? Team.Repo.Authorized(perm.ObjectId, profileId) : Repo.GetPermissions(profileId).Exists(p => p.Type == 0);
		}
	}
}
