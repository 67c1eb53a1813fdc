/*
 * Records shown hole cards from a "shows [..]" line and from seat summary lines ending in "won
 * (amount)" or "lost". extractData follows the same steps as the muck handler, with three
 * differences. It clears the muck flag instead of setting it. It skips missing players for one
 * site key on every pass. It reads both card groups without first checking that they are
 * configured. On pass 0 it also sets the amounts and recomputes Won and NBW from the stored pot
 * and rake.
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
    public class RegexPlayerShows
        : IConfig
    {
        #region Static Methods

        protected static void extractData(IModel model, Game currentGame, Match match, int pass, RegexConfig config)
        {
            GroupCollection groups = match.Groups;

            string player_name = Utils.getGroupValue<string>(groups, config.playerName);

            PlayerGame playergame = currentGame.PlayerGames.Where(x => x.Player.PlayerName.Equals(player_name)).SingleOrDefault();

            if (playergame == null)
            {
                // A missing player is ignored on pass 0, and on every pass for a game whose
                // SiteKey equals "WPN" in any letter case; on other sites a later pass throws,
                // with the name in the message.
                if ((pass > 0) && (!currentGame.SiteKey.Equals("WPN", StringComparison.OrdinalIgnoreCase)))
                {
                    throw new FileProcessingException("Error finding player " + player_name, currentGame.HandHistory.FileName, currentGame.GameId);
                }

                // ignore errors on the first pass
                return;
            }

            // A show always sets this to false, even if the player was flagged as mucked earlier.
            playergame.mucked_cards = false;

            string card1 = Utils.getGroupValue<string>(groups, config.card1);
            string card2 = Utils.getGroupValue<string>(groups, config.card2);

            // Repeats the lookup above with Single; it finds the same PlayerGame because the null
            // case has already returned.
            PlayerGame playerGame = currentGame.PlayerGames.Where(x => x.Player.PlayerName.Equals(player_name)).Single();

            // Cards already present are skipped, so cards seen on both the "shows" line and the
            // summary line are stored once.
            if ((!String.IsNullOrEmpty(card1)) && (!playerGame.holeCards.Contains(card1)))
            {
                playerGame.holeCards.Add(card1);
            }

            if ((!String.IsNullOrEmpty(card2)) && (!playerGame.holeCards.Contains(card2)))
            {
                playerGame.holeCards.Add(card2);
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

                    // With 1.50 stored, a repeated 1.50 stays 1.50, while a different 0.75 gives
                    // 2.25.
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
                        // Of the three configs below, only the "won" form assigns a word group and
                        // an amount group, so it sets amount_won and zeroes amount_lost; the
                        // "lost" form assigns neither group.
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

                // For example, with amount_won 3.98 in a 6.00 pot with 0 rake, Won is 3.98 / 6.00
                // ≈ 0.663, and NBW is 199 when BB is 0.02.
                if ((currentGame.AmtPot != null) && (currentGame.AmtPot > 0))
                {
                    // amount_collected, when set, takes precedence over amount_won; when neither
                    // is set, both ratios are set to 0.
                    if (playergame.amount_collected != null)
                    {
                        if (currentGame.AmtRake != null)
                        {
                            playergame.Won = (float)playergame.amount_collected / ((float)currentGame.AmtPot - (float)currentGame.AmtRake);
                        }
                        else
                        {
                            playergame.Won = (float)playergame.amount_collected / ((float)currentGame.AmtPot);
                        }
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

        public RegexPlayerShows()
        {
            // Shared prefix for both summary forms; the lazy (.+?) ends the name at the first
            // point where OptionalPositions and "showed [" can follow.
            string showed = @"^Seat \d+: (.+?) " + RegexConst.OptionalPositions + @"showed \[(\S+) (\S+)\] and ";
            RegexConfigs = new[]
            {
                // Alice: shows [Ah As] (a pair of Aces)
                new RegexConfig
                {
                    // No end anchor, so trailing hand text is allowed; this entry assigns no
                    // amount groups, so it changes only the cards and the flag.
                    Regex = Utils.Patterns(@"^(.+?): shows \[(\S+) (\S+)\]"),
                    playerName = Utils.Text(1),
                    card1 = Utils.Text(2),
                    card2 = Utils.Text(3),
                    processor = extractData
                },
                // Seat 1: Alice (small blind) showed [Ah As] and won ($3.98) with a pair of Aces
                new RegexConfig
                {
                    Regex = Utils.Patterns(showed + @"(won) \(\$?([0-9.,]+)\)"),
                    playerName = Utils.Text(1),
                    card1 = Utils.Text(2),
                    card2 = Utils.Text(3),
                    winOrLose = Utils.Text(4),
                    amount_won_or_lost = Utils.OptionalAmount(5),
                    processor = extractData
                },
                // Seat 2: Bob (big blind) showed [Kh Kd] and lost with a pair of Kings
                new RegexConfig
                {
                    Regex = Utils.Patterns(showed + "lost"),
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
