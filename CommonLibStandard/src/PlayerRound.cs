/*
 * Holds one player's figures for one betting round of a game as a row the repository stores. A row
 * is made from its PlayerGame, whose Key plus the round number becomes the row's Key. CopyFrom
 * later overwrites the stored values from another PlayerRound but keeps Key. Equality compares Key
 * and every copied value, while the hash comes from Key alone, so rows that are equal always hash
 * alike.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;

namespace CommonLibStandard
{
    public class PlayerRound : IDbObject, IEquatable<PlayerRound>
    {
        /// <summary>
        /// Leaves every reference property null, and Key must be set before GetHashCode is called.
        /// </summary>
        public PlayerRound()
        {
        }

        /// <summary>
        /// round is the index of the betting round, 0 for pre-flop to 3 for the river as in
        /// eGameRound. pg must not be null: Round and PlayerGame are already set when pg.Key is
        /// read.
        /// </summary>
        public PlayerRound(PlayerGame pg, int round)
        {
            Round = round;
            PlayerGame = pg;
            PlayerGameKey = pg.Key;
            // The key is the game key, an underscore and the round number, so a PlayerGame keyed
            // "abc" gives "abc_0" for pre-flop and "abc_3" for the river, one key per round of a
            // game.
            Key = pg.Key + "_" + round.ToString();
        }

        ///
        /// PlayerRound fields
        ///

        public string Key { get; set; }

        public string PlayerGameKey { get; set; }

        public PlayerGame PlayerGame { get; set; }

        public int GoodBet { get; set; }

        public int BadBet { get; set; }

        /// <summary>
        /// BoardsEvaluated is neither copied by CopyFrom nor compared by Equals.
        /// </summary>
        public ulong BoardsEvaluated { get; set; }

        // PlayerRound aspects
        public int Round { get; set; }

        // Round of betting

        public float AmtVPIP { get; set; }

        public float AvailablePot { get; set; }

        // Money in pot at start of the round being played
        public float ExWp { get; set; }

        public float ExEq { get; set; }

        public float PotOdds { get; set; }

        public float ExpectedValue { get; set; }

        public int Favorite { get; set; }

        //  1 - own cards, 0 - opponent's cards
        public int HandRank { get; set; }

        public float EXNBW { get; set; }

        public void CopyFrom(IDbObject other)
        {
            // Anything that is not a PlayerRound, or null, leaves otherRound null, and the next
            // assignment throws NullReferenceException. Key is not copied.
            var otherRound = other as PlayerRound;
            // The navigation is cleared rather than taken from other, so after a copy only
            // PlayerGameKey links this row to its game.
            PlayerGame = null;
            PlayerGameKey = otherRound.PlayerGameKey;
            GoodBet = otherRound.GoodBet;
            BadBet = otherRound.BadBet;
            Round = otherRound.Round;
            AmtVPIP = otherRound.AmtVPIP;
            AvailablePot = otherRound.AvailablePot;
            ExWp = otherRound.ExWp;
            ExEq = otherRound.ExEq;
            PotOdds = otherRound.PotOdds;
            ExpectedValue = otherRound.ExpectedValue;
            Favorite = otherRound.Favorite;
            HandRank = otherRound.HandRank;
            EXNBW = otherRound.EXNBW;
        }

        #region IEquatable<PlayerRound> Members

        public override bool Equals(object obj)
        {
            return this.Equals(obj as PlayerRound);
        }

        /// <summary>
        /// Compares Key, PlayerGameKey and each counter and float exactly, one field after another,
        /// and returns at the first difference. The PlayerGame reference itself is not compared.
        /// </summary>
        public bool Equals(PlayerRound s)
        {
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
                return (false);
            }

            if (this.Key != s.Key)
            {
                return (false);
            }

            if (this.PlayerGameKey != s.PlayerGameKey)
            {
                return (false);
            }

            if (this.GoodBet != s.GoodBet)
            {
                return (false);
            }

            if (this.BadBet != s.BadBet)
            {
                return (false);
            }

            if (this.Round != s.Round)
            {
                return (false);
            }

            if (this.AmtVPIP != s.AmtVPIP)
            {
                return (false);
            }

            if (this.AvailablePot != s.AvailablePot)
            {
                return (false);
            }

            if (this.ExWp != s.ExWp)
            {
                return (false);
            }

            if (this.ExEq != s.ExEq)
            {
                return (false);
            }

            if (this.PotOdds != s.PotOdds)
            {
                return (false);
            }

            if (this.ExpectedValue != s.ExpectedValue)
            {
                return (false);
            }

            if (this.Favorite != s.Favorite)
            {
                return (false);
            }

            if (this.HandRank != s.HandRank)
            {
                return (false);
            }

            if (this.EXNBW != s.EXNBW)
            {
                return (false);
            }
            return (true);
        }

        #endregion IEquatable<PlayerRound> Members

        /// <summary>
        /// Hashes only Key: its UTF-8 bytes go through MD5 and the first four of the 16 digest
        /// bytes become the int. Equal rows share a Key, so they always get the same hash. A null
        /// Key makes Encoding.GetBytes throw ArgumentNullException.
        /// </summary>
        public override int GetHashCode()
        {
            string key = Key;

            return BitConverter.ToInt32(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(key)), 0);
        }

        /// <summary>
        /// The casts to object compare references, so the null checks do not call this operator
        /// again. Two nulls are equal, a null left side against an object is not, and otherwise
        /// Equals decides.
        /// </summary>
        public static bool operator ==(PlayerRound lhs, PlayerRound rhs)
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

        /// <summary>
        /// Defined through ==, so the two operators always give opposite answers.
        /// </summary>
        public static bool operator !=(PlayerRound lhs, PlayerRound rhs)
        {
            return (!(lhs == rhs));
        }
    }
}
