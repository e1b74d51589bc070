/*
 * Holds one penalty record and the hockey arithmetic built on it. Database columns fill the id,
 * period, clock and code fields. The two string properties turn the integer codes into readable
 * enum names, and GetDuration, GetPim and GameTime derive minutes and elapsed time from those
 * fields. Valid is the range check the save action calls before any database work, and the
 * IComparable implementation orders penalties by period and clock.
 */
using System;
using MELSAVEL.Util;

namespace MELSAVEL.Penalty {
	public class Model : IComparable<Model>
	{
		public int PenaltyId { get; set; }
		public int GameId { get; set; }
		public int TeamId { get; set; }
		public int Period { get; set; }
		public TimeSpan Time { get; set; }
		public int Player { get; set; }
		public int Offense { get; set; }
		public int PenaltyType { get; set; }

		// this doesn't come from the database, here for calculation convenience
		public bool Home { get; set; }

		// stuff that gets pulled from join query for other meta if needed
		public string TeamAbbreviation { get; set; }
		public string PlayerName { get; set; }

		/// <summary>
		/// Offense is read as an OffenseType value, and underscores in the enum name become spaces
		/// for display.
		/// </summary>
		public string Infraction
		{
			get { return System.Enum.GetName(typeof(OffenseType), Offense).Replace("_", " "); }
		}

		public string Severity
		{
			get { return System.Enum.GetName(typeof (Util.PenaltyType), PenaltyType).Replace("_", " "); }
		}

		public string Duration { get; set; }

		/// <summary>
		/// The custom format m\:ss prints the minutes component and two-digit seconds, so 305
		/// seconds gives 5:05. Valid caps Time at 1800 seconds, so the value stays under an hour.
		/// </summary>
		public string GetTime()
		{
			return Time.ToString(@"m\:ss");
		}

		/// <summary>
		/// Minor and major lengths come from the caller, so league settings decide them. A double
		/// minor is two minor lengths, so 2-minute minors give 4. The three misconduct kinds are
		/// fixed at 10, and unknown codes give 0.
		/// </summary>
		public int GetDuration(int minorLength,int majorLength)
		{
			switch ((Util.PenaltyType)PenaltyType)
			{
				case Util.PenaltyType.Minor:
					return minorLength;
				case Util.PenaltyType.Double_Minor:
					return minorLength*2;
				case Util.PenaltyType.Major:
					return majorLength;
				case Util.PenaltyType.Misconduct:
					return 10;
				case Util.PenaltyType.Game_Misconduct:
					return 10;
				case Util.PenaltyType.Match:
					return 10;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Treats Time as the clock remaining in the period. With 20-minute periods, Period 2 and
		/// Time 5:00, total is 1200*2 - 300 = 2100 seconds, i.e. 35:00 into the game. The int cast
		/// drops fractional seconds.
		/// </summary>
		public TimeSpan GameTime(TimeSpan periodLength)
		{
			var total = periodLength.TotalSeconds * Period - Time.TotalSeconds;
			return new TimeSpan(0, 0, (int) total);
		}

		public bool CanEdit { get; set; }
		public bool CanDelete { get; set; }

		/// <summary>
		/// Manager mode edits an existing row, so it needs a PenaltyId above 0, while a new penalty
		/// may carry 0. Period must be 1 to 10, Time 0 to 1800 seconds, Offense 0 to 30 and
		/// PenaltyType 0 to 6. Player may be 0.
		/// </summary>
		public bool Valid(bool manager)
		{
			// making assumptions in these checks
			if (PenaltyId < 0 || (manager && PenaltyId <= 0))
				return false;

			if (GameId <= 0)
				return false;

			if (TeamId <= 0)
				return false;

			if (Period <= 0 || Period > 10)
				return false;

			if (Time.TotalSeconds < 0 || Time.TotalSeconds > 1800)
				return false;

			if (Player < 0)
				return false;

			if (Offense < 0 || Offense > 30)
				return false;

			if (PenaltyType < 0 || PenaltyType > 6)
				return false;

			return true;
		}

		/// <summary>
		/// Unlike GetDuration, these minute counts are fixed and do not depend on league settings.
		/// </summary>
		public int GetPim()
		{
			switch ((Util.PenaltyType) PenaltyType)
			{
				case Util.PenaltyType.Minor:
					return 2;
				case Util.PenaltyType.Double_Minor:
					return 4;
				case Util.PenaltyType.Major:
					return 5;
				case Util.PenaltyType.Misconduct:
					return 10;
				case Util.PenaltyType.Game_Misconduct:
					return 10;
				case Util.PenaltyType.Match:
					return 10;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Orders by Period first, then by Time ascending within the same period.
		/// </summary>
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
