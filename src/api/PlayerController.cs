/*
 * Receives roster and player edits from forms and scripted calls. Each write action checks the
 * posted model, then checks that the signed-in profile is authorized for the team, then calls
 * Player.Repo. Form actions report through TempData and redirect to a roster page, while SaveAjax
 * and Search answer with JSON.
 */
using System.Web.Mvc;

namespace MELSAVEL.Player {
	public class PlayerController : Controller
	{
		[HttpPost]
		[ActionName("remove-instance")]
		public ActionResult RemoveInstance(int id, string ret)
		{
			// Loads the entry first, because its TeamId decides who may remove it and where to
			// redirect.
			var instance = Repo.GetInstance(id);
			if (!Team.Repo.Authorized(instance.TeamId, Util.Helpers.GetProfileId(Request, Response)))
				TempData["Error"] = "You do not have permission to change this roster.";
			else if (Repo.RemoveInstance(id))
				TempData["Success"] = "Roster entry removed successfully.";
			else
				TempData["Error"] = "Server error. Please try again.";

			// Follows ret only when it is a local URL; anything else falls back to the team
			// roster.
			return Redirect(Url.IsLocalUrl(ret) ? ret : "/team/" + instance.TeamId + "/roster");
		}

		[HttpPost]
		[ActionName("save-instance")]
		public ActionResult SaveInstance(Model player)
		{
			if (player.InstanceValid())
			{
				if (!Team.Repo.Authorized(player.TeamId, Util.Helpers.GetProfileId(Request, Response)))
					TempData["Error"] = "You do not have permission to change this roster.";
				else if (Repo.SaveInstance(player))
					TempData["Success"] = "Roster entry saved successfully.";
				else
					TempData["Error"] = "Server error. Please try again.";
			}
			else
				TempData["Error"] = "Error saving roster entry. Parameters invalid.";

			// The redirect path carries the entry's SeasonId as well as its team.
			return Redirect("/team/" + player.TeamId + "/roster/" + player.SeasonId);
		}

		[HttpPost]
		public ActionResult Save(Model player)
		{
			// Authorization is checked against the TeamId posted with the player. Success is
			// judged by the PlayerId of the row that SavePlayer reads back.
			if (player.PlayerValid())
			{
				if (!Team.Repo.Authorized(player.TeamId, Util.Helpers.GetProfileId(Request, Response)))
					TempData["Error"] = "You do not have permission to save this player.";
				else if (Repo.SavePlayer(player).PlayerId > 0)
					TempData["Success"] = "Player updated successfully.";
				else
					TempData["Error"] = "Server error. Please try again.";
			}
			else
				TempData["Error"] = "Error saving player. Parameters invalid.";

			return Redirect("/team/" + player.TeamId + "/roster");
		}

		[HttpPost]
		public JsonResult SaveAjax(Model player)
		{
			if (player.PlayerValid())
			{
				if (!Team.Repo.Authorized(player.TeamId, Util.Helpers.GetProfileId(Request, Response)))
					return Json(new { Error = "You do not have permission to save this player." });
				// On success, returns the stored player row read back by SavePlayer as JSON.
				// Failures return an object holding only an Error string.
				var p = Repo.SavePlayer(player);
				if (p.PlayerId > 0)
					return Json(p);
				else
					return Json(new { Error = "Server error. Please try again" });
			}
			else
				return Json(new { Error = "Error saving player. Parameters invalid." });
		}

		[HttpPost]
		public JsonResult Search(string firstName, string lastName)
		{
			// FindPlayers matches on substrings, so at least three letters of last name are
			// required. This check also keeps lastName non-null before it reaches FindPlayers.
			if (lastName == null || lastName.Length < 3)
				return Json(new { Error = "Must provide at least 3 letters of last name." });

			var players = Repo.FindPlayers(firstName, lastName);
			return Json(players);
		}
	}
}
