/*
 * Builds a two-card hand from two-character strings and answers pair, suited and offsuit questions
 * about it. Ranks keeps the first character of each string, so a pair leaves only one rank in the
 * set.
 */
using System;
using System.Collections.Generic;

namespace CommonLibStandard
{
    public class HoleCards
    {
        public Card Card1 { get; set; }
        public Card Card2 { get; set; }
        public HashSet<char> Ranks { get; set; } = new HashSet<char>();

        public HoleCards(string card1, string card2)
        {
            if (card1.Length != 2)
            {
                throw new Exception("Card " + card1 + " has Length != 2");
            }

            if (card2.Length != 2)
            {
                throw new Exception("Card " + card2 + " has Length != 2");
            }

            Card1 = new Card(card1);
            Card2 = new Card(card2);
            Ranks.Add(card1[0]);
            Ranks.Add(card2[0]);
        }

        public bool IsPair(char rank)
        {
            return Card1.Rank == rank && Card1.Rank == Card2.Rank;
        }

        public bool IsSuited(char rank1, char rank2)
        {
            // The ranks are compared as a set, so order does not matter. IsSuited('K','A') matches
            // an A and K hand, and IsSuited('7','7') matches a pair of sevens.
            if (new HashSet<char>() { rank1, rank2 }.SetEquals(Ranks))
            {
                return Card1.Suit == Card2.Suit;
            }

            return false;
        }

        public bool IsOffSuit(char rank1, char rank2)
        {
            if (new HashSet<char>() { rank1, rank2 }.SetEquals(Ranks))
            {
                return Card1.Suit != Card2.Suit;
            }

            return false;
        }
    }
}
