/*
 * Holds one game's record: its identity (SiteKey, GameId and the derived Key), timestamps, pot and
 * rake amounts, player counts, and navigation links to Site, BuyIn, Level, PlayerGames and
 * HandHistories. PostProcess is meant to run once TimestampStr, SiteKey and GameId are filled in,
 * because it derives TimestampDt, Month, Day and Key, and Key drives both Equals and GetHashCode.
 * Equals compares identity and a set of stored values, and records the first differing one in
 * UpdateReason. CopyFrom takes those values from another Game while dropping navigation objects,
 * so that only key strings link to related records. CompareTo orders games newest first by their
 * parsed timestamps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Data.SqlTypes;
using System.Text;

namespace CommonLibStandard
{
    public class Game : IDbObject, IEquatable<Game>, IComparable<Game>
    {
        #region Constants
        public const float TOLERANCE = 0.01f;
        #endregion

        #region Fields
        public bool ProcessingDone = false;
        public float AmtPotRunningTotal = 0;
        public eGameRound CurrentRound;
        public eGameRound? BBOpportunityRound = null;
        public eGameRound? BBRound = null;
        public string Date;
        public string Time;
        public bool SetupPlayers = true;
        public float StandingBet = 0;
        public List<PlayerGame> BadBeatPlayers = new List<PlayerGame>();
        public List<PlayerGame> SuckoutPlayers = new List<PlayerGame>();
        public bool NewSidePot = false;
        public StringBuilder Summary = new StringBuilder();
        public List<string> CommunityCards = new List<string>();
        public List<float> Pots = new List<float> { 0 };
        public string Source = null;
        #endregion

        #region Properties
        public string Key { get; set; }
        public long GameId { get; set; }
        public string SiteKey { get; set; }
        public virtual Site Site { get; set; }
        public string GameType { get; set; }
        public DateTime TimestampDt { get; set; }
        public string TimestampStr { get; set; }
        public DateTime Month { get; set; }
        public DateTime Day { get; set; }
        public float? AmtPot { get; set; }
        public float? MainPot { get; set; }
        public long? ID_Tourney { get; set; }
        public int? ID_Winner { get; set; }
        public int? ButtonSeat { get; set; }
        public bool IsShowdown { get; set; } = false;
        public bool ProcessableShowdown { get; set; } = false;
        public float NumberWinners { get; set; } = 0;
        public int NumberAtFlop { get; set; } = 0;
        public int NumberMucked { get; set; } = 0;
        public int NumberAtShowdown { get; set; } = 0;
        public int NumberProcessablePlayers { get; set; } = 0;
        public string PlayerInSB { get; set; }
        public string PlayerInBB { get; set; }
        public string BadBeatPlayer { get; set; }
        public string SuckoutPlayer { get; set; }
        public string BuyInKey { get; set; }
        public virtual BuyIn BuyIn { get; set; }
        public float? Bounty { get; set; }
        public string GameName { get; set; }
        public float Guaranteed { get; set; }
        public string Board { get; set; }
        public float? AmtRake { get; set; }
        public string LevelKey { get; set; }
        public virtual Level Level { get; set; }
        public string UpdateReason { get; set; }
        public DateTime LastModified { get; set; }
        /// <summary>
        /// The getter exposes the first attached history, or null when none is attached. The setter
        /// ignores null and adds a history only if no attached entry Equals it, so repeated
        /// assignments do not stack duplicates.
        /// </summary>
        public HandHistory HandHistory
        {
            get{ return this.HandHistories.FirstOrDefault(); }
            set
            {
                if(value != null && !this.HandHistories.Any(x => x.Equals(value)))
                    this.HandHistories.Add(value);
            }
        }

        public virtual IList<PlayerGame> PlayerGames { get; set; } = new List<PlayerGame>();
        public virtual IList<HandHistory> HandHistories { get; set; } = new List<HandHistory>();
        #endregion

        #region Constructors
        /// <summary>
        /// The chained constructor runs first and stamps LastModified, and then the history is
        /// attached through the deduplicating setter.
        /// </summary>
        public Game(HandHistory hh) : this() 
        {
            this.HandHistory = hh;
        }

        public Game()
        {
            LastModified = DateTime.Now;
        }
        #endregion

        #region Methods
        public string GetKey()
        {
            // Uses the Site object's string form rather than SiteKey. A null Site formats as an
            // empty string, so only the id remains.
            return string.Format("{0}{1}", this.Site, this.GameId);
        }

        public void AddPlayerGame(PlayerGame pg)
        {
            PlayerGames.Add(pg);
        }

        /// <summary>
        /// Falls back to SqlDateTime.MinValue whenever TimestampStr is empty, cannot be parsed, or
        /// lies outside the SQL date range. This means TimestampDt, Month and Day always end up
        /// holding a value that SQL can store.
        /// </summary>
        public void PostProcess()
        {

            DateTime dt = SqlDateTime.MinValue.Value;
            // Uses a fixed en-US culture, so month/day order in the text is read the same way on
            // every machine.
            CultureInfo provider = new CultureInfo("en-US");
            if (!String.IsNullOrEmpty(TimestampStr) && DateTime.TryParse(TimestampStr, provider, DateTimeStyles.None, out dt))
            {
                try
                {
                    // Throws if the parsed date lies outside the SQL date range
                    var sqlTime = new SqlDateTime(dt);
                    TimestampDt = dt;
                    // Month is set to the first day of the timestamp's month and Day to midnight
                    // of its date. For example, 15 Mar at 14:30 gives Month = 1 Mar and Day = 15
                    // Mar at 00:00.
                    Month = new DateTime(dt.Year, dt.Month, 1);
                    Day = new DateTime(dt.Year, dt.Month, dt.Day);
                }
                catch (SqlTypeException)
                {
                    dt = SqlDateTime.MinValue.Value;
                    TimestampDt = dt;
                    Month = new DateTime(dt.Year, dt.Month, 1);
                    Day = new DateTime(dt.Year, dt.Month, dt.Day);
                }
            }
            else
            {
                dt = SqlDateTime.MinValue.Value;
                TimestampDt = dt;
                Month = new DateTime(dt.Year, dt.Month, 1);
                Day = new DateTime(dt.Year, dt.Month, dt.Day);
            }

            // At this point dt is either the accepted parse or the fallback, so this assignment
            // repeats the value set in whichever branch ran.
            TimestampDt = dt;
            // Key concatenates SiteKey and GameId with no separator. For example, SiteKey "S" with
            // GameId 42 gives "S42".
            this.Key = this.SiteKey + this.GameId.ToString();
        }
        #endregion

        /// <summary>
        /// Sorting is reversed, so an earlier timestamp ranks after a later one. When either string
        /// fails to parse, the games compare as equal.
        /// </summary>
        public int CompareTo(Game g)
        {
            DateTime dt;
            DateTime dt1;
            // Parses with the current culture, unlike PostProcess, which uses en-US.
            if(DateTime.TryParse(TimestampStr, out dt) && DateTime.TryParse(g.TimestampStr, out dt1))
            {
                if (dt < dt1)
                    return 1;
                else if (dt > dt1)
                    return -1;
            }

            return 0;
        }

        public bool Equals(Game s)
        {
            if (object.ReferenceEquals(s, null))
            {
                return false;
            }

            // Optimization for a common success case.
            if (object.ReferenceEquals(this, s))
            {
                return true;
            }

            // If run-time types are not exactly the same, return false.
            if (this.GetType() != s.GetType())
            {
                this.UpdateReason = "Type difference";
                return false;
            }

            // A Key mismatch returns false without writing UpdateReason, unlike the checks after
            // it.
            if (Key != s.Key)
            {
                return false;
            }

            if (Site != s.Site)
            {
                this.UpdateReason = "Site difference";
                return false;
            }

            if (TimestampStr != s.TimestampStr)
            {
                this.UpdateReason = "Timestamp difference";
                return false;
            }

            if (GameId != s.GameId)
            {
                this.UpdateReason = "GameID difference";
                return false;
            }

            if (NumberWinners != s.NumberWinners)
            {
                this.UpdateReason = "NW difference";
                return false;
            }

            if (GameType != s.GameType)
            {
                this.UpdateReason = "GameType difference";
                return false;
            }

            if (Board != s.Board)
            {
                this.UpdateReason = "Board difference";
                return false;
            }

            if(IsShowdown != s.IsShowdown)
            {
                this.UpdateReason = "IsShowdown difference";
                return false;
            }

            // The nullable comparisons treat two nulls as equal, and a null against any value as
            // different.
            if (AmtRake != s.AmtRake)
            {
                this.UpdateReason = "AmtRake difference";
                return false;
            }

            if (AmtPot != s.AmtPot)
            {
                this.UpdateReason = "AmtPot difference";
                return false;
            }

            if (MainPot != s.MainPot)
            {
                this.UpdateReason = "MainPot difference";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Navigation objects are cleared and only their key strings are copied. Key, the date
        /// fields derived by PostProcess, and the counters are left as they were.
        /// </summary>
        public void CopyFrom(IDbObject other)
        {
            Game t = other as Game;
            if (t != null)
            {
                this.Site = null;
                // The HandHistory setter ignores null, so it is the next line, which replaces the
                // list itself, that detaches histories.
                this.HandHistory = null;
                this.HandHistories = null;
                this.BuyIn = null;
                this.Level = null;

                this.SiteKey = t.SiteKey;
                this.BuyInKey = t.BuyInKey;
                this.LevelKey = t.LevelKey;
                this.TimestampStr = t.TimestampStr;
                this.GameId = t.GameId;
                this.GameType = t.GameType;
                this.Board = t.Board;
                this.AmtPot = t.AmtPot;
                this.MainPot = t.MainPot;
                this.NumberWinners = t.NumberWinners;
                this.LastModified = t.LastModified;
                this.UpdateReason = t.UpdateReason;
                this.IsShowdown = t.IsShowdown;
                this.AmtRake = t.AmtRake;
            }
        }

        public override int GetHashCode()
        {
            // When Key is empty, the hash falls back to the Site text plus GameId, which is the
            // same value that GetKey builds.
            string key = Key;
            if(string.IsNullOrEmpty(key))
                key = this.Site?.ToString() + this.GameId.ToString();

            using var md5 = MD5.Create();

            // Hashes the UTF-8 bytes of the key with MD5 and reads the first four bytes of the
            // digest as an Int32. As a result, equal keys give the same hash in every process.
            return BitConverter.ToInt32(md5.ComputeHash(Encoding.UTF8.GetBytes(key)), 0);
        }

        public static bool operator ==(Game lhs, Game rhs)
        {
            // Check for null on left side.
            if (object.ReferenceEquals(lhs, null))
            {
                // null == null = true.
                if (object.ReferenceEquals(rhs, null))
                    return true;

                // Only the left side is null.
                else
                    return false;
            }

            // Only the left side has been null-checked. Equals handles a null right side by
            // returning false.
            return lhs.Equals(rhs);
        }

        public static bool operator !=(Game lhs, Game rhs)
        {
            return !(lhs == rhs);
        }
    }
}
