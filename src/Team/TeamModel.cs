/*
 * Carries one team's identity, its win-loss-tie record, goal and penalty-minute totals, and lists
 * of related league, season, game, player, goal, penalty, roster and shootout records.
 * TeamController's summary, roster, stats, schedule and calendar actions all work with this type.
 */
using MELSAVEL.Game;
using MELSAVEL.Goal;
using MELSAVEL.GameRoster;
using MELSAVEL.League;
using MELSAVEL.Penalty;
using MELSAVEL.Player;
using MELSAVEL.Shootout;
using System.Collections.Generic;

namespace MELSAVEL.Team
{
    public class Model
    {
        public int TeamId { get; set; }
        public int LeagueId { get; set; }
        public string Name { get; set; }
        public string Abbreviation { get; set; }
        public int RelationId { get; set; }
        public int SeasonId { get; set; }
        public bool Active { get; set; }

        //Stats
        public int Wins { get; set; }
        public int Losses { get; set; }
        public int Ties { get; set; }
        /// <summary>
        /// Computed from the stored record rather than stored, so it always matches Wins, Losses
        /// and Ties.
        /// </summary>
        public int GamesPlayed
        {
            get
            {
                return Wins + Losses + Ties;
            }
        }
        /// <summary>
        /// Two points per win, one per tie and none per loss: 10 wins, 5 losses and 3 ties give 23
        /// points over 18 games played.
        /// </summary>
        public int Points
        {
            get
            {
                return (Wins * 2) + Ties;
            }
        }
        public int GoalsFor { get; set; }
        public int GoalsAgainst { get; set; }
        public int Pim { get; set; }

        //Collections
        public League.Model League { get; set; }
        public List<Model> Teams { get; set; }
        public List<Season.Model> Seasons { get; set; }
        public List<Game.Model> Games { get; set; }
        public List<Player.Model> Players { get; set; }
        public List<Goal.Model> Goals { get; set; }
        public List<Penalty.Model> Penalties { get; set; }
        public List<GameRoster.Model> Rosters { get; set; }
        public List<Shootout.Model> Shootouts { get; set; }
    }
}
