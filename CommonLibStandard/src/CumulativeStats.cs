/*
 * Holds one player's cumulative statistics for a period (a day, a month or all time), keyed by the
 * player key joined to a timestamp string. The constructors build a Player, take PlayerKey from
 * it, derive TimestampStr and Key, and stamp the local creation time. Equality checks the key, the
 * timestamp string and some counts exactly, and the float statistics within TOLERANCE, while the
 * hash looks only at Key when it is set. The + operator adds one record's counts into another,
 * CompareTo orders records newest first or by larger NG, and CopyFrom refreshes the statistic
 * fields from another record while keeping this Key.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace CommonLibStandard
{
    public class CumulativeStats : IDbObject, IComparable<CumulativeStats>, IEquatable<CumulativeStats>
    {
        #region members
        public string Key { get; set; }
        /// <summary>
        /// Largest difference at which two float statistics still count as equal in Equals; for
        /// example, 1.004 and 1.012 differ by 0.008 and match, but 1.00 and 1.02 do not.
        /// </summary>
        public const float TOLERANCE = 0.01f;
        public CumulativeStatsType Type { get; set; }

        // Required, to know whose stats are whose and to join
        public string PlayerKey { get; set; }
        public virtual Player Player { get; set; }
        public string TimestampStr { get; set; }

        // Generic fields
        public int VM { get; set; }
        public int NS { get; set; }
        public int NG { get; set; }
        public float NBB { get; set; }
        public float NBB_O { get; set; }
        public float NSO { get; set; }
        public float NSO_O { get; set; }
        public float ANBW { get; set; }
        public float AEXNBW { get; set; }
        public float ASHS { get; set; }

        public DateTime LastModified { get; set; }

        public int NumberUploads { get; set; }

        public DateTime? TimestampDt { get; set; }

        /// <summary>
        /// Read-only view that parses TimestampStr with the current culture on each read. It gives
        /// null when parsing fails, as it does for "All_Time", so all-time records carry no sort
        /// date here.
        /// </summary>
        public DateTime? Timestamp_sort
        {
            get
            {
                DateTime parsed;
                if (DateTime.TryParse(TimestampStr, out parsed))
                    return parsed;
                return null;
            }
        }

        // 
        // Site-specific files below this point.
        //

        // Poker Stars
        public float? AEXWP { get; set; } = 0;
        public float? NW { get; set; } = 0;
        public int? NAS { get; set; } = 0;
        public float? EXNW { get; set; } = 0;
        public float? LF1 { get; set; } = 0;
        public float? VAR { get; set; } = 0;
        public float? SD { get; set; } = 0;
        public float? NSD { get; set; } = 0;
        public float? PC { get; set; } = 0;

        // PartyPoker
        public float? BBP { get; set; } = 0;
        public float? WBBP { get; set; } = 0;
        public float? SOP { get; set; } = 0;
        public float? WSOP { get; set; } = 0;
        public float? LF2 { get; set; } = 0;

        // LiarsPoker
        public float? abb_cw { get; set; } = 0;
        public float? abb_ow { get; set; } = 0;
        public float? ABB_F { get; set; } = 0;
        public float? aso_cw { get; set; } = 0;
        public float? aso_ow { get; set; } = 0;
        public float? ASO_F { get; set; } = 0;
        public float? LF3 { get; set; } = 0;

        // PKR
        public float? LF { get; set; } = 0;
        public int? NRIBHA { get; set; } = 0;
        public int? NRIBHB { get; set; } = 0;
        public float? LF4 { get; set; } = 0;
        
        #endregion

        #region ctors
        public CumulativeStats() { }

        /// <summary>
        /// Accepts any argument and ignores it, so every field keeps its default.
        /// </summary>
        public CumulativeStats(object o) { }
        /// <summary>
        /// Gives the player key to the Utility helpers for a name and a site, then hands those to
        /// the constructor that takes a name and a site.
        /// </summary>
        public CumulativeStats(string playerKey, CumulativeStatsType csType, string timestampStr) : this(Utility.GetPlayerNameFromPlayerKey(playerKey), Utility.GetSiteFromPlayerKey(playerKey), csType, timestampStr) { }

        public CumulativeStats(string playerKey, CumulativeStatsType csType, DateTime timestamp) : this(Utility.GetPlayerNameFromPlayerKey(playerKey), Utility.GetSiteFromPlayerKey(playerKey), csType, timestamp) { }

        /// <summary>
        /// Keeps the caller's timestamp string exactly as given, so Key matches whatever format the
        /// caller used. TimestampDt comes from Utility.ConvertStringToDateTime on that same string.
        /// </summary>
        public CumulativeStats(string playerName, string site, CumulativeStatsType csType, string timestampStr)
        {
            Player = new Player(playerName, site);
            PlayerKey = Player.Key;
            Type = csType;
            TimestampStr = timestampStr;
            // Key is the player key followed directly by the period string, with no separator.
            Key = PlayerKey + TimestampStr;

            LastModified = DateTime.Now;
            TimestampDt = Utility.ConvertStringToDateTime(TimestampStr);
        }

        /// <summary>
        /// Builds TimestampStr from the DateTime in the format that matches the period type.
        /// Per_Day gives two-digit month and day and a four-digit year joined by dashes. Per_Month
        /// gives the full month name and year in the current culture.
        /// </summary>
        public CumulativeStats(string playerName, string site, CumulativeStatsType csType, DateTime timestamp)
        {
            Player = new Player(playerName, site);
            PlayerKey = Player.Key;
            Type = csType;
            if (csType == CumulativeStatsType.Per_Day)
                TimestampStr = timestamp.ToString("MM-dd-yyyy");
            else if (csType == CumulativeStatsType.Per_Month)
                TimestampStr = timestamp.ToString("MMMM yyyy");
            else if (csType == CumulativeStatsType.All_Time)
                TimestampStr = "All_Time";
            // Any type other than the three handled above leaves TimestampStr null, and string
            // concatenation then makes Key equal to PlayerKey alone.
            Key = PlayerKey + TimestampStr;

            LastModified = DateTime.Now;
            // Since we know the DateTime, might as well remember it.
            TimestampDt = timestamp;
        }
        #endregion

        #region Overload ==, !=, Equals, GetHashCode()
        public override bool Equals(object obj)
        {
            return Equals(obj as CumulativeStats);
        }

        /// <summary>
        /// The nullable float fields are cast to float after subtracting. If only one side is null
        /// the difference is null and the cast throws InvalidOperationException, so both records
        /// need values in those fields.
        /// </summary>
        public bool Equals(CumulativeStats cs)
        {

            // If parameter is null, return false.
            if (Object.ReferenceEquals(cs, null))
            {
                return false;
            }

            // Optimization for a common success case.
            if (Object.ReferenceEquals(this, cs))
            {
                return true;
            }

            // If run-time types are not exactly the same, return false.
            if (this.GetType() != cs.GetType())
            {
                return false;
            }

            // Return true if the fields match.
            if (Key != cs.Key)
            {
                return false;
            }

            if (TimestampStr != cs.TimestampStr)
            {
                return false;
            }

            // NS, NW, NRIBHA and NRIBHB are compared exactly; the float statistics that follow use
            // TOLERANCE.
            if (NS != cs.NS)
            {
                return false;
            }

            // Poker Stars tracked

            if (NW != cs.NW)
            {
                return false;
            }

            if (Math.Abs((float)(EXNW - cs.EXNW)) > TOLERANCE)
            {
                return false;
            }

            if (Math.Abs((float)(SD - cs.SD)) > TOLERANCE)
            {
                return false;
            }

            if (Math.Abs((float)(NSD - cs.NSD)) > TOLERANCE)
            {
                return false;
            }

            if (Math.Abs((float)(PC - cs.PC)) > TOLERANCE)
            {
                return false;
            }

            if (Math.Abs((float)(LF1 - cs.LF1)) > TOLERANCE)
            {
                return false;
            }

            if (Math.Abs((float)(AEXWP - cs.AEXWP)) > TOLERANCE)
            {
                return false;
            }

            // Party tracked

            if (Math.Abs(NBB - cs.NBB) > TOLERANCE)
            {
                return false;
            }

            if (Math.Abs(NBB_O - cs.NBB_O) > TOLERANCE)
            {
                return false;
            }

            if (Math.Abs((float)(BBP - cs.BBP)) > TOLERANCE)
            {
                return false;
            }

            if (Math.Abs((float)(WBBP - cs.WBBP)) > TOLERANCE)
            {
                return false;
            }

            if (Math.Abs(NSO - cs.NSO) > TOLERANCE)
            {
                return false;
            }

            if (Math.Abs(NSO_O - cs.NSO_O) > TOLERANCE)
            {
                return false;
            }

            if (Math.Abs((float)(SOP - cs.SOP)) > TOLERANCE)
            {
                return false;
            }

            if (Math.Abs((float)(WSOP - cs.WSOP)) > TOLERANCE)
            {
                return false;
            }

            if (Math.Abs((float)(LF2 - cs.LF2)) > TOLERANCE)
            {
                return false;
            }

            // LiarsPoker tracker

            if (Math.Abs((float)(ABB_F - cs.ABB_F)) > TOLERANCE)
            {
                return false;
            }

            if (Math.Abs((float)(ASO_F - cs.ASO_F)) > TOLERANCE)
            {
                return false;
            }

            if (Math.Abs(ANBW - cs.ANBW) > TOLERANCE)
            {
                return false;
            }

            if (Math.Abs(AEXNBW - cs.AEXNBW) > TOLERANCE)
            {
                return false;
            }

            if (Math.Abs((float)(LF3 - cs.LF3)) > TOLERANCE)
            {
                return false;
            }

            if (Math.Abs((float)(ABB_F - cs.ABB_F)) > TOLERANCE)
            {
                return false;
            }

            if (Math.Abs((float)(ASO_F - cs.ASO_F)) > TOLERANCE)
            {
                return false;
            }
            
            if (Math.Abs((float)(LF3 - cs.LF3)) > TOLERANCE)
            {
                return false;
            }

            // PKR tracker
            if (NRIBHA != cs.NRIBHA)
            {
                return false;
            }

            if (NRIBHB != cs.NRIBHB)
            {
                return false;
            }

            if (Math.Abs((float)(LF4 - cs.LF4)) > TOLERANCE)
            {
                return false;
            }


            if (Math.Abs((float)(LF - cs.LF)) > TOLERANCE)
            {
                return false;
            }

            if (Math.Abs(ASHS - cs.ASHS) > TOLERANCE)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// When Key is empty or null, the hash falls back to the player's name, site and timestamp
        /// string, which requires Player to be set. The first four bytes of the MD5 digest become
        /// the int, read in the machine's byte order.
        /// </summary>
        public override int GetHashCode()
        {
            string hashedString = Key;
            if (string.IsNullOrEmpty(hashedString))
            {
                hashedString = Player.PlayerName + Player.Site?.ToString() + TimestampStr;
            }

            using var md5 = MD5.Create();
            byte[] btHash = md5.ComputeHash(Encoding.UTF8.GetBytes(hashedString));

            return BitConverter.ToInt32(btHash, 0);
        }

        /// <summary>
        /// Reference checks come first so that a null left side never reaches Equals; a non-null
        /// left side passes rhs to Equals, which returns false for null.
        /// </summary>
        public static bool operator ==(CumulativeStats lhs, CumulativeStats rhs)
        {
            // Check for null on left side.
            if (Object.ReferenceEquals(lhs, null))
            {
                if (Object.ReferenceEquals(rhs, null))
                {
                    // null == null = true.
                    return true;
                }

                // Only the left side is null.
                return false;
            }

            return lhs.Equals(rhs);
        }

        public static bool operator !=(CumulativeStats lhs, CumulativeStats rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Adds rhs into lhs itself and returns that same object, so the left operand changes in
        /// place. A nullable sum turns null if either side is null. VM, VAR, BBP, WBBP, SOP, WSOP,
        /// LF and LF1 to LF4 are not summed and keep lhs's values.
        /// </summary>
        public static CumulativeStats operator +(CumulativeStats lhs, CumulativeStats rhs)
        {
            lhs.NS += rhs.NS;
            lhs.NG += rhs.NG;

            lhs.AEXWP = lhs.AEXWP + rhs.AEXWP;
            lhs.NW = lhs.NW + rhs.NW;
            lhs.NAS = lhs.NAS + rhs.NAS;
            lhs.EXNW = lhs.EXNW + rhs.EXNW;
            lhs.SD = lhs.SD + rhs.SD;
            lhs.NSD = lhs.NSD + rhs.NSD;
            lhs.PC = lhs.PC + rhs.PC;

            lhs.NBB += rhs.NBB;
            lhs.NBB_O += rhs.NBB_O;
            lhs.NSO += rhs.NSO;
            lhs.NSO_O += rhs.NSO_O;
            lhs.abb_cw = lhs.abb_cw + rhs.abb_cw;
            lhs.abb_ow = lhs.abb_ow + rhs.abb_ow;
            lhs.ABB_F = lhs.ABB_F + rhs.ABB_F;
            lhs.ANBW += rhs.ANBW;
            lhs.AEXNBW += rhs.AEXNBW;
            lhs.aso_cw = lhs.aso_cw + rhs.aso_cw;
            lhs.aso_ow = lhs.aso_ow + rhs.aso_ow;
            lhs.ASO_F = lhs.ASO_F + rhs.ASO_F;
            lhs.NRIBHA = lhs.NRIBHA + rhs.NRIBHA;
            lhs.NRIBHB = lhs.NRIBHB + rhs.NRIBHB;
            lhs.ASHS += rhs.ASHS;

            return lhs;
        }

        /// <summary>
        /// Sorting puts larger values first. For an all-time record only NG counts: if this NG is 5
        /// and the other is 3, the result is -1, so this record comes first. The type of this
        /// record alone picks the branch. With timestamps, the later TimestampDt comes first; when
        /// either timestamp is null, neither lifted comparison holds and the order falls through to
        /// NG.
        /// </summary>
        public int CompareTo(CumulativeStats cs)
        {
            if (Type == CumulativeStatsType.All_Time)
            {
                if (NG > cs.NG)
                    return -1;
                if (NG < cs.NG)
                    return 1;
                return 0;
            }

            if (TimestampDt > cs.TimestampDt)
                return -1;

            if (TimestampDt < cs.TimestampDt)
                return 1;
            
            if (NG > cs.NG)
                return -1;

            if (NG < cs.NG)
                return 1;
            return 0;
        }

        /// <summary>
        /// Does nothing unless other is a CumulativeStats. It copies the player key, the statistics
        /// and both timestamps, but leaves Key, Type, VM, LastModified and NumberUploads as they
        /// were.
        /// </summary>
        public void CopyFrom(IDbObject other)
        {
            CumulativeStats o = other as CumulativeStats;
            if (o != null)
            {
                PlayerKey = o.PlayerKey;
                // Player is cleared instead of copied, so this record keeps only the other's
                // PlayerKey and no Player object.
                Player = null;
                NG = o.NG;
                NS = o.NS;
                NW = o.NW;
                NAS = o.NAS;
                AEXWP = o.AEXWP;
                EXNW = o.EXNW;
                SD = o.SD;
                NSD = o.NSD;
                PC = o.PC;
                NBB = o.NBB;
                NBB_O = o.NBB_O;
                BBP = o.BBP;
                WBBP = o.WBBP;
                NSO = o.NSO;
                NSO_O = o.NSO_O;
                SOP = o.SOP;
                WSOP = o.WSOP;
                LF1 = o.LF1;
                LF2 = o.LF2;
                LF3 = o.LF3;
                LF4 = o.LF4;
                LF = o.LF;
                abb_cw = o.abb_cw;
                abb_ow = o.abb_ow;
                aso_cw = o.aso_cw;
                aso_ow = o.aso_ow;
                NRIBHA = o.NRIBHA;
                NRIBHB = o.NRIBHB;
                ASO_F = o.ASO_F;
                ABB_F = o.ABB_F;
                ANBW = o.ANBW;
                AEXNBW = o.AEXNBW;
                ASHS = o.ASHS;
                TimestampStr = o.TimestampStr;
                TimestampDt = o.TimestampDt;
            }
        }
        #endregion
    }
}
