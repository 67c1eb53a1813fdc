/*
 * Reads the pot summary line and stores the total pot, main pot and rake on the Game, which the
 * show and muck handlers later divide by. It then sets NumberAtShowdown from the model's count of
 * players in the hand. The two patterns cannot both match one line, because the simpler one needs
 * "| Rake" straight after the total.
 */
#region Using Directives

using CommonLibStandard;
using PokerShowdown_BusinessLogic_Interface;

using System.Text.RegularExpressions;

#endregion

namespace HandHistoryProcessorConfig
{
    public class RegexPot
        : IConfig
    {
        #region Static Methods

        private static void extractData(IModel model, Game currentGame, Match match, int pass, RegexConfig config)
        {
            GroupCollection groups = match.Groups;

            // Read as a plain float, so AmtRake is non-null once this runs, and Won is then
            // computed against the pot minus the rake.
            float? rake = Utils.getGroupValue<float>(groups, config.amount_rake);

            currentGame.AmtPot = Utils.getGroupValue<float>(groups, config.amount_total_pot);

            currentGame.MainPot = Utils.getGroupValue<float>(groups, config.amount_main_pot);

            // A main pot read as 0 is replaced by the total pot.
            if (currentGame.MainPot == 0)
            {
                currentGame.MainPot = currentGame.AmtPot;
            }

            currentGame.AmtRake = rake;

            currentGame.NumberAtShowdown = model.CountPlayersInHand(currentGame);
        }

        #endregion

        #region Properties

        public RegexConfig[] RegexConfigs { get; set; }

        public RegexPot()
        {
            RegexConfigs = new[]
            {
                // Total pot $6 Main pot $4. Side pot $2. | Rake $0
                new RegexConfig
                {
                    // The ".*" skips any side-pot text between the main pot and "| Rake".
                    Regex = Utils.Patterns(@"^Total pot \$?([0-9.,]+) Main pot \$?([0-9.,]+)\..*\| Rake \$?([0-9.,]+)"),
                    amount_total_pot = Utils.Amount(1),
                    amount_main_pot = Utils.Amount(2),
                    amount_rake = Utils.Amount(3),
                    processor = extractData
                },
                // Total pot $4 | Rake $0.02
                new RegexConfig
                {
                    Regex = Utils.Patterns(@"^Total pot \$?([0-9.,]+) \| Rake \$?([0-9.,]+)"),
                    amount_total_pot = Utils.Amount(1),
                    amount_rake = Utils.Amount(2),
                    processor = extractData
                }
            };
        }


        #endregion
    }
}
