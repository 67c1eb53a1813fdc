/*
 * Holds three regex rules for hand-history header lines: the cash-game hand line, the tournament
 * hand line and the table/button line. Each rule maps capture groups to Game fields and hands its
 * match to extractData. extractData copies the groups into the Game through Utils.populateGame,
 * then derives the site fallback, the buy-in total and key, and the level key. On pass 0 it also
 * parses the timestamp. The static _logger set by the constructor is the only state shared with
 * the static methods, so an instance must be built before extractData can log.
 */
using CommonLibStandard;
using PokerShowdown_BusinessLogic_Interface;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace HandHistoryProcessorConfig
{
    public class RegexGameInfo : IConfig
    {
        private static string site;
        /// <summary>
        /// Static so the static extractData can reach it; each new instance overwrites it, so the
        /// most recently constructed logger receives every error.
        /// </summary>
        private static ICommonLibLogger _logger { get; set; }
        /// <summary>
        /// Each entry pairs a pattern with group-to-field mappings and the processor called for a
        /// match.
        /// </summary>
        public RegexConfig[] RegexConfigs { get; set; }

        public RegexGameInfo(ICommonLibLogger logger)
        {
            _logger = logger;
            RegexConfigs = new[]
            {
                // PokerStars Hand #1: Hold'em No Limit ($0.01/$0.02 USD) - 2025/08/12 14:30:00 ET
                new RegexConfig
                {
                    // The optional Zoom part is a non-capturing group, so the numbering stays
                    // fixed: 1 site, 2 hand id, 3 and 4 blinds, 5 currency, 6 date, 7 time.
                    Regex = Utils.Patterns(@"^(PokerStars) (?:Zoom )?Hand #(\d+): +Hold'em No Limit \(\$?([0-9.,]+)/\$?([0-9.,]+) (\w+)\) - (" + RegexConst.Date + ") (" + RegexConst.Time + ")"),
                    SiteKey = new RegexGroupConfig<string> { GroupNumber = 1, ConversionFunc = NormalizeSite },
                    gameID = Utils.LongNumber(2),
                    amount_sb = Utils.Amount(3),
                    amount_bb = Utils.Amount(4),
                    buyInType = Utils.Text(5),
                    date = Utils.Text(6),
                    time = Utils.Text(7),
                    processor = extractData
                },
                // PokerStars Hand #1: Tournament #2, $1.00+$0.10 USD Hold'em No Limit - Level I (10/20) - 2025/08/12 14:30:00 ET
                new RegexConfig
                {
                    Regex = Utils.Patterns(@"^(PokerStars) Hand #(\d+): +Tournament #(\d+), \$?([0-9.,]+)\+\$?([0-9.,]+) (\w+) Hold'em No Limit - Level " + RegexConst.RomanNumerals + @" \(([0-9.,]+)/([0-9.,]+)\) - (" + RegexConst.Date + ") (" + RegexConst.Time + ")"),
                    SiteKey = new RegexGroupConfig<string> { GroupNumber = 1, ConversionFunc = NormalizeSite },
                    gameID = Utils.LongNumber(2),
                    tourneyID = Utils.LongNumber(3),
                    amount_buyin = Utils.Amount(4),
                    amount_fee = Utils.Amount(5),
                    buyInType = Utils.Text(6),
                    amount_sb = Utils.Amount(7),
                    amount_bb = Utils.Amount(8),
                    date = Utils.Text(9),
                    time = Utils.Text(10),
                    processor = extractData
                },
                // Table 'Alpha' 6-max Seat #1 is the button
                new RegexConfig
                {
                    Regex = Utils.Patterns(@"^Table '.+' (\d+)-max Seat #(\d+) is the button"),
                    gameType = new RegexGroupConfig<string> { GroupNumber = 1, ConversionFunc = GameTypeFromTableSize },
                    buttonSeat = Utils.Number(2),
                    processor = extractData
                }
            };
        }

        /// <summary>
        /// The eGameType name of a table of the given size.
        /// </summary>
        private static string GameTypeFromTableSize(string size)
        {
            // Compares the captured text exactly, so "6" gives SixMax while "8" or "10" fall
            // through to FR.
            switch (size)
            {
                case "2": return eGameType.HU.ToString();
                case "6": return eGameType.SixMax.ToString();
                case "9": return eGameType.FR9.ToString();
                default: return eGameType.FR.ToString();
            }
        }


        /// <summary>
        /// Extracts data from match (use dictionaries to map configured groups to other variables as necessary)                
        /// </summary>
        /// <param name="model">model</param>
        /// <param name="currentGame">game to populate</param>
        /// <param name="match">match of regex extracting raw data for generation</param>
        private static void extractData(IModel model, Game currentGame, Match match, int pass, RegexConfig config)
        {
            GroupCollection groups = match.Groups;
            // The steps below work on the Game as it stands after this copy, not only on this
            // match's groups.
            Utils.populateGame(currentGame, groups, config);

            // NormalizeSite never returns an empty key, so this branch only runs when no site was
            // captured into the Game, for example after a table line alone.
            if (string.IsNullOrEmpty(currentGame.SiteKey))
            {
                var unknown = "Unknown";
                currentGame.Site = new Site(unknown);
                currentGame.SiteKey = unknown;
            }

            // Date and time are joined with a space; dashes are removed only on pass 0.
            var timeWithoutDash = currentGame.Date + " " + currentGame.Time;

            // buy-in
            if (currentGame.BuyIn.Amount != null)
            {
                // Total is Amount plus Fee plus Bounty, each added only when present, so a
                // 1.00+0.10 buy-in with no bounty totals 1.1.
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
                // With a currency but no amount the key becomes, for example, "Unknown USD".
                currentGame.BuyIn.Key = currentGame.BuyInKey = currentGame.BuyIn.Description = string.Format("Unknown {0}", currentGame.BuyIn.Type);
            }
            else
            {
                currentGame.BuyIn.Key = currentGame.BuyInKey = currentGame.BuyIn.Description = "Unknown";
            }

            // level
            if (currentGame.Level.SB == 0.0f)
                currentGame.Level.SB = currentGame.Level.BB / 2.0f;
            // The key puts BB first, so BB 20 and SB 10 give "20/10". An SB of 0 was already
            // replaced by BB/2, so BB 0.02 alone yields SB 0.01.
            var level = currentGame.Level.BB + "/" + currentGame.Level.SB;
            currentGame.LevelKey = currentGame.Level.Key = currentGame.Level.Description = level;

            // date n time
            if (pass == 0)
            {
                // Only on pass 0 is every player game marked folded when the site key is Unknown,
                // compared case-insensitively.
                if (!string.IsNullOrEmpty(currentGame.SiteKey) && currentGame.SiteKey.Equals("Unknown", StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (var playerGame in currentGame.PlayerGames)
                    {
                        playerGame.folded = 1;
                    }
                }
                // Dashes are stripped before validation, so the check and the parse both see the
                // same string.
                timeWithoutDash = Utility.removeDash(timeWithoutDash);
                try
                {
                    var cultureInfo = new System.Globalization.CultureInfo("en-US");
                    // This exception is caught by the catch below, so an invalid timestamp is only
                    // logged and TimestampDt, Month and Day keep their previous values.
                    if (!Utility.IsValidSqlDateTimeNative(timeWithoutDash))
                        throw new FileProcessingException("Invalid timestamp " + timeWithoutDash, currentGame.HandHistory.FileName, currentGame.GameId);

                    // Parsing uses en-US rules whatever the machine culture. Month is the first
                    // day of that month and Day is the date at midnight.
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
                // Because a zero SB was set to BB/2 above, this in effect fails when BB is zero.
                if (currentGame.Level.SB == 0.0f || currentGame.Level.BB == 0.0f)
                    throw new FileProcessingException("Error getting SB/BB amounts", currentGame.HandHistory.FileName, currentGame.GameId);
            }
        }

        /// <summary>
        /// Matching ignores case. "PokerStars" maps to "PS" and three Full Tilt spellings map to
        /// "FTP". Null, empty or any other name gives "Unknown", so the PokerStars patterns above
        /// always yield "PS".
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
