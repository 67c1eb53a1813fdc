/*
 * Computes exact hold'em odds for two or more players by turning the cards into 64-bit masks,
 * enumerating every way to finish the board from the cards nobody holds, and scoring each player's
 * seven cards on each board. A card is the bit at suit * 16 + rank, so each suit's 13 ranks sit in
 * a 16-bit lane of their own. Evaluate packs the hand category and its deciding ranks into one
 * int, so players are compared with plain integer comparison. CalculatePlayerOdds tallies outright
 * wins and tie-split equity over all boards, then turns the tallies into percentages.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PokerEvalStandard
{
    /// <summary>
    /// One player's odds: the percentage of boards won outright, the equity percentage with ties
    /// split, and how many boards were evaluated.
    /// </summary>
    public class PlayerOdds
    {
        public float expected_win_percentage;
        public float expected_equity;
        public ulong boards_evaluated;
    }

    /// <summary>
    /// Heads-up pre-flop probabilities, looked up by hand string.
    /// </summary>
    public class ProbabilitiesHU
    {
    }

    /// <summary>
    /// Exact hold'em odds by enumerating every completion of the board from the remaining deck.
    /// </summary>
    public class PokerEvalStandard
    {
        /// <summary>
        /// A character's index in Ranks is its rank number and its index in Suits is its suit
        /// number, so "Ah" parses to 12 and "2s" to 48.
        /// </summary>
        private const string Ranks = "23456789TJQKA";
        private const string Suits = "hdcs";

        /// <summary>
        /// cards holds the players' hole cards in pairs, then "--" and the known board; count is
        /// the number of tokens to read, the separator included. Writes one entry per player, in
        /// order, into result.
        /// </summary>
        public void CalculatePlayerOdds(string cards, int count, PlayerOdds[] result)
        {
            // Only the first count tokens are read, and repeated spaces make no empty tokens.
            string[] tokens = cards.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Take(count).ToArray();
            int separator = Array.IndexOf(tokens, "--");
            string[] holeTokens = separator < 0 ? tokens : tokens.Take(separator).ToArray();
            int[] board = separator < 0 ? new int[0] : tokens.Skip(separator + 1).Select(ParseCard).ToArray();
            // Integer division drops an unpaired last hole card; with no "--" every token is taken
            // as a hole card.
            int players = holeTokens.Length / 2;
            if (players < 2 || board.Length > 5)
                throw new ArgumentException("Need at least two players and at most five board cards: " + cards);

            ulong known = 0;
            ulong[] hands = new ulong[players];
            for (int p = 0; p < players; p++)
                hands[p] = Bit(ParseCard(holeTokens[2 * p])) | Bit(ParseCard(holeTokens[2 * p + 1]));
            ulong boardMask = 0;
            foreach (int c in board)
                boardMask |= Bit(c);
            foreach (ulong h in hands)
                known |= h;
            // A card named twice sets the same bit twice, so the bit count falls short: "Ah Kd Ah
            // Qc" names four cards but sets three bits.
            if (BitCount(known | boardMask) != players * 2 + board.Length)
                throw new ArgumentException("A card is dealt twice: " + cards);
            known |= boardMask;

            // Bits 13 to 15 of each lane are not cards, so the deck is the 52 real cards minus the
            // known ones; two players and no board leave 48 cards, which gives C(48,5) = 1,712,304
            // boards.
            List<int> deck = Enumerable.Range(0, 64).Where(c => c % 16 < 13 && (known & Bit(c)) == 0).ToList();
            double[] wins = new double[players];
            double[] equity = new double[players];
            int[] values = new int[players];
            ulong boards = 0;

            // With a full five-card board k is 0, and Completions yields one empty mask, so that
            // single board is scored.
            foreach (ulong completion in Completions(deck, 5 - board.Length))
            {
                ulong fullBoard = boardMask | completion;
                int best = -1, winners = 0;
                for (int p = 0; p < players; p++)
                {
                    values[p] = Evaluate(hands[p] | fullBoard);
                    if (values[p] > best) { best = values[p]; winners = 1; }
                    else if (values[p] == best) winners++;
                }
                for (int p = 0; p < players; p++)
                {
                    if (values[p] != best) continue;
                    // A win counts only when no one ties, while every tied player gets an equal
                    // share of equity, so a three-way tie adds 1/3 to each.
                    if (winners == 1) wins[p]++;
                    equity[p] += 1.0 / winners;
                }
                boards++;
            }

            for (int p = 0; p < players; p++)
            {
                // The fields are written into the existing entries, so result must already hold a
                // PlayerOdds object for each player.
                result[p].expected_win_percentage = (float)(wins[p] * 100 / boards);
                result[p].expected_equity = (float)(equity[p] * 100 / boards);
                result[p].boards_evaluated = boards;
            }
        }

        /// <summary>
        /// A card is bit suit * 16 + rank, rank 0 for a deuce up to 12 for an ace.
        /// </summary>
        private static int ParseCard(string card)
        {
            // The rank is read from the first character and the suit from the last, ignoring case,
            // so "th" and "TH" both parse to 8.
            int rank = Ranks.IndexOf(char.ToUpperInvariant(card[0]));
            int suit = Suits.IndexOf(char.ToLowerInvariant(card[card.Length - 1]));
            if (card.Length != 2 || rank < 0 || suit < 0)
                throw new ArgumentException("Unknown card " + card);
            return suit * 16 + rank;
        }

        private static ulong Bit(int card) => 1UL << card;

        private static int BitCount(ulong v)
        {
            int n = 0;
            // v &= v - 1 clears the lowest set bit, so the loop runs once per set bit.
            for (; v != 0; v &= v - 1) n++;
            return n;
        }

        private static IEnumerable<ulong> Completions(List<int> deck, int k)
        {
            // index holds k increasing positions in deck, starting with the first k, so each
            // combination is yielded once, in lexicographic order of positions.
            int[] index = Enumerable.Range(0, k).ToArray();
            if (k > deck.Count) yield break;
            while (true)
            {
                ulong mask = 0;
                for (int i = 0; i < k; i++) mask |= Bit(deck[index[i]]);
                yield return mask;
                int j = k - 1;
                while (j >= 0 && index[j] == deck.Count - k + j) j--;
                if (j < 0) yield break;
                index[j]++;
                for (int i = j + 1; i < k; i++) index[i] = index[i - 1] + 1;
            }
        }

        /// <summary>
        /// Value of the best five of the given cards: the category (0 high card .. 8 straight
        /// flush) above five 4-bit ranks, so a larger value is a better hand.
        /// </summary>
        public static int Evaluate(ulong cards)
        {
            int[] suits = new int[4];
            // Each suit's 13 rank bits become a rank mask, and all is their union.
            for (int s = 0; s < 4; s++) suits[s] = (int)((cards >> (16 * s)) & 0x1FFF);
            int all = suits[0] | suits[1] | suits[2] | suits[3];

            foreach (int suit in suits)
            {
                // A suit with five or more cards decides the hand: either a straight flush or its
                // five highest cards as a flush. With seven cards, a flush cannot occur together
                // with quads or a full house.
                if (BitCount((ulong)suit) < 5) continue;
                int straightFlush = StraightHigh(suit);
                return straightFlush >= 0 ? Value(8, straightFlush) : Value(5, TopRanks(suit, 5));
            }

            int[] counts = new int[13];
            for (int r = 0; r < 13; r++)
                for (int s = 0; s < 4; s++)
                    counts[r] += (suits[s] >> r) & 1;

            int quads = -1, trips = -1, secondTrips = -1, pair = -1, secondPair = -1;
            // Scanning from the ace down makes the first trips and first pair found the highest
            // ones.
            for (int r = 12; r >= 0; r--)
            {
                if (counts[r] == 4) quads = r;
                else if (counts[r] == 3) { if (trips < 0) trips = r; else if (secondTrips < 0) secondTrips = r; }
                else if (counts[r] == 2) { if (pair < 0) pair = r; else if (secondPair < 0) secondPair = r; }
            }

            if (quads >= 0)
                return Value(7, quads, TopRanks(all & ~(1 << quads), 1));
            // A second set of trips serves as the pair: KKK QQQ 2 gives trips 11 and secondTrips
            // 10, so the pair slot is 10.
            if (trips >= 0 && (secondTrips >= 0 || pair >= 0))
                return Value(6, trips, Math.Max(secondTrips, pair));
            int straight = StraightHigh(all);
            if (straight >= 0)
                return Value(4, straight);
            if (trips >= 0)
                return Value(3, trips, TopRanks(all & ~(1 << trips), 2));
            // A third pair stays in all and can be the kicker: AA KK QQ 7 scores aces and kings
            // with a queen kicker.
            if (pair >= 0 && secondPair >= 0)
                return Value(2, pair, secondPair, TopRanks(all & ~(1 << pair) & ~(1 << secondPair), 1));
            if (pair >= 0)
                return Value(1, pair, TopRanks(all & ~(1 << pair), 3));
            return Value(0, TopRanks(all, 5));
        }

        /// <summary>
        /// Rank of the highest card of a straight in the rank mask, 3 for the wheel (A-2-3-4-5);
        /// -1 for none.
        /// </summary>
        private static int StraightHigh(int mask)
        {
            // The ace bit is copied below the deuce, so the wheel fills bits 0 to 4 and returns 3,
            // the five's rank. Broadway fills bits 9 to 13 and returns 12.
            int withLowAce = (mask << 1) | ((mask >> 12) & 1);
            for (int high = 13; high >= 4; high--)
                if (((withLowAce >> (high - 4)) & 0x1F) == 0x1F)
                    return high - 1;
            return -1;
        }

        private static int[] TopRanks(int mask, int n)
        {
            var ranks = new List<int>(n);
            for (int r = 12; r >= 0 && ranks.Count < n; r--)
                if ((mask & (1 << r)) != 0) ranks.Add(r);
            return ranks.ToArray();
        }

        private static int Value(int category, params object[] parts)
        {
            int value = category;
            int slots = 0;
            foreach (object part in parts)
            {
                // Each rank takes a 4-bit slot holding rank + 1, so a deuce is stored as 1 and an
                // ace as 13.
                foreach (int r in part is int[] many ? many : new[] { (int)part })
                {
                    value = (value << 4) | (r + 1);
                    slots++;
                }
            }
            // The category ends in the same bits for every hand. For example, a pair of aces with
            // K, Q, J packs to 0x1DCBA, which then shifts to 0x1DCBA0.
            return value << (4 * (5 - slots));
        }
    }
}
