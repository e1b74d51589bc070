/*
 * Handles form posts that save or delete goals. Each action answers with a redirect to the game's
 * box score and leaves a TempData message.
 */
using System.Web.Mvc;
using MELSAVEL.Util;

namespace MELSAVEL.Goal
{
	public class GoalController : Controller
	{
		/// <summary>
		/// Checks run in order: field ranges, then a signed-in profile, then rights on the goal's
		/// team. In manager mode only Repo.UpdatePoints runs; otherwise Repo.SaveGoal runs.
		/// </summary>
		[HttpPost]
		public ActionResult Save(Model goal, bool manager = false)
		{
			if (goal.Valid(manager))
			{
				var profileId = Helpers.GetProfileId(Request, Response);
				if (profileId > 0 && Team.Repo.Authorized(goal.TeamId, profileId))
				{
					if (manager ? Repo.UpdatePoints(goal) : Repo.SaveGoal(goal))
						TempData["Success"] = "Goal saved successfully.";
					else
						TempData["Error"] = "Server error. Please try again shortly.";
				}
				else
					TempData["Error"] = "You do not have permission to save this goal.";
			}
			else
				TempData["Error"] = "Parameters invalid. Please try again.";

			return Redirect("/game/" + goal.GameId + "/boxscore");
		}

		/// <summary>
		/// DeleteGoal receives only the goal id. Requiring the goal to appear in this game's goal
		/// list ties the deletion to a game the profile is authorized for.
		/// </summary>
		[HttpPost]
		public ActionResult Delete(int goalId, int gameId)
		{
			if (!Game.Repo.Authorized(gameId, Helpers.GetProfileId(Request, Response)) || !Repo.GetGoals(gameId).Exists(gl => gl.GoalId == goalId))
				TempData["Error"] = "You do not have permission to delete this goal.";
			else if (Repo.DeleteGoal(goalId))
				TempData["Success"] = "Goal deleted successfully.";
			else
				TempData["Error"] = "Server error. Please try again shortly.";

			return Redirect("/game/"+ gameId +"/boxscore");
		}

	}
}
