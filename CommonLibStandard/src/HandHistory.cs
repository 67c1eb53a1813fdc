/*
 * Stores the raw text of one hand history together with the file name, hash and source it came
 * from, and links it to its Game by GameKey. The Game-based constructor derives the Key from the
 * game's Key and Source, and takes the text from the StringBuilder of the game's first attached
 * history. Equality compares every stored string field, and the hash is an MD5 of Key alone, so
 * equal histories share a hash. CopyFrom moves the content fields from another history without
 * touching its Key.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace CommonLibStandard
{
    public class HandHistory : IDbObject, IEquatable<HandHistory>
    {
        /// <summary>
        /// A single shared comparer instance is exposed for collections that take an
        /// EqualityComparer.
        /// </summary>
        public static EqualityComparer<HandHistory> Comparer { get; } = new HandHistoryComparer();
        public string Key { get; set; }
        public string Hh { get; set; }

        /// <summary>
        /// Buffer that accumulates history text. The Game-based constructor reads it and stores the
        /// result in Hh.
        /// </summary>
        public StringBuilder SB;

        public string FileName { get; set; }
        public string FileHash { get; set; }
        public string Source { get; set; }

        public string GameKey { get; set; }

        public virtual Game Game { get; set; }

        public HandHistory()
        {

        }

        /// <summary>
        /// game.HandHistory must already be set, because its buffer is read. A missing buffer is
        /// created empty, so Hh becomes "" instead of failing.
        /// </summary>
        public HandHistory(Game game) : this()
        {
            // A null Source adds nothing. For example, game Key "S42" with Source null gives
            // "S42".
            this.Key = game.Key + (game.Source ?? string.Empty);
            this.Game = game;
            this.GameKey = game.Key;

            if(game.HandHistory.SB == null)
                game.HandHistory.SB = new StringBuilder();

            // Each single quote becomes a space. For example, "it's" is stored as "it s".
            this.Hh = game.HandHistory.SB.ToString().Replace('\'', ' ');
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as HandHistory);
        }

        public bool Equals(HandHistory hh)
        {
            // If parameter is null, return false.
            if (object.ReferenceEquals(hh, null))
            {
                return false;
            }

            if (object.ReferenceEquals(this, hh))
            {
                return true;
            }

            // If run-time types are not exactly the same, return false.
            if (this.GetType() != hh.GetType())
            {
                return false;
            }

            // The comparison covers only the string fields. The SB buffer and the Game reference
            // are not compared.
            if(this.Key != hh.Key)
            { 
                return false;
            }

            if (this.Hh != hh.Hh)
            {
                return false;
            }

            if (this.FileName != hh.FileName)
            {
                return false;
            }

            if (this.FileHash != hh.FileHash)
            {
                return false;
            }

            if (this.Source != hh.Source)
            {
                return false;
            }

            if (this.GameKey != hh.GameKey)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null Key hashes to 0. Otherwise the hash is the first four bytes of the MD5 of the
        /// Key's UTF-8 bytes.
        /// </summary>
        public override int GetHashCode()
        {
            string key = this.Key;
            if (key == null)
                return 0;

            using var md5 = MD5.Create();

            return BitConverter.ToInt32(md5.ComputeHash(Encoding.UTF8.GetBytes(key)), 0);
        }

        public static bool operator ==(HandHistory lhs, HandHistory rhs)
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

            // Reached only with a non-null left side. Equals returns false when the right side is
            // null.
            return lhs.Equals(rhs);
        }

        public static bool operator !=(HandHistory lhs, HandHistory rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Key is not copied, so this object keeps its identity and takes only the other object's
        /// content. Objects that are not HandHistory are ignored.
        /// </summary>
        public void CopyFrom(IDbObject other)
        {
            HandHistory t = other as HandHistory;
            if (t != null)
            {
                this.Hh = t.Hh;
                this.FileName = t.FileName;
                this.FileHash = t.FileHash;
                this.Source = t.Source;
                this.GameKey = t.GameKey;
            }
        }
    }
}
