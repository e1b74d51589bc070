/*
 * Holds one league's data and the related teams, games, players, goals, penalties, shootouts and
 * rosters loaded with it. Two methods then derive records and leader totals from those lists.
 * CalculateTeamStats uses Games, Teams, Goals, Shootouts and Penalties. CalculateLeaders uses
 * Players, Goals, Penalties and Rosters. All of these lists must be filled before the matching
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELSAVEL.League
{
    public class Model
    {
        public int LeagueId { get; set; }
        public int? ParentLeagueId { get; set; }
        public string Name { get; set; }
        public string Abbreviation { get; set; }
        public string Logo { get; set; }
        public int CurrentSeason { get; set; }
        public string Contact { get; set; }
        public string Rules { get; set; }
        public string SponsorImage { get; set; }
        public string SponsorLink { get; set; }
        public bool Active { get; set; }
        public string ParentLeagueName { get; set; }
        /// <summary>
        /// Adds the parent name only when ParentLeagueId is set. For example, Name "A" with parent
        /// "B" gives "A | B".
        /// </summary>
        public string FullName { get => Name + (ParentLeagueId == null ? "" : " | " + ParentLeagueName); }
        public Season.Model Season { get; set; }
        public List<Team.Model> Teams { get; set; }
        public List<Game.Model> Games { get; set; }
        public List<Season.Model> Seasons { get; set; }
        public List<Model> OtherLeagues { get; set; }
        public List<Rink.Model> Rinks { get; set; }
        public List<Rink.SurfaceModel> Surfaces { get; set; }
        public List<Player.Model> Players { get; set; }
        public List<Goal.Model> Goals { get; set; }
        public List<Penalty.Model> Penalties { get; set; }
        public List<Shootout.Model> Shootouts { get; set; }
        public List<GameRoster.Model> Rosters { get; set; }

        /// <summary>
        /// Team goals, wins, losses and ties are added with += and ++, so calling this twice counts
        /// each game twice. Pim is assigned, so it does not double.
        /// </summary>
        public void CalculateTeamStats()
        {
            foreach (Game.Model game in from gm in Games where gm.Completed select gm)
            {
                // .Value throws if AwayId or HomeId is null. A null team from FirstOrDefault
                // throws on the first update, so both teams of every completed game must be in
                // Teams.
                Team.Model away = Teams.FirstOrDefault(tm => tm.TeamId == game.AwayId.Value);
                Team.Model home = Teams.FirstOrDefault(tm => tm.TeamId == game.HomeId.Value);
                if (!game.Forfeit)
                {
                    int awayScore = Goals.Count(g => g.GameId == game.GameId && g.TeamId == game.AwayId);
                    int homeScore = Goals.Count(g => g.GameId == game.GameId && g.TeamId == game.HomeId);
                    away.GoalsFor += awayScore;
                    home.GoalsFor += homeScore;
                    away.GoalsAgainst += homeScore;
                    home.GoalsAgainst += awayScore;
                    // Any goal in a period above 3 marks overtime, and an overtime loser is
                    // recorded as a tie. For example, a 3-2 game with a period 4 goal gives the
                    // winner a win and the loser a tie.
                    bool ot = Goals.Count(g => g.GameId == game.GameId && g.Period > 3) > 0;
                    if (awayScore > homeScore)
                    {
                        away.Wins++;
                        if (ot) home.Ties++;
                        else home.Losses++;
                    }
                    else if (homeScore > awayScore)
                    {
                        home.Wins++;
                        if (ot) away.Ties++;
                        else away.Losses++;
                    }
                    else if (Shootouts.Count(s => s.GameId == game.GameId) > 0)
                    {
                        // Compares scored shootout attempts per team. Equal counts fall to the
                        // else branch, so home gets the win and away the tie.
                        if (Shootouts.Count(s => s.GameId == game.GameId && s.TeamId == game.AwayId && s.Scored == true) >
                            Shootouts.Count(s => s.GameId == game.GameId && s.TeamId == game.HomeId && s.Scored == true))
                        {
                            away.Wins++;
                            home.Ties++;
                        }
                        else
                        {
                            home.Wins++;
                            away.Ties++;
                        }
                    }
                    else
                    {
                        away.Ties++;
                        home.Ties++;
                    }
                }
                else if (game.AwayForfeit == true && game.HomeForfeit == true)
                {
                    // Forfeited games count no goals. If Forfeit is set but neither side's flag is
                    // true, no branch matches and the game adds nothing.
                    away.Losses++;
                    home.Losses++;
                }
                else if (game.AwayForfeit == false && game.HomeForfeit == true)
                {
                    away.Wins++;
                    home.Losses++;
                }
                else if (game.AwayForfeit == true && game.HomeForfeit == false)
                {
                    away.Losses++;
                    home.Wins++;
                }
            }
            foreach (Team.Model team in Teams)
            {
                // Sums every penalty with this team's id, whether or not its game is completed.
                team.Pim = Penalties.Where(p => p.TeamId == team.TeamId).Sum(p => p.GetPim());
            }
        }

        public void CalculateLeaders()
        {
            foreach (Player.Model pl in Players)
            {
                // Holds the goals where this player scored or assisted, so the counts below filter
                // one smaller set.
                IEnumerable<Goal.Model> pg = Goals.Where(gl => gl.Scorer == pl.PlayerId ||
                    gl.PrimaryAssist == pl.PlayerId || gl.SecondaryAssist == pl.PlayerId);
                IEnumerable<Penalty.Model> pp = Penalties.Where(pn => pn.Player == pl.PlayerId);
                pl.Goals = pg.Count(gl => gl.Scorer == pl.PlayerId);
                // A goal naming the player as both primary and secondary assist counts once.
                pl.Assists = pg.Count(gl => gl.PrimaryAssist == pl.PlayerId ||
                    gl.SecondaryAssist == pl.PlayerId);
                pl.Pim = pp.Sum(pn => pn.GetPim());
                // Games played is the union of roster games, games with a goal point and games
                // with a penalty, so playing without a roster entry still counts. For example,
                // roster {1,2}, a goal in 3 and a penalty in 2 give 3.
                pl.GamesPlayed = Rosters.Where(gr => gr.PlayerId == pl.PlayerId).Select(gr => gr.GameId).Union
                    (pg.Select(gl => gl.GameId)).Union(pp.Select(pn => pn.GameId)).Distinct().Count();
            }
        }
    }
}
