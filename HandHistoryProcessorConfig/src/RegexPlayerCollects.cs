/*
 * Records a player's winnings from a 'collected ... from pot' line and derives per-player win
 * measures. extractData finds the player's PlayerGame by exact name and adds any hole cards. On
 * pass 0 only, it sums the collected amount across pots and applies an optional win or loss
 * result. It then computes Won as a share of the pot net of rake and NBW in big blinds.
 */
using CommonLibStandard;
using PokerShowdown_BusinessLogic_Interface;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace HandHistoryProcessorConfig
{
    public class RegexPlayerCollects : IConfig
    {
        public RegexConfig[] RegexConfigs { get; set; }

        public RegexPlayerCollects()
        {
            RegexConfigs = new[]
            {
                // Alice collected $3.98 from pot / from main pot / from side pot-1
                new RegexConfig
                {
                    // Accepts a plain pot, the main pot or a numbered side pot, so one player can
                    // match several lines in one hand.
                    Regex = Utils.Patterns(@"^(.+?) collected \$?([0-9.,]+) from (?:main |side )?pot(?:-\d+)?$"),
                    playerName = Utils.Text(1),
                    amount_collected = Utils.OptionalAmount(2),
                    processor = extractData
                }
            };
        }


        private static void extractData(IModel model, Game currentGame, Match match, int pass, RegexConfig config)
        {
            var groups = match.Groups;

            string player_name = Utils.getGroupValue<string>(groups, config.playerName);

            PlayerGame playerGame;

            playerGame = currentGame.PlayerGames.Where(x => x.Player.PlayerName.Equals(player_name)).SingleOrDefault();
            if (playerGame == null)
            {
                // A missing player is an error after pass 0, except for one site key compared
                // case-insensitively, where the line is skipped.
                if (pass > 0 && !currentGame.SiteKey.Equals("WPN", StringComparison.OrdinalIgnoreCase))
                {
                    throw new FileProcessingException("Error finding player", currentGame.HandHistory.FileName, currentGame.GameId);
                }
                return;
            }



            string card1 = Utils.getGroupValue<string>(groups, config.card1);
            if (!string.IsNullOrEmpty(card1))
            {
                if (!playerGame.holeCards.Contains(card1))
                {
                    playerGame.holeCards.Add(card1);
                }
            }



            string card2 = Utils.getGroupValue<string>(groups, config.card2);
            if (!string.IsNullOrEmpty(card2))
            {
                if (!playerGame.holeCards.Contains(card2))
                {
                    playerGame.holeCards.Add(card2);
                }
            }



            // Amounts and results change only on pass 0, so each collect line is counted once.
            if (pass == 0)
            {
                if (config.amount_collected != null)
                {
                    var value = Utils.getGroupValue<float?>(groups, config.amount_collected);
                    // The first amount is stored, and later ones are added unless equal to the
                    // stored value; 1.50 then 3.00 gives 4.50, while 2.00 then 2.00 stays 2.00.
                    if (playerGame.amount_collected == null ||
                        playerGame.amount_collected == value.Value)
                    {
                        playerGame.amount_collected = Utils.getGroupValue<float?>(groups, config.amount_collected);
                    }
                    else
                    {
                        playerGame.amount_collected = playerGame.amount_collected + Utils.getGroupValue<float?>(groups, config.amount_collected);
                    }
                }

                string winOrLose = string.Empty;
                if (config.winOrLose != null)
                {
                    winOrLose = Utils.getGroupValue<string>(groups, config.winOrLose).ToLower();
                }

                if (config.amount_won_or_lost != null)
                {
                    var amount_won_or_lost = Utils.getGroupValue<float?>(groups, config.amount_won_or_lost);
                    if (!string.IsNullOrEmpty(winOrLose) && amount_won_or_lost != null)
                    {

                        // Only these five words are accepted. A win zeroes amount_lost, a loss
                        // zeroes amount_won, and any other word throws FileProcessingException.
                        if (winOrLose == "wins" || winOrLose == "won" || winOrLose == "ties")
                        {
                            playerGame.amount_won = new float?(amount_won_or_lost.Value);
                            playerGame.amount_lost = new float?(0);
                        }
                        else if (winOrLose == "loses" || winOrLose == "lost")
                        {
                            playerGame.amount_won = new float?(0.0f);
                            playerGame.amount_lost = new float?(amount_won_or_lost.Value);
                        }
                        else
                        {
                            throw new FileProcessingException("Unrecognized value for winOrLose: " + winOrLose, currentGame.HandHistory.FileName, currentGame.GameId);
                        }
                    }
                }

                // Won and NBW are set only for a known positive pot; otherwise earlier values
                // stay.
                if (currentGame.AmtPot != null && currentGame.AmtPot > 0)
                {

                    if (playerGame.amount_collected != null)
                    {
                        if (currentGame.AmtRake != null)
                        {
                            // Pot 4.00, rake 0.02 and 3.98 collected give Won 1.0; without rake
                            // the whole pot is the divisor.
                            playerGame.Won = playerGame.amount_collected.Value / (currentGame.AmtPot.Value - currentGame.AmtRake.Value);
                        }
                        else
                        {
                            playerGame.Won = playerGame.amount_collected.Value / currentGame.AmtPot.Value;
                        }



                        // 3.98 collected with a 0.02 big blind gives NBW 199.
                        playerGame.NBW = playerGame.amount_collected.Value / currentGame.Level.BB;
                    }
                    else if (playerGame.amount_won.HasValue)
                    {
                        // With no collected amount, amount_won from a result is measured the same
                        // way.
                        if (currentGame.AmtRake != null)
                        {
                            playerGame.Won = playerGame.amount_won.Value / (currentGame.AmtPot.Value - currentGame.AmtRake.Value);
                        }
                        else
                        {
                            playerGame.Won = playerGame.amount_won.Value / currentGame.AmtPot.Value;
                        }

                        playerGame.NBW = playerGame.amount_won.Value / currentGame.Level.BB;
                    }
                    else
                    {
                        // A player with neither value gets 0 for both.
                        playerGame.Won = 0;
                        playerGame.NBW = 0;
                    }
                }
            }
        }
    }
}
