/*
 * Records that a player mucked, from a bare "mucks hand" line or from a seat summary line that
 * also lists two cards. Each pattern passes its match to extractData. That method finds the
 * player's PlayerGame by exact name, marks the cards as mucked and adds any new cards. On pass 0
 * only, it also settles the won and lost amounts and recomputes Won and NBW from the pot and rake
 * already stored on the Game.
 */
#region Using Directives

using CommonLibStandard;
using PokerShowdown_BusinessLogic_Interface;

using System;
using System.Linq;
using System.Text.RegularExpressions;

#endregion

namespace HandHistoryProcessorConfig
{
    public class RegexPlayerMucks
        : IConfig
    {
        #region Static Methods

        /// <summary>
        /// The pass argument drives two rules: a missing player is ignored on pass 0 but throws on
        /// any later pass, and amounts and ratios are written only on pass 0, so a repeated reading
        /// cannot change them.
        /// </summary>
        private static void extractData(IModel model, Game currentGame, Match match, int pass, RegexConfig config)
        {
            GroupCollection groups = match.Groups;

            string player_name = Utils.getGroupValue<string>(groups, config.playerName);

            // SingleOrDefault gives null when no seat line has added this name and throws if the
            // name is listed twice; the name comparison is exact and case-sensitive.
            PlayerGame playergame = currentGame.PlayerGames.Where(x => x.Player.PlayerName.Equals(player_name)).SingleOrDefault();

            if (playergame == null)
            {
                if (pass > 0)
                {
                    throw new FileProcessingException("Error finding player", currentGame.HandHistory.FileName, currentGame.GameId);
                }

                return;
            }

            // Set before any card check, so the bare "mucks hand" form, which captures no cards,
            // still flags the player.
            playergame.mucked_cards = true;

            if (config.card1 != null)
            {
                string card = Utils.getGroupValue<string>(groups, config.card1);

                // The Contains check keeps the list free of duplicates, so cards seen on both
                // passes or in both layouts are stored once; an empty capture adds nothing.
                if ((!String.IsNullOrEmpty(card)) && (!playergame.holeCards.Contains(card)))
                {
                    playergame.holeCards.Add(card);
                }
            }

            if (config.card2 != null)
            {
                string card = Utils.getGroupValue<string>(groups, config.card2);

                if ((!String.IsNullOrEmpty(card)) && (!playergame.holeCards.Contains(card)))
                {
                    playergame.holeCards.Add(card);
                }
            }

            // The values can appear twice, depending on the layout of the mucked hand
            // In some sites it's the printed layout
            // In others it's a mucked hand below the layout
            // we need to pick only one of the setups

            if (pass == 0)
            {
                if (config.amount_collected != null)
                {
                    float? amt = Utils.getGroupValue<float?>(groups, config.amount_collected);
                    
                    // A differing amount is added to the stored one, while an equal amount
                    // replaces it: with 2.00 stored, a new 3.00 gives 5.00, but a repeated 2.00
                    // stays 2.00, so one amount printed twice is not counted twice.
                    if ((playergame.amount_collected != null) && (playergame.amount_collected != amt.Value))
                    {
                        playergame.amount_collected = playergame.amount_collected + Utils.getGroupValue<float?>(groups, config.amount_collected);
                    }
                    else
                    {
                        playergame.amount_collected = Utils.getGroupValue<float?>(groups, config.amount_collected);
                    }
                }

                string winOrLose = String.Empty;

                if (config.winOrLose != null)
                {
                    winOrLose = Utils.getGroupValue<string>(groups, config.winOrLose).ToLower();
                }

                if (config.amount_won_or_lost != null)
                {
                    float? amt_won = Utils.getGroupValue<float?>(groups, config.amount_won_or_lost);

                    if ((!string.IsNullOrEmpty(winOrLose)) && (amt_won != null))
                    {
                        // The word is lowercased above, so "Won" and "won" take the same branch;
                        // "ties" counts as a win. Any other word throws, and with no word or no
                        // amount both fields are left as they were.
                        if ((winOrLose == "wins") || (winOrLose == "won") || (winOrLose == "ties"))
                        {
                            playergame.amount_won = amt_won;
                            playergame.amount_lost = 0;
                        }
                        else if ((winOrLose == "loses") || (winOrLose == "lost"))
                        {
                            playergame.amount_won = 0;
                            playergame.amount_lost = amt_won;
                        }
                        else
                        {
                            throw new FileProcessingException("Unrecognized value for winOrLose: " + winOrLose, currentGame.HandHistory.FileName, currentGame.GameId);
                        }
                    }
                }

                // Ratios are computed only when a positive pot is known, so the pot divisor is
                // never zero or missing.
                if ((currentGame.AmtPot != null) && (currentGame.AmtPot > 0))
                {
                    if (playergame.amount_collected != null)
                    {
                        if (currentGame.AmtRake != null)
                        {
                            // Won is the share of the raked pot: collecting 3.98 from a 4.00 pot
                            // with 0.02 rake gives 3.98 / 3.98 = 1.0.
                            playergame.Won = (float)playergame.amount_collected / ((float)currentGame.AmtPot - (float)currentGame.AmtRake);
                        }
                        else
                        {
                            playergame.Won = (float)playergame.amount_collected / ((float)currentGame.AmtPot);
                        }
                        // The same amount measured in big blinds, for example 3.98 / 0.02 = 199.
                        playergame.NBW = (float)playergame.amount_collected / currentGame.Level.BB;
                    }
                    else if (playergame.amount_won != null)
                    {
                        if (currentGame.AmtRake != null)
                        {
                            playergame.Won = (float)playergame.amount_won / ((float)currentGame.AmtPot - (float)currentGame.AmtRake);
                        }
                        else
                        {
                            playergame.Won = (float)playergame.amount_won / ((float)currentGame.AmtPot);
                        }
                        playergame.NBW = (float)playergame.amount_won / currentGame.Level.BB;
                    }
                    else
                    {
                        playergame.Won = 0;
                        playergame.NBW = 0;
                    }
                }
            }
        }
        #endregion

        #region Properties

        public RegexConfig[] RegexConfigs { get; set; }

        public RegexPlayerMucks()
        {
            // "Bob: mucks hand" matches only the first pattern, which is anchored at both ends;
            // summary lines need the "Seat n:" prefix and two bracketed cards to match the second.
            RegexConfigs = new[]
            {
                // Bob: mucks hand
                new RegexConfig
                {
                    Regex = Utils.Patterns(@"^(.+?): mucks hand$"),
                    playerName = Utils.Text(1),
                    processor = extractData
                },
                // Seat 2: Bob (big blind) mucked [Kh Kd]
                new RegexConfig
                {
                    Regex = Utils.Patterns(@"^Seat \d+: (.+?) " + RegexConst.OptionalPositions + @"mucked \[(\S+) (\S+)\]"),
                    playerName = Utils.Text(1),
                    card1 = Utils.Text(2),
                    card2 = Utils.Text(3),
                    processor = extractData
                }
            };
        }


        #endregion
    }
}
