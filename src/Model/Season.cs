/*
 * Holds one season's settings and derives its display name, its validity for saving and its sort
 * order. Valid bounds each numeric and time setting before a save, and the comparison orders
 * seasons by year, then start, then rollover.
 */
using System;
using System.Web;
using System.Data.SqlClient;

namespace MELSAVEL.Season
{
    public class Model : IComparable<Model>
    {
        public int SeasonId { get; set; }
        public int LeagueId { get; set; }
        public int SeasonStart { get; set; }
        public int Year { get; set; }
        public bool YearRollover { get; set; }
        public int PeriodCount { get; set; }
        public TimeSpan PeriodLength { get; set; }
        public bool RunningTime { get; set; }
        public bool TimeElapsed { get; set; }
        public string OvertimeFormat { get; set; }
        public bool OlympicPointSystem { get; set; }
        public string Tiebreakers { get; set; }
        public TimeSpan MinorPenaltyLength { get; set; }
        public TimeSpan MajorPenaltyLength { get; set; }
        public int RosterLimit { get; set; }
        public DateTime RosterLockDate { get; set; }
        /// <summary>
        /// The name joins an optional start label from the SeasonStart enum, the year, and, for
        /// rollover seasons, a slash with the last two digits of the next year. For example, Year
        /// 1999 with rollover and SeasonStart 0 gives 1999/00.
        /// </summary>
        public string Name { get { return String.Format("{0}{1}{2}", SeasonStart > 0 ? Enum.GetName(typeof(SeasonStart), SeasonStart) + " " : "", Year, YearRollover ? "/" + (Year + 1).ToString().Substring(2) : ""); } }

        /// <summary>Whether or not the season is valid for saving.</summary>
        /// <returns>True/false</returns>
        public bool Valid()
        {
            if (LeagueId <= 0) return false;
            if (SeasonStart < 0 || SeasonStart > 4) return false;
            if (Year < 1800 || Year > 3000) return false;
            if (PeriodCount < 1 || PeriodCount > 10) return false;
            // Time limits are checked in seconds, so a 20-minute period (1200 s) passes and
            // anything over an hour fails.
            if (PeriodLength.TotalSeconds < 0 || PeriodLength.TotalSeconds > 3600) return false;
            if (MinorPenaltyLength.TotalSeconds < 0 || MinorPenaltyLength.TotalSeconds > 300) return false;
            if (MajorPenaltyLength.TotalSeconds < 0 || MajorPenaltyLength.TotalSeconds > 1800) return false;
            if (RosterLimit < 0 || RosterLimit > 50) return false;
            if (RosterLockDate.Date < new DateTime(1800, 1, 1) || RosterLockDate > new DateTime(3000, 1, 1)) return false;
            return true;
        }

        int IComparable<Model>.CompareTo(Model other)
        {
            if (Year.CompareTo(other.Year) != 0) return Year.CompareTo(other.Year);
            if (SeasonStart.CompareTo(other.SeasonStart) != 0)
            {
                // When years differ, nothing else matters. With equal years, a SeasonStart of 1
                // sorts after every other start, and other starts compare numerically, so 1 sorts
                // after 3 but 2 sorts before 3.
                if (SeasonStart == 1) return 1;
                else if (other.SeasonStart == 1) return -1;
                else return SeasonStart.CompareTo(other.SeasonStart);
            }
            // When year and start are equal, the order falls back to YearRollover, with false
            // before true.
            return YearRollover.CompareTo(other.YearRollover);
        }
    }
}
