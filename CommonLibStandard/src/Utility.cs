using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace CommonLibStandard
{
    public static class Utility
    {
        /// <summary>
        /// Site keys a player key can end with (a player key is the player name followed by the
        /// site key).
        /// </summary>
        private static readonly string[] SiteKeys = { "DbStats", "Unknown", "FTP", "PS" };

        /// <summary>
        /// SHA-256 of the file's bytes as 64 upper-case hex digits.
        /// </summary>
        public static string GetFileHash(string path)
        {
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(path))
            {
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Site key of a hand history file from its first line, or an empty string when the site
        /// is not recognised.
        /// </summary>
        public static string GetFileSource(string path)
        {
            string firstLine = File.ReadLines(path).FirstOrDefault(l => !string.IsNullOrWhiteSpace(l)) ?? string.Empty;
            firstLine = firstLine.TrimStart('\uFEFF', ' ');
            if (firstLine.StartsWith("PokerStars", StringComparison.InvariantCultureIgnoreCase))
                return "PS";
            if (firstLine.StartsWith("Full Tilt", StringComparison.InvariantCultureIgnoreCase) || firstLine.StartsWith("FullTiltPoker", StringComparison.InvariantCultureIgnoreCase))
                return "FTP";
            return string.Empty;
        }

        public static string removeDash(string s)
        {
            return s?.Replace("-", string.Empty);
        }

        /// <summary>
        /// True when the text is an en-US date and time inside SQL's datetime range.
        /// </summary>
        public static bool IsValidSqlDateTimeNative(string s)
        {
            if (!DateTime.TryParse(s, new CultureInfo("en-US"), DateTimeStyles.None, out DateTime dt))
                return false;
            return dt >= SqlDateTime.MinValue.Value && dt <= SqlDateTime.MaxValue.Value;
        }

        /// <summary>
        /// Reads a CumulativeStats timestamp ("MM-dd-yyyy" or "MMMM yyyy"); anything else, such as
        /// "All_Time", gives null.
        /// </summary>
        public static DateTime? ConvertStringToDateTime(string s)
        {
            if (DateTime.TryParseExact(s, new[] { "MM-dd-yyyy", "MMMM yyyy" }, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime dt))
                return dt;
            return null;
        }

        public static string EscapeSingleQuote(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            return s.Replace("'", "''");
        }

        public static string GetSiteFromPlayerKey(string playerKey)
        {
            return SiteKeys.FirstOrDefault(site => playerKey.EndsWith(site, StringComparison.Ordinal)) ?? string.Empty;
        }

        public static string GetPlayerNameFromPlayerKey(string playerKey)
        {
            return playerKey.Substring(0, playerKey.Length - GetSiteFromPlayerKey(playerKey).Length);
        }
    }
}
