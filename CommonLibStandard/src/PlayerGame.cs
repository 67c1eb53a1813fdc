/*
 * Holds one player's record for one game: keys, showdown and exclusion state, float statistics and
 * per-round records, and takes part in persistence through IDbObject. The full constructor derives
 * the keys and the month and day buckets from the Game and Player it is given, and creates four
 * PlayerRound entries. DetermineExclude reads the linked Game and this player's showdown flag to
 * set Exclude and ExcludeReason. Equals compares a fixed set of stored fields, with a tolerance
 * for most floats, and writes the first mismatch to UpdateReason. CopyFrom copies most of those
 * fields, plus GameKey and PlayerKey, onto an existing instance, and CompareTo orders records
 * newest game first.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;

namespace CommonLibStandard
{
    public class PlayerGame : IDbObject, IEquatable<PlayerGame>, IComparable<PlayerGame>
    {
        /// <summary>
        /// Largest difference at which two float statistics still count as equal in Equals: 1.005
        /// and 1.0 match, while 1.02 and 1.0 do not.
        /// </summary>
        public const float TOLERANCE = 0.01f;

        /// <summary>
        /// The full constructor sets this to player name, site key and game id joined with no
        /// separator. Equals treats records with different keys as unequal, and GetHashCode hashes
        /// it.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// The first day of the month of the game's timestamp, at midnight, set by the full
        /// constructor.
        /// </summary>
        public DateTime Month { get; set; }

        public DateTime Day { get; set; }

        public float Var { get; set; }

        public float Won { get; set; }

        public float NBW { get; set; }

        public float EXNBW { get; set; }

        public float Bb { get; set; }

        public float So { get; set; }

        public float BbO { get; set; }

        public float SoO { get; set; }

        public float BbOw { get; set; }

        public float SoOw { get; set; }

        public float BbCw { get; set; }

        public float SoCw { get; set; }

        public float BbF { get; set; }

        public float SoF { get; set; }

        public short Ribha { get; set; }

        public short Ribhb { get; set; }

        public float ExWp { get; set; }

        public float ExEq { get; set; }

        /// <summary>
        /// The getter joins holeCards with single spaces and the setter splits on single spaces, so
        /// "Ah Kd" becomes ["Ah", "Kd"] and back. An empty string yields one empty entry, which
        /// joins back to "". A null value throws when Split is called on it.
        /// </summary>
        public string HoleCards
        {
            get
            {
                return (string.Join(" ", holeCards.ToArray()));
            }
            set
            {
                holeCards = new List<string>(value.Split(new char[] { ' ' }));
            }
        }

        /// <summary>
        /// Public, so callers can edit the cards directly; HoleCards always reflects the current
        /// contents of this list.
        /// </summary>
        public List<string> holeCards = new List<string>();
        public DateTime LastModified { get; set; }
        /// <summary>
        /// Equals writes the name of the first mismatching field here, e.g. "Won difference". The
        /// full constructor starts it empty.
        /// </summary>
        public string UpdateReason { get; set; }
        public float SHS { get; set; }

        public float pending_chips;

        public float? amount_collected;

        public float? amount_won;        // amount won, or won if winner

        public float? amount_lost;

        public int m_player_id;

        public int m_site_id;

        /// <summary>
        /// DetermineExclude sets 1 with a reason or 0 with an empty reason.
        /// </summary>
        public short Exclude { get; set; }

        public string ExcludeReason { get; set; }

        // HU, 6-Max, Hyper-6, FR9, FR, RunItThreeTimesHU, SixPlusHoldemHyperTurbo

        public string GameKey { get; set; }

        public virtual Game Game { get; set; }

        public string SiteKey { get; set; }

        public string GameType { get; set; }

        public string BuyInDescription { get; set; }

        public string LevelDescription { get; set; }

        public int NumberAtShowdown { get; set; }        //Number of players at showdown

        public int NumberAtFlop { get; set; }            //Number of players seeing the flop

        public float? TotalBuyIn { get; set; }           //total amount of buyin (rake, reg. fee)

        public bool mucked_cards;                        //Player cards not shown

        public float amt_before;

        public float amt_blind;

        public float amt_ante;

        public int is_this_me;

        public int folded;

        public int sittingOut;

        public int allin;

        public bool IsShowdown { get; set; }             //Player went to showdown

        public string PlayerKey { get; set; }

        public virtual Player Player { get; set; }

        //Table Seating Position
        public int Seat { get; set; }

        public int stop_updates;

        public float chip_count;

        public int cannot_be_bad_beat_flag;

        public uint cannot_be_suckout_flag;

        public int headsup_flag;

        public int pf_allin_flag;

        public float expected_win_percentage;

        public float expected_equity;

        public float opponent_expected_equity;

        public float available_chips;

        public int bad_beat_draws;

        public int suckout_draws;

        public float? AvailablePot { get; set; }         //Pot available, total pot less walk

        public int number_bad_bets;

        public int number_good_bets;

        public int good_bet_by_player;

        public int bad_bet_by_player;

        public int good_bet_by_opponent;

        public int bad_bet_by_opponent;

        /// <summary>
        /// Chains to the two-argument constructor first, so the keys, dates and rounds are set
        /// before Seat and chip_count.
        /// </summary>
        public PlayerGame(Game g, Player p, int seat, float chip_count) : this(g, p)
        {
            this.Seat = seat;
            this.chip_count = chip_count;
        }

        public static EqualityComparer<PlayerGame> Comparer { get; }
            = new PlayerGameComparer();

        public List<int> inPots = new List<int>();

        public bool processable = false;

        /// <summary>
        /// The no-arg constructor keeps this empty list; the full constructor replaces it with four
        /// rounds.
        /// </summary>
        public virtual List<PlayerRound> PlayerRounds { get; set; } = new List<PlayerRound>();

        public PlayerGame(Game g, Player p)
        {
            Player = p;

            PlayerKey = p.Key;

            Game = g;

            GameKey = g.Key;

            LastModified = DateTime.Now;

            UpdateReason = string.Empty;

            // For player name "p1", site key "S" and game id 42, Key is "p1S42".
            Key = Player.PlayerName + Player.SiteKey + g.GameId.ToString();
            // Overwrites the p.Key value assigned above, so PlayerKey ends up as player name plus
            // site key.
            PlayerKey = p.PlayerName + p.SiteKey;
            // A timestamp on the 15th at 14:30 gives Month as the 1st of that month and Day as the
            // 15th, both at midnight.
            Month = new DateTime(g.TimestampDt.Year, g.TimestampDt.Month, 1);
            Day = new DateTime(g.TimestampDt.Year, g.TimestampDt.Month, g.TimestampDt.Day);
            // One round for each index 0 to 3, each holding a back-reference to this record.
            PlayerRounds = new List<PlayerRound>()
            {
                new PlayerRound(this,0),
                new PlayerRound(this,1),
                new PlayerRound(this,2),
                new PlayerRound(this,3)
            };
        }

        // No-arg constructor for loading.

        public PlayerGame()
        {
        }

        /// <summary>
        /// Needs Game and Player set; the no-arg constructor and CopyFrom leave them null. The
        /// checks run game-wide first, then for this player, then for card visibility. The first
        /// one that fails sets the reason.
        /// </summary>
        public void DetermineExclude()
        {
            if (Game.NumberAtShowdown == 0)
            {
                Exclude = 1;
                ExcludeReason = "Not a showdown";
                return;
            }

            if (!IsShowdown)
            {
                Exclude = 1;
                ExcludeReason = "Not a showdown involving " + Player.PlayerName;
                return;
            }

            // A showdown happened and this player was in it, but fewer than two players have
            // usable cards.
            if (Game.NumberProcessablePlayers < 2)
            {
                Exclude = 1;
                ExcludeReason = "Unknown showdown player cards (mucked)";
                return;
            }

            Exclude = 0;
            ExcludeReason = string.Empty;
        }

        /// <summary>
        /// Encodes the message as UTF-16 bytes, converts those bytes to ASCII and decodes the
        /// result. Through the replacement fallbacks, each character outside ASCII comes back as
        /// '?', so "é" becomes "?".
        /// </summary>
        private string ConvertEncoding(string Message)
        {
            System.Text.Encoding Ascii = System.Text.Encoding.Unicode;

            System.Text.Encoding Unicode = System.Text.Encoding.GetEncoding("ASCII",
            new System.Text.EncoderReplacementFallback(),
            new System.Text.DecoderReplacementFallback("?"));

            byte[] Unicodebytes = Ascii.GetBytes(Message);

            byte[] Asciibytes = System.Text.Encoding.Convert(Ascii, Unicode, Unicodebytes);
            return Unicode.GetString(Asciibytes);
        }

        public string GetKey()
        {
            return Key;
        }

        /// <summary>
        /// Site followed by player name, with no game id. Every game of one player at one site
        /// shares this key, unlike Key.
        /// </summary>
        public string GetCumulativeStatsKey()
        {
            return (string.Format("{0}{1}", Game.Site, Player.PlayerName));
        }

        public override bool Equals(object obj)
        {
            // A non-PlayerGame argument becomes null through 'as', so the result is false.
            return this.Equals(obj as PlayerGame);
        }

        public bool Equals(PlayerGame s)
        {
            // This goes through the overloaded ==. For a non-null s, that operator calls
            // s.Equals(null), which reaches here with null and returns false.
            if (s == null)
            {
                return (false);
            }

            //Optimization for a common success case.
            if (Object.ReferenceEquals(this, s))
            {
                return (true);
            }

            // Intsead of throwing ArgumentException, just return false
            if (this.GetType() != s.GetType())
            {
                UpdateReason = "Type difference";
                return (false);
            }

            // Returns without setting UpdateReason, so any reason from an earlier comparison is
            // left in place.
            if (this.Key != s.Key)
            {
                return (false);
            }

            // Compared as joined strings, so order and spacing matter: "Ah Kd" and "Kd Ah" differ.
            if (this.HoleCards != s.HoleCards)
            {
                UpdateReason = "Hole card difference";
                return false;
            }

            // SHS and Won, unlike the later floats, must match exactly, with no TOLERANCE.
            if (this.SHS != s.SHS)
            {
                UpdateReason = "SHS difference";
                return false;
            }

            if (this.Won != s.Won)
            {
                UpdateReason = "Won difference";
                return false;
            }

            if (Math.Abs(this.Var - s.Var) > TOLERANCE)
            {
                UpdateReason = "VAR difference";
                return false;
            }

            if (Math.Abs(this.ExWp - s.ExWp) > TOLERANCE)
            {
                UpdateReason = "ExWp difference";
                return false;
            }

            if (Math.Abs(this.ExEq - s.ExEq) > TOLERANCE)
            {
                UpdateReason = "ExEq difference";
                return false;
            }

            if (Math.Abs(this.Bb - s.Bb) > TOLERANCE)
            {
                UpdateReason = "BB difference";
                return false;
            }

            if (Math.Abs(this.BbO - s.BbO) > TOLERANCE)
            {
                UpdateReason = "BBO difference";
                return false;
            }

            if (Math.Abs(this.So - s.So) > TOLERANCE)
            {
                UpdateReason = "SO difference";
                return false;
            }

            if (Math.Abs(this.SoO - s.SoO) > TOLERANCE)
            {
                UpdateReason = "SOO difference";
                return false;
            }

            if (Math.Abs(this.BbOw - s.BbOw) > TOLERANCE)
            {
                UpdateReason = "BB_OW difference";
                return false;
            }

            if (Math.Abs(this.SoOw - s.SoOw) > TOLERANCE)
            {
                UpdateReason = "SO_OW difference";
                return false;
            }

            if (Math.Abs(this.BbCw - s.BbCw) > TOLERANCE)
            {
                UpdateReason = "BB_CW difference";
                return false;
            }

            if (Math.Abs(this.SoCw - s.SoCw) > TOLERANCE)
            {
                UpdateReason = "SO_CW difference";
                return false;
            }

            if (Math.Abs(this.BbF - s.BbF) > TOLERANCE)
            {
                UpdateReason = "BB_F difference";
                return false;
            }

            if (Math.Abs(this.SoF - s.SoF) > TOLERANCE)
            {
                UpdateReason = "SO_F difference";
                return false;
            }

            if (Math.Abs(this.NBW - s.NBW) > TOLERANCE)
            {
                UpdateReason = "NBW difference";
                return false;
            }

            if (Math.Abs(this.EXNBW - s.EXNBW) > TOLERANCE)
            {
                UpdateReason = "EXNBW difference";
                return false;
            }
            if (this.Ribha != s.Ribha)
            {
                UpdateReason = "RIBHA difference";
                return false;
            }

            if (this.Ribhb != s.Ribhb)
            {
                UpdateReason = "RIBHB difference";
                return false;
            }

            // A null TotalBuyIn counts as 0 here, so null and 0 compare equal.
            if (Math.Abs(this.TotalBuyIn.GetValueOrDefault() - s.TotalBuyIn.GetValueOrDefault()) > TOLERANCE)
            {
                UpdateReason = "BuyInAmount difference";
                return false;
            }

            if (this.IsShowdown != s.IsShowdown)
            {
                UpdateReason = "IsShowdown difference";
                return false;
            }

            if (this.ExcludeReason != s.ExcludeReason)
            {
                UpdateReason = "ExcludeReason difference";
                return false;
            }

            if (this.SiteKey != s.SiteKey)
            {
                UpdateReason = "SiteKey difference";
                return false;
            }

            if (this.GameType != s.GameType)
            {
                UpdateReason = "GameType difference";
                return false;
            }

            if (this.BuyInDescription != s.BuyInDescription)
            {
                UpdateReason = "BuyInDescription difference";
                return false;
            }

            if (this.LevelDescription != s.LevelDescription)
            {
                UpdateReason = "LevelDescription difference";
                return false;
            }

            if (this.NumberAtShowdown != s.NumberAtShowdown)
            {
                UpdateReason = "NumberAtShowdown difference";
                return false;
            }

            if (this.NumberAtFlop != s.NumberAtFlop)
            {
                UpdateReason = "NumberAtFlop difference";
                return false;
            }

            // The HasValue test makes null and 0 differ, unlike TotalBuyIn above.
            if (this.AvailablePot.GetValueOrDefault() != s.AvailablePot.GetValueOrDefault()
                || this.AvailablePot.HasValue != s.AvailablePot.HasValue)
            {
                UpdateReason = "AvailablePot difference";
                return false;
            }

            // Seat, chip_count, Exclude, LastModified, PlayerRounds and the public fields are not
            // compared, so records differing only in those are still equal.
            return (true);
        }

        /// <summary>
        /// Does nothing unless other is a PlayerGame. Key, Month, Day, Seat and the public fields
        /// are left unchanged.
        /// </summary>
        public void CopyFrom(IDbObject other)
        {
            if (other is PlayerGame pg)
            {
                // After a copy, Game and Player must be set again before DetermineExclude,
                // GetCumulativeStatsKey or CompareTo are called, or before GetHashCode when Key is
                // empty.
                this.Game = null;
                this.Player = null;
                if (pg.PlayerRounds.Count == 0)
                {
                    PlayerRounds.Clear();
                }
                else
                {
                    // Copies round by round into existing entries, so this list must hold at least
                    // as many rounds as pg's. Null entries here are skipped.
                    for (int index = 0; index < pg.PlayerRounds.Count; index++)
                    {
                        PlayerRounds[index]?.CopyFrom(pg.PlayerRounds[index]);
                    }
                }
                GameKey = pg.GameKey;
                PlayerKey = pg.PlayerKey;
                Won = pg.Won;
                Bb = pg.Bb;
                So = pg.So;
                BbO = pg.BbO;
                SoO = pg.SoO;
                BbOw = pg.BbOw;
                SoOw = pg.SoOw;
                BbCw = pg.BbCw;
                SoCw = pg.SoCw;
                BbF = pg.BbF;
                SoF = pg.SoF;
                Ribha = pg.Ribha;
                Ribhb = pg.Ribhb;
                ExWp = pg.ExWp;
                ExEq = pg.ExEq;
                NBW = pg.NBW;
                EXNBW = pg.EXNBW;
                // Goes through the property, so this instance builds its own list instead of
                // sharing pg's.
                HoleCards = pg.HoleCards;
                LastModified = pg.LastModified;
                Var = pg.Var;
                TotalBuyIn = pg.TotalBuyIn;
                Exclude = pg.Exclude;
                UpdateReason = pg.UpdateReason;
                IsShowdown = pg.IsShowdown;
                ExcludeReason = pg.ExcludeReason;
                SiteKey = pg.SiteKey;
                GameType = pg.GameType;
                BuyInDescription = pg.BuyInDescription;
                LevelDescription = pg.LevelDescription;
                NumberAtShowdown = pg.NumberAtShowdown;
                NumberAtFlop = pg.NumberAtFlop;
                AvailablePot = pg.AvailablePot;
                SHS = pg.SHS;
            }
        }

        public override int GetHashCode()
        {
            string key = Key;
            if ((string.IsNullOrEmpty(key)))
            {
                key = Game.Site + Game.GameId.ToString() + Player.PlayerName;
            }

            // Hashes the UTF-8 key with MD5 and reads the first four bytes of the digest as an
            // Int32. The same key always gives the same hash, consistent with Equals requiring
            // equal Keys.
            return BitConverter.ToInt32(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(key)), 0);
        }

        /// <summary>
        /// The casts to object make these null tests reference comparisons instead of calls back
        /// into this operator.
        /// </summary>
        public static bool operator ==(PlayerGame lhs, PlayerGame rhs)
        {
            // Check for null on left side.
            if ((object)lhs == null)
            {
                if ((object)rhs == null)
                {
                    // null == null = true.
                    return (true);
                }

                // Only the left side is null.
                return (false);
            }
            // Equals handles case of null on right side.
            return (lhs.Equals(rhs));
        }

        public static bool operator !=(PlayerGame lhs, PlayerGame rhs)
        {
            return (!(lhs == rhs));
        }

        /// <summary>
        /// Returns 1 when this game's timestamp is earlier, so ascending sorts put the newest game
        /// first. For example, 09:00 against 10:00 gives 1. Equal timestamps, or a timestamp that
        /// fails to parse, give 0. Needs pg and both Games to be non-null.
        /// </summary>
        public int CompareTo(PlayerGame pg)
        {
            // Using a DateTime would be better, this is slower
            if (DateTime.TryParse(this.Game.TimestampStr, out var left) && DateTime.TryParse(pg.Game.TimestampStr, out var right))
            {
                if (left < right)
                {
                    return 1;
                }

                if (left > right)
                {
                    return -1;
                }
            }

            return 0;
        }
    }
}
