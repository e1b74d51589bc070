/*
 * Holds one goal with its scorer, optional assists and optional special type, plus display fields
 * filled from joined queries. GetTime and Assists format the row for display. Valid is the range
 * check used before saving, and the IComparable implementation orders goals by period and then
 * clock time.
 */
using System;
using System.Linq;
using MELSAVEL.Util;

namespace MELSAVEL.Goal
{
	public class Model : IComparable<Model>
	{
		// primary database fields
		public int GoalId { get; set; }
		public int GameId { get; set; }
		public int TeamId { get; set; }
		public int Period { get; set; }
		public TimeSpan Time { get; set; }
		public int Scorer { get; set; }
		/// <summary>
		/// Null means no assist, and both Assists and Valid treat null as absent.
		/// </summary>
		public int? PrimaryAssist { get; set; }
		public int? SecondaryAssist { get; set; }
		public int? SpecialType { get; set; }

		// this doesn't come from the database, here for calculation convenience
		public bool Home { get; set; }

		// stuff that gets pulled from join query for other meta if needed
		public string TeamAbbreviation { get; set; }
		public string ScorerName { get; set; }
		public string ScorerCount { get; set; }
		public string PrimaryName { get; set; }
		public string PrimaryCount { get; set; }
		public string SecondaryName { get; set; }
		public string SecondaryCount { get; set; }
		public string GoalType { get; set; }
		public string GetTime()
		{
			return Time.ToString(@"m\:ss");
		}

		/// <summary>
		/// Only the primary assist decides whether the goal counts as assisted, so a secondary
		/// assist without a primary still yields UNASSISTED. With both set, the result is ASST:
		/// followed by the two names separated by a comma.
		/// </summary>
		public string Assists
		{
			get
			{
				if (PrimaryAssist.HasValue)
				{
					if (SecondaryAssist.HasValue)
						return "ASST: " + PrimaryName + ", " + SecondaryName;

					return "ASST: " + PrimaryName;
				}

				return "UNASSISTED";
			}
		}

		public bool CanEdit { get; set; }
		public bool CanDelete { get; set; }

		/// <summary>
		/// Manager mode edits an existing row, so it requires a GoalId above 0. Assist ids are
		/// checked only when present, and SpecialType, when set, must be 0, 1 or 2.
		/// </summary>
		public bool Valid(bool manager)
		{
			// making assumptions in these checks
			if (GoalId < 0 || (manager && GoalId <= 0))
				return false;

			if (GameId <= 0)
				return false;

			if (TeamId <= 0)
				return false;

			if (Period <= 0 || Period > 10)
				return false;

			if (Time.TotalSeconds < 0 || Time.TotalSeconds > 1800)
				return false;

			if (Scorer < 0)
				return false;

			if (PrimaryAssist.HasValue)
			{
				if (PrimaryAssist.Value < 0)
					return false;
			}

			if (SecondaryAssist.HasValue)
			{
				if (SecondaryAssist.Value < 0)
					return false;
			}

			if (SpecialType.HasValue)
			{
				if (SpecialType.Value < 0 || SpecialType.Value > 2) return false;
			}

			return true;
		}

		int IComparable<Model>.CompareTo(Model other)
		{
			// if perioid is different, sort on that
			if (Period.CompareTo(other.Period) != 0)
				return Period.CompareTo(other.Period);

			// sort on time
			return Time.CompareTo(other.Time);
		}
	}
}
