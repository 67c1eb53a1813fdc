/*
 * Represents a player on a site, identified by a Key built from the player name followed by the
 * site key. PlayerNameDisplay gives "name (site)" and is rebuilt on every read once both
 * PlayerName and SiteKey are non-empty, so a value assigned earlier is replaced. Equality requires
 * matching Key and PlayerName, the hash is an MD5 of Key, and ordering is by PlayerName alone.
 * CopyFrom takes the name, site key and display text from another player, but not its Key.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;

namespace CommonLibStandard
{
    /// <summary>
    /// The converter is used when a Player is built from or turned into another type through
    /// component-model type conversion.
    /// </summary>
    [TypeConverter(typeof(PlayerConverter))]
    public class Player : IDbObject, IEquatable<Player>, IComparable<Player>
    {
        public string Key{ get; set; }

        public string PlayerName { get; set; }

        public virtual Site Site {get; set;}
        public string SiteKey { get; set; }

        private string _playerNameDisplay = string.Empty;
        /// <summary>
        /// When either PlayerName or SiteKey is empty, the last stored value is returned unchanged,
        /// which may be an empty string.
        /// </summary>
        public string PlayerNameDisplay
        {
            get
            {
                if (!string.IsNullOrEmpty(PlayerName) && !string.IsNullOrEmpty(SiteKey))
                    _playerNameDisplay = PlayerName + " (" + SiteKey + ")";

                return _playerNameDisplay;
            }
            set { _playerNameDisplay = value; }
        }

        /// <summary>
        /// The Key has no separator. For example, "p1" with "S" gives Key "p1S" and display "p1
        /// (S)". If only one argument is empty, the display still uses the pattern, as in "p1 ()".
        /// </summary>
        public Player(string player_name, string siteKey) : this()
        {
            PlayerName = player_name;
            SiteKey = siteKey;
            Site = new Site(siteKey);
            Key = PlayerName + SiteKey;
            if (string.IsNullOrEmpty(player_name) && string.IsNullOrEmpty(siteKey))
                PlayerNameDisplay = String.Empty;
            else
                PlayerNameDisplay = player_name + " (" + siteKey + ")";
        }

        /// <summary>
        /// Sets only the Key. Name, site and display stay unset until they are assigned or copied.
        /// </summary>
        public Player(string playerKey) : this()
        {
            this.Key = playerKey;
        }

        public Player()
        {
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Player);
        }

        public bool Equals(Player p)
        {
            // If parameter is null, return false.
            if (object.ReferenceEquals(p, null))
            {
                return false;
            }

            // Optimization for a common success case.
            if (object.ReferenceEquals(this, p))
            {
                return true;
            }

            // If run-time types are not exactly the same, return false.
            if (this.GetType() != p.GetType())
            {
                return false;
            }

            // Key and PlayerName must both match, and Site, SiteKey and the display text are not
            // compared.
            if(this.Key != p.Key)
            {
                return false;
            }

            if (this.PlayerName != p.PlayerName)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clears the Site object so that only SiteKey links this player to a site. Key is not
        /// copied. Objects that are not Player are ignored.
        /// </summary>
        public void CopyFrom(IDbObject other)
        {
            Player t = other as Player;
            if (t != null)
            {
                this.Site = null;
                this.PlayerName = t.PlayerName;
                this.SiteKey = t.SiteKey;
                this.PlayerNameDisplay = t.PlayerNameDisplay;
            }
        }

        /// <summary>
        /// A null Key hashes to 0. Otherwise the hash is the first four bytes of the MD5 of the
        /// Key's UTF-8 bytes, so equal players share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            string key = Key;
            if (key == null)
                return 0;

            using var md5 = MD5.Create();

            return BitConverter.ToInt32(md5.ComputeHash(Encoding.UTF8.GetBytes(key)), 0);
        }

        public static bool operator ==(Player lhs, Player rhs)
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

            // The right side may be null here, and Equals returns false for it.
            return lhs.Equals(rhs);
        }

        public static bool operator !=(Player lhs, Player rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Ordering uses a culture-sensitive string comparison of PlayerName alone, and this
        /// instance's PlayerName must be non-null. Two players with the same name on different
        /// sites compare as 0.
        /// </summary>
        public int CompareTo(Player p)
        {
            return this.PlayerName.CompareTo(p.PlayerName);
        }
    }   

}
