/*
 * Handles the line that deals a player two hole cards. The single pattern captures the name and
 * both cards. extractData finds that player's existing PlayerGame, records the name as the game's
 * Source and adds each card not yet held.
 */
using CommonLibStandard;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using PokerShowdown_BusinessLogic_Interface;

namespace HandHistoryProcessorConfig
{
    public class RegexDealtTo: IConfig
    {
        public RegexConfig[] RegexConfigs { get; set; }

        public RegexDealtTo()
        {
            // Dealt to Alice [Ah As]
            RegexConfigs = new[]
            {
                new RegexConfig
                {
                    // For "Dealt to Alice [Ah As]" the lazy name stops at the space before the
                    // bracket, giving Alice, Ah and As as groups 1 to 3.
                    Regex = Utils.Patterns(@"^Dealt to (.+?) \[(\S+) (\S+)\]$"),
                    playerName = Utils.Text(1),
                    card1 = Utils.Text(2),
                    card2 = Utils.Text(3),
                    processor = extractData
                }
            };
        }


        private static void extractData(IModel model, Game currentGame, Match match, int pass, RegexConfig config)
        {
            GroupCollection groups = match.Groups;
            string player_name = Utils.getGroupValue(groups, config.playerName);
            string card1 = Utils.getGroupValue(groups, config.card1);

            // The player must already be in PlayerGames, or FileProcessingException is thrown;
            // SingleOrDefault also throws if two entries share the name.
            PlayerGame playerGame = currentGame.PlayerGames.Where(x => x.Player.PlayerName.Equals(player_name)).SingleOrDefault();
            if (playerGame == null)
            {

                throw new FileProcessingException(
                    $"Error finding player {player_name}, current match: {match}",
                    currentGame.HandHistory.FileName,
                    currentGame.GameId);
            }

            currentGame.Source = player_name;

            // Empty cards are skipped and held ones are not re-added, so later passes over the
            // same line add no duplicates.
            if (!string.IsNullOrEmpty(card1) && !playerGame.holeCards.Contains(card1))
            {
                playerGame.holeCards.Add(card1);
            }

            string card2 = Utils.getGroupValue(groups, config.card2);
            if (!string.IsNullOrEmpty(card2) && !playerGame.holeCards.Contains(card2))
            {
                playerGame.holeCards.Add(card2);
            }
        }
    }
}
