/*
 * Holds an ordered list of Hand objects and expands it into every combination of the first two
 * permutation strings of each hand, as space-separated strings. Equality treats the hands as a
 * set, ignoring order and repeats, and the == and != operators route through Equals after handling
 * nulls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CommonLibStandard
{
    public class StartingHands
    {
        public List<Hand> Hands { get; set; } = new List<Hand>();

        public StartingHands()
        { }

        public StartingHands(IEnumerable<Hand> hands)
        {
            Hands.AddRange(hands);
        }

        public StartingHands ReverseHands()
        {
            // Copies the list before reversing, so the original instance keeps its order.
            StartingHands sh = new StartingHands()
            {
                Hands = new List<Hand>(Hands),
            };
            sh.Hands.Reverse();
            return sh;
        }

        public List<string> GetPermutations()
        {
            // One output string per combination; with no hands this is 1, giving a single empty
            // string.
            int poss = (int)Math.Pow(2, Hands.Count);
            List<StringBuilder> sbs = new List<StringBuilder>(poss);
            for(int i=0; i<poss; i++)
            {
                sbs.Add(new StringBuilder());
            }

            for(int i=0; i<Hands.Count; i++)
            {
                for(int j=0; j<poss; j++)
                {
                    string sb = string.Empty;
                    int branch = 0;
                    // Bit i of j picks entry 0 or 1 of hand i; with three hands, j=5 (binary 101)
                    // takes entry 1 of hand 0, entry 0 of hand 1 and entry 1 of hand 2.
                    if(i == 0)
                    {
                        branch = (j % 2);
                    }
                    else
                    {
                        branch = j / (int)Math.Pow(2, i);
                        branch %= 2;
                    }

                    sb = Hands[i].GetPermutations()[branch];
                    sbs[j].Append(sb + " ");
                }
            }

            // Trim drops the space appended after the last hand.
            return sbs.Select(x => x.ToString().Trim()).ToList();
        }

        public override int GetHashCode()
        {
            // A sum over the distinct hands depends on neither order nor duplicates, as Equals.
            return Hands.Distinct().Sum(x => x.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            StartingHands sh = obj as StartingHands;
            if (sh == null)
            {
                return false;
            }

            if (Object.ReferenceEquals(sh, null))
            {
                return false;
            }

            if (Object.ReferenceEquals(this, sh))
            {
                return true;
            }

            if (this.GetType() != sh.GetType())
            {
                return false;
            }

            // Comparing as sets makes a list [A, B, B] equal to [B, A].
            HashSet<Hand> lhs = new HashSet<Hand>(Hands);
            HashSet<Hand> rhs = new HashSet<Hand>(sh.Hands);
            bool setEquals = lhs.SetEquals(rhs);
            if (setEquals)
            {
                return true;
            }

            return false;
        }

        public static bool operator ==(StartingHands lhs, StartingHands rhs)
        {
            // A null left side equals only a null right side; a non-null left side passes a null
            // right side to Equals, which returns false.
            if (((object)lhs) == null)
            {
                if (((object)rhs) == null)
                {
                    return true;
                }
                return false;
            } 
            return lhs.Equals(rhs);
        }

        public static bool operator !=(StartingHands lhs, StartingHands rhs)
        {
            return !(lhs == rhs);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach(Hand hand in Hands)
            {
                sb.Append(hand.ToString() + " ");
            }
            return sb.ToString().Trim();
        }
    }
}
