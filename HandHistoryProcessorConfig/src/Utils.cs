/*
 * Builds the regex patterns and group converters that make up configuration entries, and applies
 * them to matches. A RegexGroupConfig pairs an optional group number with a conversion delegate.
 * getGroupValue reads and converts one group. populateGame uses getGroupValue to copy each
 * configured group of a match onto a Game. Any group that is configured but did not match throws,
 * so one bad line stops population partway.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using CommonLibStandard;

namespace HandHistoryProcessorConfig
{
    public class Utils
    {

        /// <summary>
        /// Each pattern is compiled with RegexOptions.Compiled, and the result keeps the order of
        /// the arguments.
        /// </summary>
        public static Regex[] Patterns(params string[] patterns)
        {
            return patterns.Select(p => new Regex(p, RegexOptions.Compiled)).ToArray();
        }

        public static RegexGroupConfig<string> Text(int group)
        {
            return new RegexGroupConfig<string> { GroupNumber = group, ConversionFunc = s => s };
        }

        public static RegexGroupConfig<int> Number(int group)
        {
            // int.Parse uses the current culture and throws on text that is not a number or does
            // not fit in an int.
            return new RegexGroupConfig<int> { GroupNumber = group, ConversionFunc = int.Parse };
        }

        public static RegexGroupConfig<long> LongNumber(int group)
        {
            return new RegexGroupConfig<long> { GroupNumber = group, ConversionFunc = long.Parse };
        }

        /// <summary>
        /// An amount such as "1,500" or "0.02" (the currency sign stays outside the group).
        /// </summary>
        public static RegexGroupConfig<float> Amount(int group)
        {
            // Commas are removed before an invariant-culture parse, so "1,500" becomes "1500" and
            // then 1500f. "0.02" stays 0.02f. Every comma is treated as a grouping mark, so "1,5"
            // reads as 15.
            return new RegexGroupConfig<float> { GroupNumber = group, ConversionFunc = s => float.Parse(s.Replace(",", string.Empty), CultureInfo.InvariantCulture) };
        }

        public static RegexGroupConfig<float?> OptionalAmount(int group)
        {
            // The conversion is the same as in Amount. The result is only null when getGroupValue
            // receives a null config and returns default(float?).
            return new RegexGroupConfig<float?> { GroupNumber = group, ConversionFunc = s => float.Parse(s.Replace(",", string.Empty), CultureInfo.InvariantCulture) };
        }

        /// <summary>
        /// A value the pattern itself implies, with no group of its own.
        /// </summary>
        public static RegexGroupConfig<T> Fixed<T>(T value)
        {
            // No GroupNumber is set here. For a config with no group number, getGroupValue passes
            // an empty string to the conversion, and this conversion ignores its input.
            return new RegexGroupConfig<T> { ConversionFunc = s => value };
        }
        public static T getGroupValue<T>(GroupCollection groups, RegexGroupConfig<T> config)
        {
            if (config == null)
            {
                // A null config yields default(T), for example 0 for int or null for float?, so an
                // absent config never throws.
                return default(T);
            }
            if (!config.GroupNumber.HasValue)
            {
                return config.ConversionFunc(string.Empty);
            }

            int groupNumber = config.GroupNumber.GetValueOrDefault();

            // Check the group for success
            if (!groups[groupNumber].Success)
            {
                // A group that did not take part in the match is reported separately from one that
                // matched empty text.
                throw new FileProcessingException(string.Format("Group{0} did not match", groupNumber), null, 0L);
            }

            // Check to make sure the group has a value
            if (string.IsNullOrEmpty(groups[groupNumber].Value))
            {
                throw new FileProcessingException(string.Format("Group{0} is null or empty", groupNumber), null, 0L);
            }

            // Convert value
            return (config.ConversionFunc(groups[groupNumber].Value));
        }

        /// <summary>
        /// Each field is written only when its config is present, so fields without a config keep
        /// their previous values. The LevelKey step replaces game.Level with a new object, so it
        /// must run before the blind and ante steps. Otherwise those amounts would be written to
        /// the discarded Level. The BuyIn and blind steps write through game.BuyIn and game.Level
        /// directly, so those objects must already exist.
        /// </summary>
        public static void populateGame(Game game, GroupCollection groups, RegexConfig config)
        {
            if (config.SiteKey != null)
            {
                string siteKey = Utils.getGroupValue(groups, config.SiteKey);

                // The same key text both builds the Site object and is stored as SiteKey.
                game.Site = new Site(siteKey);
                game.SiteKey = siteKey;
            }

            if (config.gameID != null)
            {
                game.GameId = Utils.getGroupValue(groups, config.gameID);
            }

            if (config.tourneyID != null)
            {
                game.ID_Tourney = Utils.getGroupValue(groups, config.tourneyID);
            }

            if (config.date != null)
            {
                game.Date = Utils.getGroupValue(groups, config.date);
            }

            if (config.time != null)
            {
                game.Time = Utils.getGroupValue(groups, config.time);
            }

            if (config.gameType != null)
            {
                game.GameType = Utils.getGroupValue(groups, config.gameType);
            }

            if (config.gameName != null)
            {
                game.GameName = Utils.getGroupValue(groups, config.gameName);
            }

            if (config.LevelKey != null)
            {
                string levelKey = Utils.getGroupValue(groups, config.LevelKey);

                game.Level = new Level(levelKey);
                game.LevelKey = levelKey;
            }

            if (config.buyInType != null)
            {
                // BuyIn is not created here. The type, amount and fee go onto whatever BuyIn the
                // game already holds.
                game.BuyIn.Type = Utils.getGroupValue(groups, config.buyInType);
            }

            if (config.amount_sb != null)
            {
                game.Level.SB = Utils.getGroupValue(groups, config.amount_sb);
            }

            if (config.amount_bb != null)
            {
                game.Level.BB = Utils.getGroupValue(groups, config.amount_bb);
            }

            if (config.amount_gb != null)
            {
                game.Level.GB = Utils.getGroupValue(groups, config.amount_gb);
            }

            if (config.amount_ante != null)
            {
                game.Level.Ante = Utils.getGroupValue(groups, config.amount_ante);
            }

            if (config.amount_buyin != null)
            {
                game.BuyIn.Amount = Utils.getGroupValue(groups, config.amount_buyin);
            }

            if (config.amount_fee != null)
            {
                game.BuyIn.Fee = Utils.getGroupValue(groups, config.amount_fee);
            }

            if (config.amount_bounty != null)
            {
                game.Bounty = Utils.getGroupValue(groups, config.amount_bounty);
            }

            if (config.amount_guaranteed != null)
            {
                game.Guaranteed = Utils.getGroupValue(groups, config.amount_guaranteed);
            }

            if (config.buttonSeat != null)
            {
                game.ButtonSeat = Utils.getGroupValue(groups, config.buttonSeat);
            }
        }
    }
}
