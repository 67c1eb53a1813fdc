/*
 * Recognises the street headers of a hand history (flop, turn, river, show down and summary) and
 * updates the game as each header is read. Every pattern sends its match to extractData. On pass 1
 * that method first closes the previous round through the model. It then sets the current round or
 * the showdown flags, and finally appends the community cards that header captured. Later headers
 * repeat the earlier board, so a card is added only when it is not already present, and the board
 * keeps each card once in deal order.
 */
using System;
using System.Text.RegularExpressions;
using System.Linq;
using CommonLibStandard;
using PokerShowdown_BusinessLogic_Interface;

namespace HandHistoryProcessorConfig
{
    public class RegexBoard: IConfig
    {
        public RegexConfig[] RegexConfigs { get; set; }

        public RegexBoard()
        {
            // Wraps the card class in a capture group, so each card in the patterns below becomes
            // its own numbered group; with (FLOP) as group 1, the three flop cards are groups 2 to
            // 4.
            string card = @"(" + RegexConst.Card + ")";
            RegexConfigs = new[]
            {
                // *** FLOP *** [2c 7d 9h]
                new RegexConfig
                {
                    // For "*** FLOP *** [2c 7d 9h]" the lazy card groups still grow up to the next
                    // space or bracket, giving 2c, 7d and 9h; card4 and card5 stay null, which
                    // tells extractData this line carries three cards.
                    Regex = Utils.Patterns(@"^\*\*\* (FLOP) \*\*\* \[" + card + " " + card + " " + card + @"\]$"),
                    gameRound = Utils.Text(1),
                    card1 = Utils.Text(2),
                    card2 = Utils.Text(3),
                    card3 = Utils.Text(4),
                    processor = extractData
                },
                // *** TURN *** [2c 7d 9h] [Jc]
                new RegexConfig
                {
                    Regex = Utils.Patterns(@"^\*\*\* (TURN) \*\*\* \[" + card + " " + card + " " + card + @"\] \[" + card + @"\]$"),
                    gameRound = Utils.Text(1),
                    card1 = Utils.Text(2),
                    card2 = Utils.Text(3),
                    card3 = Utils.Text(4),
                    card4 = Utils.Text(5),
                    processor = extractData
                },
                // *** RIVER *** [2c 7d 9h Jc] [3s]
                new RegexConfig
                {
                    Regex = Utils.Patterns(@"^\*\*\* (RIVER) \*\*\* \[" + card + " " + card + " " + card + " " + card + @"\] \[" + card + @"\]$"),
                    gameRound = Utils.Text(1),
                    card1 = Utils.Text(2),
                    card2 = Utils.Text(3),
                    card3 = Utils.Text(4),
                    card4 = Utils.Text(5),
                    card5 = Utils.Text(6),
                    processor = extractData
                },
                // *** SHOW DOWN *** / *** SUMMARY ***
                new RegexConfig
                {
                    Regex = Utils.Patterns(@"^\*\*\* (SHOW DOWN|SUMMARY) \*\*\*$"),
                    gameRound = Utils.Text(1),
                    processor = extractData
                }
            };
        }


        /// <summary>
        /// Round-closing calls to the model run only when pass is 1, while round, showdown and card
        /// updates run on every pass.
        /// </summary>
        private static void extractData(IModel model, Game currentGame, Match match, int pass, RegexConfig config)
        {
            GroupCollection groups = match.Groups;
            string gameRound = Utils.getGroupValue(groups, config.gameRound);

            if (gameRound.Contains("FLOP"))
            {
                //don't want to call at showdown rounds as they appear in the flop, turn and river sections
                if (pass == 1)
                {
                    // EndOfRound runs before CurrentRound changes, so it still sees the round that
                    // is ending.
                    model.EndOfRound(currentGame, pass, true, true);
                }

                currentGame.CurrentRound = eGameRound.Flop;
				// Counted after the switch to Flop, once the preflop round has been closed.
				currentGame.NumberAtFlop = model.CountPlayersInHand(currentGame);
			}
            else if (gameRound.Contains("TURN"))
            {
                if (pass == 1)
                {
                    model.EndOfRound(currentGame, pass, true, true);
                }

                currentGame.CurrentRound = eGameRound.Turn;
            }
            else if (gameRound.Contains("RIVER"))
            {
                if (pass == 1)
                {
                    model.EndOfRound(currentGame, pass, true, true);
                }

                currentGame.CurrentRound = eGameRound.River;
            }
            else if (gameRound.ToLower().Contains("show down"))
            {
                if (pass == 1)
                {
                    model.EndOfRound(currentGame, pass, true, true);
                }

                currentGame.SetupPlayers = false;
                model.SetWentToShowdownFlags(currentGame);
            }
            else if (gameRound.ToLower().Contains("summary"))
            {
                if (pass == 1)
                {
                    // Unlike the other headers, SUMMARY passes false as the third argument to
                    // EndOfRound.
                    model.EndOfRound(currentGame, pass, false, true);
                }

                currentGame.SetupPlayers = false;
                model.SetWentToShowdownFlags(currentGame);
            }					
			else
            {
                // The patterns in this class capture only the five names handled above, so this is
                // reached only when some other config routes a different round text here.
                throw new FileProcessingException("Error reading game round", currentGame.HandHistory.FileName, currentGame.GameId);
            }

			// empty string responses of card not converted to T, unlike hole cards as card is not player specific method
			if (config.card1 != null)
            {
                string card = Utils.getGroupValue(groups, config.card1);
				// On the turn line "[2c 7d 9h] [Jc]" the first three cards are already present
				// from the flop, so only Jc is appended; the same check keeps repeated passes from
				// doubling the board.
				if(!currentGame.CommunityCards.Contains(card))
				{
					currentGame.CommunityCards.Add(card);
				}
            }

            if (config.card2 != null)
            {
                string card = Utils.getGroupValue(groups, config.card2);
				if (!currentGame.CommunityCards.Contains(card))
				{
					currentGame.CommunityCards.Add(card);
				}				
			}

            if (config.card3 != null)
            {
                string card = Utils.getGroupValue(groups, config.card3);
				if (!currentGame.CommunityCards.Contains(card))
				{
					currentGame.CommunityCards.Add(card);
				}			


			}
			
            if (config.card4 != null)
            {
                string card = Utils.getGroupValue(groups, config.card4);
				if (!currentGame.CommunityCards.Contains(card))
				{
					currentGame.CommunityCards.Add(card);
				}

			}
            if (config.card5 != null)
            {
                string card = Utils.getGroupValue(groups, config.card5);
				if (!currentGame.CommunityCards.Contains(card))
				{
					currentGame.CommunityCards.Add(card);
				}
			}		
		}
    }
}
