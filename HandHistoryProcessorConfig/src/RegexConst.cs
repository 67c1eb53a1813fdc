/*
 * Supplies pattern fragments that line configs join into full regular expressions, and
 * RegexGroupConfig, which pairs a capture group number with a converter from the captured text to
 * a typed value.
 */
using System;

namespace HandHistoryProcessorConfig
{
    public class RegexConst
    {
        public RegexConst()
        {
        }

        /// <summary>
        /// Lazy, but inside anchored patterns it still grows until the following literal matches,
        /// so "[2c 7d]" yields 2c and 7d.
        /// </summary>
        public static readonly string Card = @"[0-9a-zA-Z]+?";
        public static readonly string Digits = @"[0-9]+?";
        public static readonly string RomanNumerals = @"[IVXLCDM]+?";
        public static readonly string Amount = @"[0-9,\\.]+?";
        public static readonly string BuyIn = @"[0-9,\\.\\+]+?";
        public static readonly string PlayerName = @".+?";
        public static readonly string Date = @"[0-9/]+";
        public static readonly string Time = @"[0-9:]+";
        public static readonly string TimeZone = @"[A-Z\\)\\(]+";
        public static readonly string GameName = @"[0-9a-zA-Z&\(\)$!'\s\-,]+?";
        public static readonly string TableName = @"[0-9a-zA-Z&\\)\\( /]+?";
        public static readonly string FinalHand = @"[0-9a-zA-Z, \[\]]+";
        public static readonly string ColonOrDash = @"(?::| -)";
        public static readonly string OptionalSpaces = @"\s*";
        public static readonly string Hand = @"(?:Game|Hand|Stage)";
        /// <summary>
        /// A bare alternation, so a pattern that embeds it must wrap it in a group, or the | would
        /// split the whole expression.
        /// </summary>
        public static readonly string Site = @"PokerStars|Full Tilt Poker|FullTiltPoker|Full Tilt";
        public static readonly string Positions = @"(?:button|big blind|small blind|giant blind)";
        public static readonly string OptionalPosition = @"\(" + Positions + @"\)";
        /// <summary>
        /// Matches zero or more parenthesised positions, each followed by a space, such as
        /// "(button) (small blind) ".
        /// </summary>
        public static readonly string OptionalPositions = @"(?:\(" + Positions + @"\) )*";
        public static readonly string Shows = @"(?:showed|shows)";
        public static readonly string Collects = @"(?:collected|collects)";
        public static readonly string Mucks = @"(?:mucked|mucks)";
        public static readonly string BlindsAndAntes = @"has big blind|posts the big blind|posts big blind|has small blind|posts the small blind|posts small blind|posts the ante|posts|posts ante|ante|posts small & big blinds|posts giant blind";
    }

    public class RegexGroupConfig<T>
    {
        /// <summary>
        /// Nullable, so a binding can exist without naming a group.
        /// </summary>
        public int? GroupNumber { get; set; }
        public Func<string, T> ConversionFunc { get; set; }
    }

}
