/*
 * Applies one hand-history line about a player's action to the current game. The constructor pairs
 * five anchored patterns with group mappings and the shared processor extractData. extractData
 * receives the match, the game, a model and a pass number. It reads the mapped groups, finds the
 * player's PlayerGame by exact name, records any hole cards, then acts on the action text.
 * Amount-bearing actions reach the model only on pass 1, while a fold is recorded on every pass.
 */
using CommonLibStandard;
using PokerShowdown_BusinessLogic_Interface;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace HandHistoryProcessorConfig
{
    public class RegexPlayerActions : IConfig
    {
        public RegexConfig[] RegexConfigs { get; set; }

        public RegexPlayerActions()
        {
            // Optional non-capturing suffix anchored at line end, so 'Alice: bets $0.50 and is
            // all-in' still matches and its action group stays 'bets'; no group keeps the all-in
            // text.
            string allIn = "(?: and is all-in)?$";
            // Player names use a lazy (.+?), so a name ends at the first ': ' that is followed by
            // a listed action. The Uncalled bet entry takes its action from literal group 1 and
            // the player from group 3. In the raise entry, group 3 is the increment and group 4
            // the total, so 'raises $1.98 to $2' gives 1.98 and 2.
            RegexConfigs = new[]
            {
                // Alice: folds / Alice: checks
                new RegexConfig
                {
                    // The optional bracketed tail lets a fold or check line that ends with cards
                    // in square brackets still match, without capturing them.
                    Regex = Utils.Patterns(@"^(.+?): (folds|checks)(?: \[.*\])?$"),
                    playerName = Utils.Text(1),
                    action = Utils.Text(2),
                    processor = extractData
                },
                // Alice: calls $0.02 / Alice: bets $0.50 and is all-in
                new RegexConfig
                {
                    Regex = Utils.Patterns(@"^(.+?): (calls|bets) \$?([0-9.,]+)" + allIn),
                    playerName = Utils.Text(1),
                    action = Utils.Text(2),
                    action_amt = Utils.Amount(3),
                    processor = extractData
                },
                // Alice: raises $1.98 to $2 and is all-in
                new RegexConfig
                {
                    Regex = Utils.Patterns(@"^(.+?): (raises) \$?([0-9.,]+) to \$?([0-9.,]+)" + allIn),
                    playerName = Utils.Text(1),
                    action = Utils.Text(2),
                    action_amt = Utils.Amount(3),
                    raise_to_amt = Utils.Amount(4),
                    processor = extractData
                },
                // Alice: posts small blind $0.01
                new RegexConfig
                {
                    Regex = Utils.Patterns(@"^(.+?): (posts small & big blinds|posts small blind|posts big blind|posts the ante) \$?([0-9.,]+)" + allIn),
                    playerName = Utils.Text(1),
                    action = Utils.Text(2),
                    action_amt = Utils.Amount(3),
                    processor = extractData
                },
                // Uncalled bet ($1.00) returned to Bob
                new RegexConfig
                {
                    Regex = Utils.Patterns(@"^(Uncalled bet) \(\$?([0-9.,]+)\) returned to (.+)$"),
                    action = Utils.Text(1),
                    action_amt = Utils.Amount(2),
                    playerName = Utils.Text(3),
                    processor = extractData
                }
            };
        }


        /// <summary>
        /// On pass 0 an unknown player is skipped, and on later passes it is an error.
        /// </summary>
        private static void extractData(IModel model, Game currentGame, Match match, int pass, RegexConfig config)
        {
            GroupCollection groups = match.Groups;
            string playerAction;

            float actionAmount = 0;
            float raiseToAmount = 0;

            string player_name = Utils.getGroupValue<string>(groups, config.playerName);

            playerAction = Utils.getGroupValue<string>(groups, config.action);

            bool is_allin = Utils.getGroupValue<bool>(groups, config.allin);
            actionAmount = Utils.getGroupValue<float>(groups, config.action_amt);
            raiseToAmount = Utils.getGroupValue<float>(groups, config.raise_to_amt);



            PlayerGame playerGame;

            // Exact, case-sensitive name match; SingleOrDefault gives null when nobody matches and
            // throws if two seats share the name.
            playerGame = currentGame.PlayerGames.Where(x => x.Player.PlayerName.Equals(player_name)).SingleOrDefault();
            if (playerGame == null)
            {
                // The exception carries the offending name, the match text, the file name and the
                // game id.
                if (pass > 0)
                {
                   throw new FileProcessingException(string.Format("Error finding player {0}, current match: {1}", player_name, match), currentGame.HandHistory.FileName, currentGame.GameId);
                }
                return;
            }



            // Card groups are optional, and each card is added only if absent, so seeing the same
            // line on another pass leaves holeCards unchanged.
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



            if (playerAction != null)
            {
                // Matching is exact and case-sensitive. The five patterns above yield folds,
                // checks, calls, bets, raises, four posting forms and Uncalled bet; text that
                // matches no case changes nothing.
                switch (playerAction)
                {
                    case "ante":
                    case "posts ante":
                    case "posts the ante":
                        // The level's ante is overwritten on every pass, while the model is told
                        // only on pass 1.
                        currentGame.Level.Ante = actionAmount;
                        if (pass == 1)
                        {
                            model.ProcessAnte(currentGame, actionAmount, playerGame);
                        }
                        break;
                    case "has small blind":
                    case "posts the small blind":
                    case "posts small blind":
                        if (pass == 1)
                        {
                            model.ProcessSmallBlind(currentGame, actionAmount, playerGame);
                        }
                        break;
                    case "has big blind":
                    case "posts the big blind":
                    case "posts big blind":
                        if (pass == 1)
                        {
                            model.ProcessBigBlind(currentGame, actionAmount, playerGame);
                        }
                        break;
                    case "posts giant blind":
                    case "posts":
                        if (pass == 1)
                        {
                            model.ProcessGiantBlind(currentGame, actionAmount, playerGame);
                        }
                        break;
                    case "posts small & big blinds":
                        if (pass == 1)
                        {
                            model.ProcessBlinds(currentGame, actionAmount, playerGame);
                        }
                        break;
                    case "folds":
                        // A fold needs no amount and is recorded on every pass.
                        playerGame.folded = 1;
                        break;
                    case "Uncalled bet":
                        if (pass == 1)
                        {
                            model.ProcessUncalledBet(currentGame, actionAmount, playerGame);
                        }
                        break;
                    case "bets":
                        if (pass == 1)
                        {
                            model.ProcessBet(currentGame, actionAmount, playerGame);
                        }
                        break;
                    case "calls":
                        if (pass == 1)
                        {
                            // A call of 0 is skipped, so the model never receives a zero call.
                            if (actionAmount > 0)
                            {
                                model.ProcessCall(currentGame, actionAmount, playerGame);
                            }
                        }
                        break;
                    case "raises":
                        if (pass == 1)
                        {
                            // When the raise-to amount is 0, the captured amount is used instead;
                            // for 'raises $1.98 to $2' the model receives 2, not 1.98.
                            if (raiseToAmount == 0)
                            {
                                raiseToAmount = actionAmount;
                            }
                            model.ProcessRaiseTo(currentGame, raiseToAmount, playerGame);
                        }
                        break;
                    case "allin":
                        if (pass == 1)
                        {
                            model.ProcessRaiseAllinTo(currentGame, actionAmount, playerGame);
                        }
                        break;
                    case "checks":
                        // nothing to do here
                        break;
                    case "received a card.":
                    case "received card:":
                    case "receives card:":
                        // receivedCard reads the same card1 group as above, and Single throws if
                        // the name matches no seat or several.
                        var receivedCard = Utils.getGroupValue<string>(groups, config.card1);
                        playerGame = currentGame.PlayerGames.Where(x => x.Player.PlayerName.Equals(player_name)).Single();
                        if (!string.IsNullOrEmpty(card1))
                        {
                            if (!playerGame.holeCards.Contains(receivedCard))
                            {
                                playerGame.holeCards.Add(receivedCard);
                            }
                        }
                        break;
                }
            }
        }
    }
}
