/*
 * Receives penalty form posts, validates them, checks rights on the penalty's team, stores them
 * and redirects to the game's box score.
 */
using System.Web.Mvc;
using MELSAVEL.Util;

namespace MELSAVEL.Penalty {
	public class PenaltyController : Controller
	{
		[HttpPost]
		public ActionResult Save(Model penalty, bool manager = false)
		{
			if (penalty.Valid(manager))
			{
				var profileId = Helpers.GetProfileId(Request, Response);
				if (profileId > 0 && Team.Repo.Authorized(penalty.TeamId, profileId))
				{
					// Manager mode changes only the player on an existing penalty; otherwise
					// Repo.Save inserts or fully updates the row.
					if (manager ? Repo.UpdatePlayer(penalty) : Repo.Save(penalty))
						TempData["Success"] = "Penalty saved successfully.";
					else
						TempData["Error"] = "Server error. Please try again shortly.";
				}
				else
					TempData["Error"] = "You do not have permission to save this penalty.";
			}
			else
				TempData["Error"] = "Parameters invalid. Please try again.";

			return Redirect("/game/" + penalty.GameId + "/boxscore");
		}
	}
}
