/*
 * Settles one betting round of a poker hand on the shared Game object. It builds the board for the
 * current round and scores each hand, then reconciles the pots and copies preflop equity into
 * game-level fields. Next it gives each player pot odds, expected value and an expected net win in
 * big blinds, ranking players by equity so that tied leaders split each pot. It pairs players who
 * made a losing-EV bet with opponents who made a winning one to fill the bad-beat and suckout
 * lists, and re-ranks pots at the round where the first such pairing was found. It may write one
 * summary line per player into the hand history, then applies rake on the river and clears
 * per-round betting state.
 */
using CommonLibStandard;
using DataLayerInterface;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PokerEvalCacheInterface;
using PokerEvalStandard;
using HandHistoryProcessorInterface;
using PokerShowdown_BusinessLogic_Interface;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PokerShowdown_BusinessLogic
{
    public partial class Model : IModel
    {
        /// <summary>
        /// Runs once per round for the game's CurrentRound and updates fields of current_game and
        /// its PlayerGames in place. printSummary controls whether player lines are written to
        /// HandHistory.SB, and flip_hh inserts them above the last text line instead of appending
        /// them.
        /// </summary>
        public void EndOfRound(Game current_game, int pass, bool printSummary, bool flip_hh)
        {
            List<PlayerGame> playersWithGreatestEquity;
            List<String> board = new List<string>();
            string board_output = string.Empty;
            // board and board_output hold only the cards dealt by the current round: three on the
            // flop, four on the turn, five on the river, and none preflop. The board is passed to
            // the hand-rank checks, and board_output becomes the round label.
            if (current_game.CurrentRound == eGameRound.FLOP)
            {
                board.Add(current_game.CommunityCards[0]);
                board_output += " " + current_game.CommunityCards[0];
                board.Add(current_game.CommunityCards[1]);
                board_output += " " + current_game.CommunityCards[1];
                board.Add(current_game.CommunityCards[2]);
                board_output += " " + current_game.CommunityCards[2];
            }
            else if (current_game.CurrentRound == eGameRound.TURN)
            {
                board.Add(current_game.CommunityCards[0]);
                board_output += " " + current_game.CommunityCards[0];
                board.Add(current_game.CommunityCards[1]);
                board_output += " " + current_game.CommunityCards[1];
                board.Add(current_game.CommunityCards[2]);
                board_output += " " + current_game.CommunityCards[2];
                board.Add(current_game.CommunityCards[3]);
                board_output += " " + current_game.CommunityCards[3];
            }
            else if (current_game.CurrentRound == eGameRound.RIVER)
            {
                board.Add(current_game.CommunityCards[0]);
                board_output += " " + current_game.CommunityCards[0];
                board.Add(current_game.CommunityCards[1]);
                board_output += " " + current_game.CommunityCards[1];
                board.Add(current_game.CommunityCards[2]);
                board_output += " " + current_game.CommunityCards[2];
                board.Add(current_game.CommunityCards[3]);
                board_output += " " + current_game.CommunityCards[3];
                board.Add(current_game.CommunityCards[4]);
                board_output += " " + current_game.CommunityCards[4];
            }

            // Board joins every entry of CommunityCards, not only the cards counted for the
            // current round.
            current_game.Board = string.Join(" ", current_game.CommunityCards);
            // Hand ranks and the Ribhb/Ribha flags are set before ReconcilePots runs, so they are
            // based on the board and the equities as they stand on entry.
            this.EvaluateCoolers(current_game, board);

            string the_round;
            if (current_game.CurrentRound == eGameRound.PREFLOP)
            {
                the_round = current_game.CurrentRound.ToString().ToUpper();
            }
            else
            {
                // Post-flop labels carry the cards, for example "FLOP:  Ah Kd 7c". The double
                // space comes from board_output starting each card with a space.
                the_round = current_game.CurrentRound.ToString().ToUpper() + ": " + board_output;
            }            
            // Pots and each player's inPots must be settled here, because everything below reads
            // them.
            ReconcilePots(current_game);

            var sortedPlayers = current_game.PlayerGames.Where(x => x.processable == true).OrderByDescending(y => y.ExEq);
            foreach (var p in sortedPlayers)
            {
                // Game-level ExWp and ExEq are always taken from the preflop round, whatever the
                // current round is. Var is p(1-p) with p as a fraction, so a preflop ExEq of 60
                // gives 0.6 * 0.4 = 0.24.
                p.ExWp = p.PlayerRounds[PREFLOP].ExWp;
                p.ExEq = p.PlayerRounds[PREFLOP].ExEq;
                p.Var = ((p.PlayerRounds[PREFLOP].ExEq / 100) * (1 - (p.PlayerRounds[PREFLOP].ExEq / 100)));
                // EXNBW is built with += below, so it is zeroed first; otherwise a repeated call
                // for the same round would add to the earlier total.
                p.PlayerRounds[(int)current_game.CurrentRound].EXNBW = 0;
            }
           
            // Remove empty pot...
            current_game.Pots.Remove(0);

            // For each pot index, split_counts holds how many processable players in that pot
            // share the highest current-round ExEq. For example, ExEq values 50, 50 and 0 in pot 1
            // give split_counts[1] = 2. Pots with no such player get no entry.
            Dictionary<int, int> split_counts = new Dictionary<int, int>();            
            for (int i = 0; i < current_game.Pots.Count; i++)
            {
                var grouped = current_game.PlayerGames.Where(x => x.processable == true && x.inPots.Contains(i)).GroupBy( x => x.PlayerRounds[(int)current_game.CurrentRound].ExEq, (key, values) => new { ExEq = key, Count = values.Count() }).ToList();                
                if (grouped.Count > 0)
                {
                    split_counts[i] = grouped.OrderByDescending(y => y.ExEq).FirstOrDefault().Count;
                }
            }

            // pots_available is a working copy that is drained as winners are paid, so
            // current_game.Pots keeps the full amounts.
            List<float> pots_available = current_game.Pots.ToList();
            // OK, let's figure out who won what...
            foreach (PlayerGame pg in current_game.PlayerGames.Where(x => x.processable == true).OrderByDescending( y => y.PlayerRounds[(int)current_game.CurrentRound].ExEq))
            {
                // pg_pot is the total of every pot this player is eligible for, skipping indices
                // past the end of Pots.
                float pg_pot = 0;
                foreach (var x in pg.inPots)
                {
                    // Pot 0 was removed above, so an index past the list is skipped, as below.
                    if (x < current_game.Pots.Count)
                    {
                        pg_pot += current_game.Pots[x];
                    }
                }                

                pg.PlayerRounds[(int)current_game.CurrentRound].AvailablePot = pg_pot;
                pg.AvailablePot = pg_pot;

                // Handle missing info in HH...
                // If someone has not entered any monies for the current round of betting but has not yet been declared as folded we will allow their
                // contributions and potential pot to be limited to the previous round of betting
                // This is an heuristic to deal with missing info in the HH (e.g. hero calls all-in but leaves the HH (or dealer ends hand) before 
                // action can be recorded ...
                if (current_game.CurrentRound >= eGameRound.FLOP)
                {
                    // This fallback only runs when the player put in nothing this round, so it
                    // never changes the EV step below, which needs AmtVPIP > 0. That step uses
                    // pg_pot in any case.
                    if(pg.PlayerRounds[(int)current_game.CurrentRound].AmtVPIP == 0)
                    {
                        pg.PlayerRounds[(int)current_game.CurrentRound].AvailablePot = pg.PlayerRounds[(int)current_game.CurrentRound - 1].AvailablePot;
                    }
                }
                
                if(pg.PlayerRounds[(int)current_game.CurrentRound].AmtVPIP > 0)
                {                     
                    float amtVpip = pg.PlayerRounds[(int)current_game.CurrentRound].AmtVPIP;
                    // PotOdds is the pot reached per chip put in, and EV is PotOdds times equity
                    // minus 1. For a pot of 300, AmtVPIP 100 and ExEq 40: PotOdds = 3 and EV = 3 *
                    // 0.4 - 1 = 0.2, which counts as a good bet. An EV of exactly 0 counts as a
                    // bad bet.
                    pg.PlayerRounds[(int)current_game.CurrentRound].PotOdds = pg_pot / amtVpip;
                    pg.PlayerRounds[(int)current_game.CurrentRound].ExpectedValue = pg.PlayerRounds[(int)current_game.CurrentRound].PotOdds * pg.PlayerRounds[(int)current_game.CurrentRound].ExEq / 100 - 1;
                    if(pg.PlayerRounds[(int)current_game.CurrentRound].ExpectedValue > 0)
                    {
                        pg.number_good_bets++;
                        pg.PlayerRounds[(int)current_game.CurrentRound].GoodBet = 1;
                    }
                    else
                    {
                        pg.number_bad_bets++;
                        pg.PlayerRounds[(int)current_game.CurrentRound].BadBet = 1;
                    }
                }
                
                foreach (var idx in pg.inPots)
                {                    
                    if(idx < current_game.Pots.Count)
                    {
                        // split_counts always has this key, because pg itself is processable, is
                        // in this pot and was counted when the groups were built.
                        float pot_amt = current_game.Pots[idx];
                        // A pot is paid out only while more than half a share of it remains, so a
                        // float remainder pays no one. Because players are visited in descending
                        // ExEq order, the tied leaders each take pot_amt / split_counts and drain
                        // the pot before lower-equity players reach it.
                        if ((pots_available[idx] > pot_amt / split_counts[idx] / 2) && (split_counts[idx] >= 1))
                        {
                            // Example: a pot of 100 with split 2. The first leader takes 50,
                            // leaving 50. The second sees 50 > 25 and takes 50, leaving 0. A third
                            // player sees 0 > 25 fail and gets nothing.
                            float amount_won = pot_amt / split_counts[idx];
                            // The win is stored in big blinds, so 50 chips at a big blind of 2 add
                            // 25.
                            pg.PlayerRounds[(int)current_game.CurrentRound].EXNBW += amount_won / current_game.Level.BB;
                            pots_available[idx] -= amount_won;
                        }
                    }
                }
            }
            
            // The equity leaders are fetched once, before any pairing. They decide the SoO/BbO
            // values below and which bad-beat players are kept.
            playersWithGreatestEquity = PlayersWithGreatestEquity(current_game);            
            foreach (var pg in current_game.PlayerGames.Where(x => x.folded != 1))
            {                
                // Only players who made a bad bet this round before the river start a pairing.
                // Pairings are never formed on the river.
                if (pg.PlayerRounds[(int)current_game.CurrentRound].AmtVPIP > 0 && pg.PlayerRounds[(int)current_game.CurrentRound].BadBet == 1 && current_game.CurrentRound < eGameRound.RIVER)
                {
                    foreach (var other_pg in current_game.PlayerGames.Where(x => x.folded != 1))
                    {
                        // A partner must be processable, must be another player, must have made a
                        // good bet this round, and must not yet have been used as a bad-bet
                        // starter, since that sets cannot_be_bad_beat_flag below.
                        if (other_pg.processable == true && other_pg.Player.PlayerName != pg.Player.PlayerName && other_pg.PlayerRounds[(int)current_game.CurrentRound].GoodBet == 1 && other_pg.cannot_be_bad_beat_flag == 0)
                        { 
                            // cannot_be_suckout_flag is a bitmask with one bit per seat. A pair of
                            // players is examined at most once, because each player's mask records
                            // the other's seat.
                            if(((pg.cannot_be_suckout_flag & (1 << other_pg.Seat)) == 0))
                            {
                                // This is a bad beat opportunity
                                if(current_game.BBOpportunityRound == null)
                                {
                                    // The first round with a pairing is kept. The re-ranking at
                                    // the end of this method reads equities from that round, and
                                    // in this method players are only added to the bad-beat and
                                    // suckout lists after it has been set.
                                    current_game.BBOpportunityRound = current_game.CurrentRound;
                                }

                                // The mask is set on both players, so neither this pairing nor the
                                // reverse one is examined again.
                                other_pg.cannot_be_suckout_flag |= (1u << pg.Seat);
                                // C# masks a 32-bit shift count to its low five bits, so distinct
                                // bits need seats from 0 to 31.
                                pg.cannot_be_suckout_flag |= (1u << other_pg.Seat);

                                if(playersWithGreatestEquity.Contains(other_pg))
                                {
                                    // These 1.0 values are overwritten with 1/count later if the
                                    // player ends up in the bad-beat or suckout list.
                                    pg.SoO = 1.0f;
                                    other_pg.BbO = 1.0f;
                                }

                                // pg_won is other_pg's Won fraction of the total pot, net of rake
                                // when rake is known. For example, Won 0.5, AmtPot 200 and rake 10
                                // give 0.5 * 190 = 95.
                                float pg_won = other_pg.Won * (float)current_game.AmtPot;
                                float pg_avail_pot = (float)other_pg.AvailablePot;
                                if (current_game.AmtRake != null)
                                {
                                    pg_won = other_pg.Won * ((float)current_game.AmtPot - (float)current_game.AmtRake);
                                    pg_avail_pot = pg_avail_pot - (float)current_game.AmtRake;
                                }

                                // The pairing counts as a bad beat only if the bad-bet player has
                                // some Won and the good-bet player's share stays under the main
                                // pot. BBRound then marks the first round where this happened.
                                if (pg.Won > 0 && pg_won < current_game.MainPot)
                                {
                                    // This is actually a bad but for the better hand given heroes total equity ...
                                        if (current_game.BBRound == null)
                                        {
                                            current_game.BBRound = current_game.CurrentRound;
                                        }
                                        if (!current_game.BadBeatPlayers.Contains(other_pg))
                                        {
                                            // The Contains checks keep each player at most once in
                                            // each list across rounds and pairings.
                                            current_game.BadBeatPlayers.Add(other_pg);
                                        }
                                        if (!current_game.SuckoutPlayers.Contains(pg))
                                        {
                                            current_game.SuckoutPlayers.Add(pg);
                                        }
                                }
                            }
                        }
                    }

                    // From now on this player can no longer be the good-bet partner in another
                    // pairing.
                    pg.cannot_be_bad_beat_flag = 1;
                    if (current_game.BadBeatPlayers.Count > 1) 
                    {
                        // When several bad-beat players exist, only those with the greatest equity
                        // are kept; those dropped lose the Bb share given to them earlier.
                        foreach (var dropped in current_game.BadBeatPlayers.Where(x => !playersWithGreatestEquity.Contains(x)))
                        {
                            dropped.Bb = 0;
                        }
                        // The list is rebuilt so that only equity leaders remain, and the shares
                        // below are split among the survivors.
                        current_game.BadBeatPlayers = current_game.BadBeatPlayers.Where(x => playersWithGreatestEquity.Contains(x)).ToList();
                    }
                    foreach (var bad_beat_player in current_game.BadBeatPlayers)
                    {
                        // Shares are equal, so two bad-beat players get 0.5 each. Across the list,
                        // Bb totals 1.
                        bad_beat_player.Bb = 1.0f / current_game.BadBeatPlayers.Count;
                        bad_beat_player.BbO = 1.0f / current_game.BadBeatPlayers.Count;
                        // BadBeatPlayer is a comma-joined name list. A name is added only if it is
                        // not already one of the comma-separated entries.
                        if (string.IsNullOrEmpty(current_game.BadBeatPlayer))
                        {
                            current_game.BadBeatPlayer = bad_beat_player.Player.PlayerName;
                        }
                        else if (!current_game.BadBeatPlayer.Split(',').Contains(bad_beat_player.Player.PlayerName))
                        {
                            current_game.BadBeatPlayer += "," + bad_beat_player.Player.PlayerName;
                        }
                        bad_beat_player.expected_equity = bad_beat_player.PlayerRounds[(int)current_game.CurrentRound].ExEq;
                        bad_beat_player.opponent_expected_equity = 100 - bad_beat_player.expected_equity;
                        // The odds weight is equity minus ODDS_WEIGHT_OFFSET, with a floor of 1.
                        // If ExEq exceeds the offset by 30, BbOw is 30; if it exceeds it by less
                        // than 1, or falls short, BbOw is 1.
                        bad_beat_player.BbOw = bad_beat_player.expected_equity - ODDS_WEIGHT_OFFSET;
                        if (bad_beat_player.BbOw < 1)
                        {
                            bad_beat_player.BbOw = 1;
                        }

                        // BbCw is the current-round reachable pot in big blinds, for example 120 /
                        // 2 = 60. With BbOw 30 and two players, BbF = 30 * 60 / 2 = 900.
                        bad_beat_player.BbCw = bad_beat_player.PlayerRounds[(int)current_game.CurrentRound].AvailablePot / current_game.Level.BB;
                        bad_beat_player.BbF = bad_beat_player.BbOw * bad_beat_player.BbCw / current_game.BadBeatPlayers.Count;
                    }
                    
                    // Suckout players are scored only while at least one bad-beat player survives
                    // the filter above. Otherwise their So values stay as they were.
                    if (current_game.BadBeatPlayers.Count > 0)
                    {
                        foreach (var suckout_player in current_game.SuckoutPlayers)
                        {
                            suckout_player.So = 1.0f / current_game.SuckoutPlayers.Count;
                            suckout_player.SoO = 1.0f / current_game.SuckoutPlayers.Count;
                            if (string.IsNullOrEmpty(current_game.SuckoutPlayer))
                            {
                                current_game.SuckoutPlayer = suckout_player.Player.PlayerName;
                            }
                            else
                            {
                                if (!current_game.SuckoutPlayer.Split(',').Contains(suckout_player.Player.PlayerName))
                                {
                                    current_game.SuckoutPlayer += "," + suckout_player.Player.PlayerName;
                                }
                            }
                            suckout_player.expected_equity = suckout_player.PlayerRounds[(int)current_game.CurrentRound].ExEq;
                            suckout_player.opponent_expected_equity = 100 - suckout_player.expected_equity;
                            // This mirrors BbOw: the offset minus the player's own equity, with a
                            // floor of 1, so a lower equity gives a larger weight.
                            suckout_player.SoOw = ODDS_WEIGHT_OFFSET - suckout_player.expected_equity;
                            if (suckout_player.SoOw < 1)
                            {
                                suckout_player.SoOw = 1;
                            }
                            suckout_player.SoCw = suckout_player.PlayerRounds[(int)current_game.CurrentRound].AvailablePot / current_game.Level.BB;
                            // SoF is weighted like BbF, with the odds weight times the reachable
                            // pot in big blinds, shared across the suckout list.
                            suckout_player.SoF = suckout_player.SoOw * suckout_player.SoCw / current_game.SuckoutPlayers.Count;
                        }
                    }
                }
            }

            // The check only runs on the river, and only once some round has recorded BBRound.
            if(current_game.BBRound != null)
            {
                if (current_game.CurrentRound == eGameRound.RIVER)
                {
                    // On the river the Bb and So fractions must each total the same value, because
                    // both are split across their lists to sum to 1, up to float rounding. A
                    // mismatch aborts with the game ID.
                    float total_BB = current_game.PlayerGames.Sum(x => x.Bb);
                    float total_SO = current_game.PlayerGames.Sum(x => x.So);
                    // The sums run over every player in the game, including those never placed in
                    // either list.
                    if (Math.Abs(total_BB - total_SO) > 0.001f)
                    {
                        // A throw here ends the call before the summary, rake and pending-chip
                        // steps below run.
                        throw new Exception(string.Format("Total BB {0} != total SO {1} for game ID {2}", total_BB, total_SO, current_game.GameId));
                    }
                }
            }

            // When any bad-beat or suckout player exists, game-level EXNBW is recomputed using
            // equities from BBOpportunityRound instead of the current round.
            if (current_game.BadBeatPlayers.Count >= 1 || current_game.SuckoutPlayers.Count >= 1)
            {                
                for (int i = 0; i < current_game.Pots.Count; i++)
                {
                    // split_counts is refreshed pot by pot with the same player sets as before, so
                    // every pot that had an entry gets a new one.
                    var grouped = current_game.PlayerGames.Where(x => x.processable == true && x.inPots.Contains(i)).GroupBy(x => x.PlayerRounds[(int)current_game.BBOpportunityRound].ExEq, (key, values) => new { ExEq = key, Count = values.Count() }).ToList();
                    if (grouped.Count > 0)
                    {
                        split_counts[i] = grouped.OrderByDescending(y => y.ExEq).FirstOrDefault().Count;
                    }
                }

                // The working copy is reset to the full pots so this second payout starts from
                // scratch.
                pots_available = current_game.Pots.ToList();
                // OK, let's figure out who won what...
                foreach (PlayerGame pg in current_game.PlayerGames.Where(x => x.processable == true).OrderByDescending(y => y.PlayerRounds[(int)current_game.BBOpportunityRound].ExEq))
                {
                    // This pass writes the game-level EXNBW and leaves the per-round EXNBW from
                    // the first pass unchanged.
                    pg.EXNBW = 0;
                    foreach (var idx in pg.inPots)
                    {
                        if(idx < current_game.Pots.Count)
                        {
                            float pot_amt = current_game.Pots[idx];
                            // Each player's take is capped by their own current-round reachable
                            // pot. For example, a pot of 300, AvailablePot 120 and split 1 pay
                            // 120, which is 60 at a big blind of 2. This leaves 180 in the pot for
                            // the next player's check against half of their own capped share.
                            pot_amt = Math.Min(pot_amt, pg.PlayerRounds[(int)current_game.CurrentRound].AvailablePot);
                            if ((pots_available[idx] > pot_amt / split_counts[idx] / 2) && (split_counts[idx] >= 1))
                            {
                                float amount_won = pot_amt / split_counts[idx];
                                pg.EXNBW += amount_won / current_game.Level.BB;
                                pots_available[idx] -= amount_won;
                            }
                        }
                    }
                }
            }
            else if(current_game.CurrentRound >= eGameRound.RIVER)
            {
                // On the river with no bad beat or suckout, both EXNBW and NBW are zeroed for
                // every processable player.
                foreach (var pg in current_game.PlayerGames.Where(x => x.processable == true))
                {
                    pg.EXNBW = 0;
                    pg.NBW = 0;
                }
            }

            if(printSummary)
            {
                // Players with folded equal to 1 get no line. A non-processable player gets only
                // the name marker, because they have no known hole cards or equity.
                foreach (var pg in current_game.PlayerGames.Where(x => x.folded != 1))
                {
                    string outLine = string.Empty;

                    if (pg.PlayerRounds[(int)current_game.CurrentRound].AmtVPIP > 0)
                    {
                        if (!pg.processable)
                        {
                            outLine = string.Format("### {0} (Unknown - Did not go to showdown)", pg.Player.PlayerName);
                        }
                        else
                        {
                            // holeCards must have at least two entries here. The total pot is the
                            // sum of the reconciled pots before the river rake is deducted below.
                            outLine = string.Format("### {0} ({1},{2}): {3}, EXEQ: {4}, VPIP: {5}, ", pg.Player.PlayerName, pg.holeCards[0], pg.holeCards[1], the_round, pg.PlayerRounds[(int)current_game.CurrentRound].ExEq, pg.PlayerRounds[(int)current_game.CurrentRound].AmtVPIP);
                            outLine += string.Format("AvailablePot: {0} (total pot: {1}), PO: {2}, EV: {3}, ", pg.PlayerRounds[(int)current_game.CurrentRound].AvailablePot, current_game.Pots.Sum(), pg.PlayerRounds[(int)current_game.CurrentRound].PotOdds, pg.PlayerRounds[(int)current_game.CurrentRound].ExpectedValue);
                            outLine += string.Format("AmountWon: {0}, BadBeat: {1}, Suckout: {2}", pg.amount_won, pg.Bb, pg.So);
                        }
                    }
                    else
                    {
                        if (!pg.processable)
                        {
                            outLine = string.Format("### {0} (Unknown - Did not go to showdown)", pg.Player.PlayerName);
                        }
                        else
                        {
                            outLine = string.Format("### {0} ({1},{2}): {3}, EXEQ: {4}, VPIP: {5}, ", pg.Player.PlayerName, pg.holeCards[0], pg.holeCards[1], the_round, pg.PlayerRounds[(int)current_game.CurrentRound].ExEq, pg.PlayerRounds[(int)current_game.CurrentRound].AmtVPIP);
                            outLine += string.Format("AvailablePot: {0} (total pot: {1}), PO: {2}, EV: {3}, ", pg.PlayerRounds[(int)current_game.CurrentRound].AvailablePot, current_game.Pots.Sum(), pg.PlayerRounds[(int)current_game.CurrentRound].PotOdds, pg.PlayerRounds[(int)current_game.CurrentRound].ExpectedValue);
                            outLine += string.Format("AmountWon: {0}, BadBeat: {1}, Suckout: {2}", pg.amount_won, pg.Bb, pg.So);
                        }
                    }
                                        
                    if (flip_hh)
                    {
                        string lastLine = string.Empty;
                        // The split accepts any newline style. A history ending with a newline
                        // yields an empty final element, so the last text line is at Length - 2.
                        var lines = Regex.Split(current_game.HandHistory.SB.ToString(), "\r\n|\r|\n");
                        if (lines.Length >= 2)
                        {
                            lastLine = lines[lines.Length - 2];
                        }

                        StringBuilder newsb = new StringBuilder();
                        // Example: "a\nb\nc\n" splits to a, b, c and an empty element. The rebuilt
                        // text is a, b, the new line, then c. A second player's line lands after
                        // the first and still above c. With a single element and no newline,
                        // nothing of the old text is copied.
                        for (int i = 0; i < lines.Length - 2; i++)
                        {
                            newsb.AppendLine(lines[i]);
                        }
                        newsb.AppendLine(outLine);
                        newsb.AppendLine(lastLine);
                        // The builder is replaced, so any other holder of the old StringBuilder
                        // keeps the previous text.
                        current_game.HandHistory.SB = newsb;
                    }
                    else
                    {
                        current_game.HandHistory.SB.AppendLine(outLine);
                    }
                }
            }
            // Rake comes off the first pot only, and only on the river, after pots have been paid
            // out and printed.
            if (current_game.CurrentRound == eGameRound.RIVER && current_game.Pots.Count >= 1)
            {
                if (current_game.AmtRake != null)
                {
                    current_game.Pots[0] = current_game.Pots[0] - (float)current_game.AmtRake;
                }
            }

            foreach (var pg in current_game.PlayerGames.Where(x => x.processable == true))
            {
                // Per-round betting state is cleared so the next round starts with no pending
                // chips and no standing bet. Only processable players are reset.
                pg.pending_chips = 0;
            }
            current_game.StandingBet = 0;
        }

        /// <summary>
        /// Each hand-rank check runs in ascending order and overwrites the previous one, so the
        /// highest passing check decides HandRank. A pocket pair that makes a set ends at 7, even
        /// if lower checks also passed. If no check passes, HandRank keeps its earlier value.
        /// </summary>
        private void EvaluateCoolers(Game current_game, List<string> board)
        {            
            foreach(var pg in current_game.PlayerGames)
            {
                if(pg.processable == true)
                {
                    if (isPocketPair(pg.holeCards))
                    {
                        pg.PlayerRounds[(int)current_game.CurrentRound].HandRank = 1;
                    }

                    if (isBigPocketPair(pg.holeCards))
                    {
                        pg.PlayerRounds[(int)current_game.CurrentRound].HandRank = 2;
                    }

                    if (isPair(pg.holeCards, board))
                    {
                        pg.PlayerRounds[(int)current_game.CurrentRound].HandRank = 3;
                    }

                    if (isTopPair(pg.holeCards, board))
                    {
                        pg.PlayerRounds[(int)current_game.CurrentRound].HandRank = 4;
                    }

                    if (isOverPair(pg.holeCards, board))
                    {
                        pg.PlayerRounds[(int)current_game.CurrentRound].HandRank = 5;
                    }

                    if (isTwoPair(pg.holeCards, board))
                    {
                        pg.PlayerRounds[(int)current_game.CurrentRound].HandRank = 6;
                    }

                    if (isSet(pg.holeCards, board))
                    {
                        pg.PlayerRounds[(int)current_game.CurrentRound].HandRank = 7;
                    }

                    if (isStraight(pg.holeCards, board))
                    {
                        pg.PlayerRounds[(int)current_game.CurrentRound].HandRank = 8;
                    }

                    if (isFlush(pg.holeCards, board))
                    {
                        pg.PlayerRounds[(int)current_game.CurrentRound].HandRank = 9;
                    }

                    if (isFullHouse(pg.holeCards, board))
                    {
                        pg.PlayerRounds[(int)current_game.CurrentRound].HandRank = 10;
                    }

                    if (isFourOfAKind(pg.holeCards, board))
                    {
                        pg.PlayerRounds[(int)current_game.CurrentRound].HandRank = 11;
                    }

                    if (isStraightFlush(pg.holeCards, board))
                    {
                        pg.PlayerRounds[(int)current_game.CurrentRound].HandRank = 12;
                    }

                    // The qualifying rank depends on the round: exactly 2 preflop, at least 4 on
                    // the flop, at least 6 on the turn and at least 7 on the river.
                    if (current_game.CurrentRound == eGameRound.PREFLOP)
                    {
                        // A flagged player must hold under 50 equity, have no Won, have no earlier
                        // Ribhb, and no player may be all-in. Because Ribhb is kept on the
                        // PlayerGame, each player is flagged at most once per game.
                        if (pg.PlayerRounds[(int)current_game.CurrentRound].HandRank == 2 && pg.PlayerRounds[(int)current_game.CurrentRound].ExEq < 50 && pg.Ribhb == 0 && pg.Won == 0 && CountAllinPlayers(current_game) == 0)
                        {
                            pg.Ribhb = 1;
                            // Every processable player with more than 50 equity gets Ribha. pg
                            // itself never qualifies because its own ExEq is below 50, and a
                            // player at exactly 50 gets neither flag.
                            foreach (var villian in current_game.PlayerGames)
                            {
                                if (villian.processable == true && villian.PlayerRounds[(int)current_game.CurrentRound].ExEq > 50)
                                {
                                    villian.Ribha = 1;
                                }
                            }                            
                        }
                    }
                    else if (current_game.CurrentRound == eGameRound.FLOP)
                    {                        
                        // This is the flop version of the check, with a qualifying HandRank of 4
                        // or more.
                        if (pg.PlayerRounds[(int)current_game.CurrentRound].HandRank >= 4 && pg.PlayerRounds[(int)current_game.CurrentRound].ExEq < 50 && pg.Ribhb == 0 && pg.Won == 0 && CountAllinPlayers(current_game) == 0)
                        {
                            pg.Ribhb = 1;
                            foreach (var villian in current_game.PlayerGames)
                            {
                                if (villian.processable == true && villian.PlayerRounds[(int)current_game.CurrentRound].ExEq > 50)
                                {
                                    villian.Ribha = 1;
                                }
                            }                            
                        }
                    }
                    else if (current_game.CurrentRound == eGameRound.TURN)
                    {
                        // This is the turn version of the check, with a qualifying HandRank of 6
                        // or more.
                        if (pg.PlayerRounds[(int)current_game.CurrentRound].HandRank >= 6 && pg.PlayerRounds[(int)current_game.CurrentRound].ExEq < 50 && pg.Ribhb == 0 && pg.Won == 0 && CountAllinPlayers(current_game) == 0)
                        {
                            pg.Ribhb = 1;
                            foreach (var villian in current_game.PlayerGames)
                            {
                                if (villian.processable == true && villian.PlayerRounds[(int)current_game.CurrentRound].ExEq > 50)
                                {
                                    villian.Ribha = 1;
                                }
                            }                            
                        }
                    }
                    else if (current_game.CurrentRound == eGameRound.RIVER)
                    {
                        // This is the river version of the check, with a qualifying HandRank of 7
                        // or more.
                        if (pg.PlayerRounds[(int)current_game.CurrentRound].HandRank >= 7 && pg.PlayerRounds[(int)current_game.CurrentRound].ExEq < 50 && pg.Ribhb == 0 && pg.Won == 0 && CountAllinPlayers(current_game) == 0)
                        {
                            pg.Ribhb = 1;
                            foreach (var villian in current_game.PlayerGames)
                            {
                                if (villian.processable == true && villian.PlayerRounds[(int)current_game.CurrentRound].ExEq > 50)
                                {
                                    villian.Ribha = 1;
                                }
                            }                            
                        }
                    }               
                }
            }            
        }

        public void DeletePSDatabaseData()
        {
            // The context comes from the IContextFactory registered in the service provider and is
            // disposed when the using block ends. GetService returns null when no factory is
            // registered, and the Create call then throws.
            using (var db = _serviceProvider.GetService<IContextFactory>().Create())
            {                
                db.DeleteData(); 
            }
        }

        // Count the players not folding this round...
        public int CountPlayersInHand(Game current_game)
        {
            // Only an exact folded value of 0 counts, so any nonzero value is treated as out of
            // the hand.
            int playerCount = 0;
            foreach (var pg in current_game.PlayerGames)
            {
                if (pg.folded == 0)
                {
                    playerCount++;
                }
            }
            return playerCount;
        }

        public void SetWentToShowdownFlags(Game current_game)
        {
            // Flags are set only when at least two players have folded equal to 0. With fewer,
            // every IsShowdown keeps its earlier value. With three players, two of them unfolded,
            // the two get true and the third gets false.
            if (current_game.PlayerGames.Where(p => p.folded == 0).Count() >= 2)
            {
                foreach (var pg in current_game.PlayerGames)
                {
                    if (pg.folded == 0)
                    {
                        pg.IsShowdown = true;
                    }
                    else
                    {
                        pg.IsShowdown = false;
                    }
                }
            }
        }
    }
}
