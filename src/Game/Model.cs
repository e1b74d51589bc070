/*
 * Holds one game's schedule data and its loaded goals, penalties, shootout attempts, rosters and
 * players, and derives scores, status and display text from those lists rather than from stored
 * totals. Scores are recounted from Goals on each read, filtered by this GameId and the home or
 * away team id, and a shootout win adds one goal to the winner. Player ids below 200 are treated
 * as bare jersey numbers throughout, while larger ids are looked up in Players. Helpers such as
 * GetGoalDetails, GetPenaltyDetails, GetPlayersForTeam and CalculateStats need the related lists
 * and teams loaded before they are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MELSAVEL.Util;

namespace MELSAVEL.Game
{
    public class Model : IComparable<Model>
    {
        public int GameId { get; set; }
        public int SeasonId { get; set; }
        public DateTime Date { get; set; }
        public TimeSpan? Time { get; set; }
        public int GameType { get; set; }
        public int? RinkId { get; set; }
        public int? SurfaceId { get; set; }
        public int? AwayId { get; set; }
        public int? HomeId { get; set; }
        public bool Completed { get; set; }
        public string Description { get; set; }
        public string Notes { get; set; }
        public bool AwayForfeit { get; set; }
        public bool HomeForfeit { get; set; }
        public int LeagueId { get; set; }
        public string AwayName { get; set; }
        public string HomeName { get; set; }
        /// <summary>
        /// A TimeSpan cannot be formatted as a 12-hour clock directly, so its ticks become a
        /// DateTime on day one; for example 19:30 gives "7:30 PM".
        /// </summary>
        public string FormattedTime
        {
            get
            {
                return Time.HasValue ? new DateTime(Time.Value.Ticks).ToString("h:mm tt") : "Time TBD";
            }
        }

        public string Location { get; set; }

        /// <summary>
        /// When Description is blank, the name of the GameType enum member for the numeric GameType
        /// is used with underscores turned into spaces.
        /// </summary>
        public string GetDescription()
        {
            return string.IsNullOrWhiteSpace(Description) ? Enum.GetName(typeof(GameType), GameType).Replace("_", " ") : Description;
        }

        /// <summary>
        /// Builds a score line from the chosen team's side, for example a completed home 3-1
        /// regulation game gives "W, 3 - 1". It returns an empty string when no goal is counted and
        /// neither side forfeited.
        /// </summary>
        public string Result(bool home)
        {
            string result = "";
            if (!InProgress && !Forfeit)
                return "";

            if (!Completed)
                result = "In Progress, ";
            else if (this.Shootout)
                result = AwayScore > HomeScore ? (home ? "SOL, " : "SOW, ") : (home ? "SOW, " : "SOL, ");
            else if (this.Overtime)
                result = AwayScore > HomeScore ? (home ? "OTL, " : "OTW, ") : (home ? "OTW, " : "OTL, ");
            else
            {
                // If the home side forfeited, home gets FL and away gets FW unless both forfeited,
                // in which case both get FL. If only away forfeited, home gets FW and away FL. No
                // score is appended for forfeits.
                if (Forfeit)
                    result = HomeForfeit ? (home ? "FL" : (AwayForfeit ? "FL" : "FW")) : (home ? "FW" : "FL");
                else
                {
                    if (HomeScore == AwayScore)
                        result = "T, ";
                    else
                        result += HomeScore > AwayScore ? (home ? "W, " : "L, ") : (home ? "L, " : "W, ");
                }
            }

            if (!Forfeit)
                result += (home ? HomeScore : AwayScore) + " - " + (home ? AwayScore : HomeScore);

            return result;
        }

        /// <summary>
        /// Reads Goals, so it is false until goals are loaded.
        /// </summary>
        public bool Overtime
        {
            get
            {
                return Goals == null ? false : Goals.Count(gl => gl.GameId == GameId && gl.Period > 3) > 0; // OT = 4, 2OT = 5, 3OT = 6
            }
        }

        public bool Shootout
        {
            get
            {
                return Shootouts == null ? false : Shootouts.Count() > 0;
            }
        }

        public bool Forfeit
        {
            get
            {
                return AwayForfeit || HomeForfeit;
            }
        }

        /// <summary>
        /// True as soon as either side has a counted goal, whether or not the game is completed.
        /// </summary>
        public bool InProgress
        {
            get
            {
                return AwayScore > 0 || HomeScore > 0;
            }
        }

        /// <summary>
        /// A 2-2 game with a shootout won by home reads 2 here and 3 for HomeScore.
        /// </summary>
        public int AwayScore
        {
            get
            {
                if (Goals != null)
                {
                    int score = Goals.Count(gl => gl.GameId == GameId && gl.TeamId == AwayId);
                    return Shootout ? (HomeWinsShootout ? score : score + 1) : score;
                }

                return 0;
            }
        }

        public int HomeScore
        {
            get
            {
                if (Goals != null)
                {
                    int score = Goals.Count(gl => gl.GameId == GameId && gl.TeamId == HomeId);
                    return Shootout ? (HomeWinsShootout ? score + 1 : score) : score;
                }

                return 0;
            }
        }

        /// <summary>
        /// Compares the counts of scored attempts per team; a tie in those counts returns false,
        /// which gives the extra goal to the away side.
        /// </summary>
        public bool HomeWinsShootout
        {
            get
            {
                return Shootouts == null ? false : Shootouts.Count(h => h.TeamId == HomeId && h.Scored == true) > Shootouts.Count(a => a.TeamId == AwayId && a.Scored == true);
            }
        }

        public League.Model League { get; set; }
        public Season.Model Season { get; set; }
        public List<Team.Model> Teams { get; set; }
        public Rink.Model Rink { get; set; }
        public Rink.SurfaceModel Surface { get; set; }
        public Team.Model Away { get; set; }
        public Team.Model Home { get; set; }
        public List<Goal.Model> Goals { get; set; }
        public List<Penalty.Model> Penalties { get; set; }
        public List<Shootout.Model> Shootouts { get; set; }
        public List<GameRoster.Model> Rosters { get; set; }
        public List<Player.Model> Players { get; set; }
        public int AccessLevel { get; set; }

        /// <summary>
        /// Games on different calendar days compare by full Date. On the same day, two timed games
        /// compare by time, a timed game sorts before an untimed one, and two untimed games are
        /// equal.
        /// </summary>
        int IComparable<Model>.CompareTo(Model other)
        {
            if (Date.Date != other.Date.Date)
                return this.Date.CompareTo(other.Date);

            if (Time.HasValue && other.Time.HasValue)
                return Time.Value.CompareTo(other.Time.Value);

            if (Time.HasValue && !other.Time.HasValue)
                return -1;

            if (!Time.HasValue && other.Time.HasValue)
                return 1;

            return 0;
        }

        /// <summary>
        /// Overtime is checked before Shootout, so a completed game with both reads "Final - OT". A
        /// game with no goals reads "Pending..." once its date has passed and empty before that.
        /// </summary>
        public string Status
        {
            get
            {
                
                if (Completed)
                    return Overtime ? "Final - OT" : (Shootout ? "Final - SO" : "Final");

                else if (InProgress)
                    return "In Progress...";

                else if (Date < DateTime.Now.Date)
                    return "Pending...";

                return "";
            }
        }

        /// <summary>
        /// Unlike the score properties, this does not check Goals for null, so it needs goals
        /// loaded.
        /// </summary>
        public int GetScoreByPeriod(int period, bool home)
        {
            return Goals.Count(gl => gl.GameId == GameId && gl.TeamId == (home ? HomeId : AwayId) && gl.Period == period);
        }
        
        /// <summary>
        /// Fills display fields on a goal. Access level 1 may edit away goals, 2 home goals, and 3
        /// any goal and is the only level that may delete. Home, Away and Players must be set.
        /// </summary>
        public void GetGoalDetails(Goal.Model goal)
        {
            goal.Home = goal.TeamId == HomeId;
            goal.CanEdit = (AccessLevel == 1 && goal.TeamId == AwayId) || (AccessLevel == 2 && goal.TeamId == HomeId) || (AccessLevel == 3);
            goal.CanDelete = AccessLevel == 3;
            goal.TeamAbbreviation = goal.Home ? Home.Abbreviation : Away.Abbreviation;
            goal.ScorerName = PlayerName(goal.Scorer);
            goal.PrimaryName = PlayerName(goal.PrimaryAssist);
            goal.SecondaryName = PlayerName(goal.SecondaryAssist);
        }

        /// <summary>
        /// Same access rules as goals; Season must be loaded because penalty lengths come from its
        /// minor and major lengths in minutes. Penalty types above 3 get no duration text.
        /// </summary>
        public void GetPenaltyDetails(Penalty.Model penalty)
        {
            penalty.Home = penalty.TeamId == HomeId;
            penalty.CanEdit = (AccessLevel == 1 && penalty.TeamId == AwayId) || (AccessLevel == 2 && penalty.TeamId == HomeId) || (AccessLevel == 3);
            penalty.CanDelete = AccessLevel == 3;
            penalty.TeamAbbreviation = penalty.Home ? Home.Abbreviation : Away.Abbreviation;
            penalty.PlayerName = PlayerName(penalty.Player);
            var duration = penalty.GetDuration(this.Season.MinorPenaltyLength.Minutes, this.Season.MajorPenaltyLength.Minutes);
            penalty.Duration = penalty.PenaltyType > 3 ? "" : duration + "min";
        }

        /// <summary>
        /// Ids below 200 render as a number, for example 12 gives "#12"; otherwise the name comes
        /// from Players, or a placeholder when not found.
        /// </summary>
        public string PlayerName(int? playerId)
        {
            if (!playerId.HasValue)
                return null;

            if (playerId < 200) // Number only
                return "#" + playerId;

            var player = Players.FirstOrDefault(p => p.PlayerId == playerId);
            if (player != null)
                return player.Name;

            return "<Player Not Found>";
        }

        /// <summary>
        /// Builds HTML option markup for choosing a player of one side; a missing team id becomes
        /// 0.
        /// </summary>
        public string GetPlayersForTeam(bool home)
        {
            int teamId = home ? HomeId ?? 0 : AwayId ?? 0;
            string result = "<option></option>";

            var orderedPlayers = Players.Where(p => p.TeamId == teamId).ToList();

            // Adds a synthetic entry for each distinct bare number this team used as scorer or
            // assist in this game, so those numbers appear among the team's players.
            foreach (int number in Goals.Where(gl => gl.GameId == GameId && gl.TeamId == teamId).Select(gl => new int?[] { gl.Scorer, gl.PrimaryAssist, gl.SecondaryAssist }).ToList().SelectMany(id => id).Where(id => id < 200 && id != null).Distinct())
            {
                orderedPlayers.Add(new Player.Model { PlayerId = number, Number = number });
            }

            // Players with a number sort first in ascending number order, then those without one;
            // names are HTML-encoded.
            foreach (var player in orderedPlayers.OrderByDescending(pl => pl.Number.HasValue).ThenBy(pl => pl.Number))
            {
                result += string.Format("<option value = '{0}'>{1}</option>", player.PlayerId, WebUtility.HtmlEncode(player.NameWithNumber));
            }

            // The leading empty option is 17 characters long, so inserting at 17 places the first
            // optgroup right after it. Without any team players the list has no groups.
            if (orderedPlayers.Count > 0)
                result = result.Insert(17, "<optgroup label='Active Players'>") + "</optgroup><optgroup label='All Numbers'>";
            // Every number from 0 to 199 is always offered, matching the range treated as bare
            // numbers.
            for (int i = 0; i < 200; i++)
            {
                result += string.Format("<option value = '{0}'>#{1}</option>", i, i);
            }
            if (orderedPlayers.Count > 0)
                result += "</optgroup>";

            return result;
        }

        /// <summary>
        /// Adds goals, assists and penalty minutes onto the entries in Rosters, creating entries
        /// for scorers, assisters and penalized players not yet listed. Counts are added to
        /// existing values, so a second call adds the same stats again. Goals, Penalties, Rosters
        /// and Players must all be non-null.
        /// </summary>
        public void CalculateStats()
        {
            // Goals/Assists
            foreach (var goal in Goals.Where(gl => gl.GameId == GameId))
            {
                // Entries are keyed by player and the goal's team, so the same id on two teams
                // gets two entries.
                GameRoster.Model rosterPlayer = Rosters.FirstOrDefault(r => r.PlayerId == goal.Scorer && r.TeamId == goal.TeamId);
                if (rosterPlayer == null)
                {
                    rosterPlayer = new GameRoster.Model { PlayerId = goal.Scorer, TeamId = goal.TeamId };
                    Rosters.Add(rosterPlayer);
                }
                rosterPlayer.Goals++;


                if (goal.PrimaryAssist.HasValue)
                {
                    rosterPlayer = Rosters.FirstOrDefault(r => r.PlayerId == goal.PrimaryAssist && r.TeamId == goal.TeamId);
                    if (rosterPlayer == null)
                    {
                        rosterPlayer = new GameRoster.Model { PlayerId = goal.PrimaryAssist.Value, TeamId = goal.TeamId };
                        Rosters.Add(rosterPlayer);
                    }
                    rosterPlayer.Assists++;
                }

                if (goal.SecondaryAssist.HasValue)
                {
                    rosterPlayer = Rosters.FirstOrDefault(r => r.PlayerId == goal.SecondaryAssist && r.TeamId == goal.TeamId);
                    if (rosterPlayer == null)
                    {
                        rosterPlayer = new GameRoster.Model { PlayerId = goal.SecondaryAssist.Value, TeamId = goal.TeamId };
                        Rosters.Add(rosterPlayer);
                    }
                    rosterPlayer.Assists++;
                }
            }

            // Penalties
            foreach (var penalty in Penalties)
            {
                GameRoster.Model rosterPlayer = Rosters.FirstOrDefault(r => r.PlayerId == penalty.Player && r.TeamId == penalty.TeamId);
                if (rosterPlayer == null)
                {
                    rosterPlayer = new GameRoster.Model { PlayerId = penalty.Player, TeamId = penalty.TeamId };
                    Rosters.Add(rosterPlayer);
                }
                rosterPlayer.Pim += penalty.GetPim();
            }

            // Names
            foreach (var r in Rosters)
            {
                // Real player ids take number and name from Players; bare ids below 200 are
                // themselves the jersey number.
                if (r.PlayerId >= 200)
                {
                    var p = Players.FirstOrDefault(p2 => p2.PlayerId == r.PlayerId);
                    if (p != null)
                    {
                        r.Number = p.Number;
                        r.Name = p.Name;
                    }
                    else
                        r.Name = "<Player Not Found>";
                }
                else
                    r.Number = r.PlayerId;
            }
        }

        /// <summary>
        /// Optional ids may be null but must be positive when set, game type may be at most 3, and
        /// home and away must differ when home is set.
        /// </summary>
        public bool Valid()
        {
            if (SeasonId <= 0)
                return false;
            if (!Helpers.ValidDate(Date))
                return false;
            if (!Helpers.ValidTime(Time))
                return false;
            if (GameType > 3)
                return false;
            if (RinkId != null && RinkId <= 0)
                return false;
            if (SurfaceId != null && SurfaceId <= 0)
                return false;
            if (HomeId != null && HomeId <= 0)
                return false;
            if (AwayId != null && AwayId <= 0)
                return false;
            if (HomeId != null && HomeId == AwayId)
                return false;

            return true;
        }
    }
}
