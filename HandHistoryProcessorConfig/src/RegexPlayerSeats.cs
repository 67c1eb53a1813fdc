/*
 * Builds the hand's player list from seat lines such as "Seat 1: Alice ($2.00 in chips)".
 * extractData reads the seat, name and chip count, and creates a Player and PlayerGame only when
 * that name is not yet in the game, so the muck and show handlers can later find the player by
 * name. A sitting-out line also sets sittingOut and folded.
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
    public class RegexPlayerSeats : IConfig
    {
        #region Static Methods

        private static void extractData(IModel model, Game currentGame, Match match, int pass, RegexConfig config)
        {
            GroupCollection groups = match.Groups;

            var seat = Utils.getGroupValue<int>(groups, config.seat);
            string player_name = Utils.getGroupValue<string>(groups, config.playerName);
            var chipsAmt = Utils.getGroupValue<float>(groups, config.chip_count);

            // A name already present keeps its first seat and chip count; a repeated line can only
            // set the sitting-out flags.
            var playerGame = currentGame.PlayerGames.Where(x => x.Player.PlayerName.Equals(player_name)).SingleOrDefault();

            if (playerGame == null)
            {
                Player player = new Player(player_name, currentGame.SiteKey);

                playerGame = new PlayerGame(currentGame, player, seat, chipsAmt);

                currentGame.AddPlayerGame(playerGame);
            }

            if (Utils.getGroupValue<bool>(groups, config.sittingOut))
            {
                playerGame.sittingOut = 1;
                playerGame.folded = 1;
            }
        }

        #endregion

        #region Properties

        public RegexConfig[] RegexConfigs { get; set; }

        public RegexPlayerSeats()
        {
            // Seat 1: Alice ($2.00 in chips), optionally followed by "is sitting out"
            string seat = @"^Seat (\d+): (.+?) \(\$?([0-9.,]+) in chips(?:, [^)]*)?\)";
            RegexConfigs = new[]
            {
                new RegexConfig
                {
                    // The plain pattern has no end anchor, so it also matches a sitting-out line;
                    // only this entry, with sittingOut fixed to true, sets the flags.
                    Regex = Utils.Patterns(seat + " is sitting out"),
                    seat = Utils.Number(1),
                    playerName = Utils.Text(2),
                    chip_count = Utils.Amount(3),
                    sittingOut = Utils.Fixed(true),
                    processor = extractData
                },
                new RegexConfig
                {
                    Regex = Utils.Patterns(seat),
                    seat = Utils.Number(1),
                    playerName = Utils.Text(2),
                    chip_count = Utils.Amount(3),
                    processor = extractData
                }
            };
        }


        #endregion
    }
}
