/*
 * Models a two-card hand as integer card indexes, shown as two-character names from the same table
 * layout that Flop uses. Two hands are equal when they hold the same set of indexes, whatever the
 * order. The hash multiplies the indexes, so reordered hands hash alike. GetPermutations returns
 * both orderings of the hand as text, for matching against strings that may list the cards either
 * way round.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CommonLibStandard
{
    public class Hand
    {
        #region Properties
        public List<int> Cards { get; set; } = new List<int>();
        #endregion

        #region Constructors
        public Hand()
        {
        }

        /// <summary>
        /// Keeps the argument order. For example, Hand(52, 1) prints as "As 2h".
        /// </summary>
        public Hand(int card1, int card2)
        {
            Cards.Add(card1);
            Cards.Add(card2);
        }
        #endregion

        /// <summary>
        /// Reverses a fresh copy of the list, so the source hand's order is untouched.
        /// </summary>
        public Hand ReverseCards()
        {
            Hand reverseHand = new Hand();
            reverseHand.Cards = new List<int>(this.Cards);
            reverseHand.Cards.Reverse();
            return reverseHand;
        }

        /// <summary>
        /// For two cards, the stored order and its reverse cover every ordering. For example, cards
        /// 1 and 52 yield "2h As" and "As 2h".
        /// </summary>
        public List<string> GetPermutations()
        {
            List<string> permutations = new List<string>() { this.ToString() };
            Hand reverseHand = ReverseCards();
            permutations.Add(reverseHand.ToString());
            return permutations;
        }

        #region IComparer
        public override int GetHashCode()
        {
            // The product starts at 1 and is independent of order. For example, 1*52 = 52 for
            // either ordering, and an empty hand hashes to 1.
            return this.Cards.Aggregate(1, (x, y) => x * y);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Hand p))
            {
                return false;
            }

            if (object.ReferenceEquals(p, null))
                return false;

            if (object.ReferenceEquals(this, p))
                return true;

            // If run-time types are not exactly the same, return false.
            if (this.GetType() != p.GetType())
                return false;

            // The set comparison ignores order and repeated indexes, and a subclass instance never
            // matches because of the type check above.
            HashSet<int> a = new HashSet<int>(this.Cards);
            HashSet<int> b = new HashSet<int>(p.Cards);
            if (a.SetEquals(b))
            {
                return true;
            }

            return false;
        }

        public static bool operator ==(Hand lhs, Hand rhs)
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
            // The right operand may still be null here, and Equals returns false in that case.
            return lhs.Equals(rhs);
        }

        public static bool operator !=(Hand lhs, Hand rhs)
        {
            return !(lhs == rhs);
        }
        #endregion

        /// <summary>
        /// Slot 0 is "xx". Slots 1 to 52 step through ranks 2 to A, with four suits per rank
        /// ordered h, d, c, s.
        /// </summary>
        private static readonly string[] _handLookup = { "xx", "2h", "2d", "2c", "2s",
                "3h", "3d", "3c", "3s",
                "4h", "4d", "4c", "4s",
                "5h", "5d", "5c", "5s",
                "6h", "6d", "6c", "6s",
                "7h", "7d", "7c", "7s",
                "8h", "8d", "8c", "8s",
                "9h", "9d", "9c", "9s",
                "Th", "Td", "Tc", "Ts",
                "Jh", "Jd", "Jc", "Js",
                "Qh", "Qd", "Qc", "Qs",
                "Kh", "Kd", "Kc", "Ks",
                "Ah", "Ad", "Ac", "As" };

        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            foreach (int aCard in this.Cards)
                str.Append(_handLookup[aCard] + " ");

            return str.ToString().Trim();
        }
    }
}
