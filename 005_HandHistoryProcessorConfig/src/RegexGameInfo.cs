using CommonLibStandard;
using PokerShowdown_BusinessLogic_Interface;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace HandHistoryProcessorConfig
{
    /// <summary>
    /// Fills a Game from one regex match per pass: room, buy-in, blind level, and on pass 0 the
    /// timestamp.
    /// </summary>
    public class RegexGameInfo : IConfig
    {
        private static string site;
        private static ICommonLibLogger _logger { get; set; }
        public RegexConfig[] RegexConfigs { get; set; }

        /// <summary>
        /// Extracts data from match (use dictionaries to map configured groups to other variables as necessary)                
        /// </summary>
        /// <param name="model">model</param>
        /// <param name="currentGame">game to populate</param>
        /// <param name="match">match of regex extracting raw data for generation</param>
        private static void extractData(IModel model, Game currentGame, Match match, int pass, RegexConfig config)
        {
            GroupCollection groups = match.Groups;
            Utils.populateGame(currentGame, groups, config);

            // Empty site keys become "Unknown", so the room check on pass 0 catches them.
            if (string.IsNullOrEmpty(currentGame.SiteKey))
            {
                var unknown = "Unknown";
                currentGame.Site = new Site(unknown);
                currentGame.SiteKey = unknown;
            }

            var timeWithoutDash = currentGame.Date + " " + currentGame.Time;

            // buy-in
            if (currentGame.BuyIn.Amount != null)
            {
                // Total is Amount plus Fee plus Bounty, skipping whichever is null, e.g. 10 + 1 +
                // 5 = 16; with Type "USD" the key is "16 USD".
                currentGame.BuyIn.Total = currentGame.BuyIn.Amount;
                if (currentGame.BuyIn.Fee != null)
                    currentGame.BuyIn.Total = currentGame.BuyIn.Total + currentGame.BuyIn.Fee;
                if (currentGame.Bounty != null)
                    currentGame.BuyIn.Total = currentGame.BuyIn.Total + currentGame.Bounty;
                if (!string.IsNullOrEmpty(currentGame.BuyIn.Type))
                    currentGame.BuyIn.Key = currentGame.BuyInKey = currentGame.BuyIn.Description = string.Format("{0} {1}", currentGame.BuyIn.Total, currentGame.BuyIn.Type);
            }
            else if (!string.IsNullOrEmpty(currentGame.BuyIn.Type))
            {
                currentGame.BuyIn.Key = currentGame.BuyInKey = currentGame.BuyIn.Description = string.Format("Unknown {0}", currentGame.BuyIn.Type);
            }
            else
            {
                currentGame.BuyIn.Key = currentGame.BuyInKey = currentGame.BuyIn.Description = "Unknown";
            }

            // level
            if (currentGame.Level.SB == 0.0f)
                currentGame.Level.SB = currentGame.Level.BB / 2.0f;
            // Level text puts BB first, then SB.
            var level = currentGame.Level.BB + "/" + currentGame.Level.SB;
            currentGame.LevelKey = currentGame.Level.Key = currentGame.Level.Description = level;

            // date n time
            if (pass == 0)
            {
                // Games from an unrecognised room mark every player game as folded on the first
                // pass.
                if (!string.IsNullOrEmpty(currentGame.SiteKey) && currentGame.SiteKey.Equals("Unknown", StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (var playerGame in currentGame.PlayerGames)
                    {
                        playerGame.folded = 1;
                    }
                }
                timeWithoutDash = Utility.removeDash(timeWithoutDash);
                try
                {
                    var cultureInfo = new System.Globalization.CultureInfo("en-US");
                    // Rejecting values outside the SQL datetime range here routes them to the
                    // logged catch below rather than a later database failure.
                    if (!Utility.IsValidSqlDateTimeNative(timeWithoutDash))
                        throw new FileProcessingException("Invalid timestamp " + timeWithoutDash, currentGame.HandHistory.FileName, currentGame.GameId);

                    // Parsed with en-US rules, so month/day order is fixed regardless of the
                    // machine's culture.
                    currentGame.TimestampDt = DateTime.Parse(timeWithoutDash, cultureInfo);
                    currentGame.Month = new DateTime(currentGame.TimestampDt.Year, currentGame.TimestampDt.Month, 1);
                    currentGame.Day = new DateTime(currentGame.TimestampDt.Year, currentGame.TimestampDt.Month, currentGame.TimestampDt.Day);
                }
                catch (Exception)
                {
                    _logger.LogError("Exception converting timestamp: " + timeWithoutDash + ", continuing processing...");
                }
            }
            else
            {
                // Only later passes enforce blinds; by then SB was already derived from BB, so
                // this fails mainly when BB is zero.
                if (currentGame.Level.SB == 0.0f || currentGame.Level.BB == 0.0f)
                    throw new FileProcessingException("Error getting SB/BB amounts", currentGame.HandHistory.FileName, currentGame.GameId);
            }
        }

        /// <summary>
        /// Maps room names, ignoring case, to short codes; anything unrecognised, null or empty
        /// gives "Unknown".
        /// </summary>
        private static string NormalizeSite(string site)
        {
            if (string.IsNullOrEmpty(site))
                return "Unknown";
            if (site.Equals("pokerstars", StringComparison.InvariantCultureIgnoreCase))
                return "PS";
            if (site.Equals("full tilt poker", StringComparison.InvariantCultureIgnoreCase)
                || site.Equals("fulltiltpoker", StringComparison.InvariantCultureIgnoreCase)
                || site.Equals("full tilt", StringComparison.InvariantCultureIgnoreCase))
                return "FTP";
            return "Unknown";
        }
    }


}
