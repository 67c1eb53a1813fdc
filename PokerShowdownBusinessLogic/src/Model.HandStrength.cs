/*
 * Supplies sorted name lists for the GUI and classifies poker hands. It reads levels and poker
 * rooms from a repository and game types from the eGameType enum. Every hand test takes hole cards
 * and board cards as string lists, skips empty entries, and maps each card through card_rank or
 * card_suit. Several tests build on others: isTopPair uses isPair, isOverPair and isBigPocketPair
 * use isPocketPair, and isStraightFlush uses isStraight and isFlush. GetSHS gives a fixed
 * starting-hand score to two hole cards, and CalculateSHS stores that score on each player of a
 * game.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PokerShowdown_BusinessLogic_Interface;
using CommonLibStandard;
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using HandHistoryProcessorInterface;
using System.IO.Compression;
using DataLayerInterface;
using System.Collections.Concurrent;

namespace PokerShowdown_BusinessLogic
{
    public partial class Model : IModel
    {
        /* #region Methods for fetching static list names for the GUI */
        public List<string> GetLevels(IShowdownRepository repo, string gameType)
        {
            /* make and return the list of levels, of the game type's games when one is given */
            var levels = repo.LevelsNoTracking;
            var games = repo.GamesNoTracking;
            // A null or empty gameType returns every level; otherwise a level is kept only if at
            // least one game of that type points to it through LevelKey.
            if (!String.IsNullOrEmpty(gameType))
                levels = levels.Where(l => games.Any(g => g.LevelKey == l.Key && g.GameType == gameType));
            // Results are ordered by description alone, and repeated descriptions are not removed.
            return levels.Select(n => n.Description).OrderBy(x => x).ToList();
        }
        public List<string> GetGameTypes()
        {
            /* make and return a list of supported game types */
            List<string> gameTypes = new List<string>();
            using (IShowdownRepository ctx = _serviceProvider.GetService<IContextFactory>().Create())
            {
                // Enum.GetValues orders the members by their underlying values, so the list
                // follows the enum and is not alphabetical.
                gameTypes = Enum.GetValues(typeof(eGameType)).Cast<eGameType>().Select(x => x.ToString()).ToList();
            }
            return gameTypes;
        }
        public List<string> GetPokerRooms(DataLayerInterface.IShowdownRepository repo)
        {
            /* make the return the list of poker rooms */
            return repo.SitesNoTracking.Where(x=>x.Key!="DbStats").Select(n => n.Key).OrderBy(x => x).ToList();
        }
        /// <summary>
        /// True only when there are exactly two non-empty hole cards of the same rank. For example,
        /// "Ah" and "As" give true, and a list with one card gives false.
        /// </summary>
        public bool isPocketPair(List<string> hole_cards)
        {
            bool retVal = false;
            if ((hole_cards.Count == 2) && !(string.IsNullOrEmpty(hole_cards[0])) && !(string.IsNullOrEmpty(hole_cards[1])))
            {
                if (card_rank[hole_cards[0]] == card_rank[hole_cards[1]]) //is Pocket Pair
                {
                    retVal = true;
                }
            }
            return retVal;
        }
        public bool isBigPocketPair(List<string> hole_cards)
        {
            bool retVal = false;
            if ((hole_cards.Count == 2)
                && !(string.IsNullOrEmpty(hole_cards[0])) && !(string.IsNullOrEmpty(hole_cards[1]))
                && isPocketPair(hole_cards) //is a pocket pair
                && (card_rank[hole_cards[0]] >= 12)) // pair is a Q or higher
            {
                retVal = true;
            }
            return retVal;
        }
        /// <summary>
        /// Counts every rank across hole and board cards and is true only when exactly one rank
        /// occurs exactly twice. Trips do not count as a pair, so 7-7-7 with 5-5 still gives true.
        /// A pair on the board alone also gives true.
        /// </summary>
        public bool isPair(List<string> hole_cards, List<string> board)
        {
            bool isPair = false;
            int ctr = 0;
            Dictionary<int, int> card_count = new Dictionary<int, int>();

            // count the number of times each card appeared
            foreach (string hole in hole_cards)
            {
                if (!(string.IsNullOrEmpty(hole)))
                {
                    if (card_count.ContainsKey(card_rank[hole]))
                    {
                        card_count[card_rank[hole]]++;
                    }
                    else
                    {
                        card_count[card_rank[hole]] = 1;
                    }
                }
            }
            foreach (string card in board)
            {
                if (!(string.IsNullOrEmpty(card)))
                {
                    if (card_count.ContainsKey(card_rank[card]))
                    {
                        card_count[card_rank[card]]++;
                    }
                    else
                    {
                        card_count[card_rank[card]] = 1;
                    }
                }
            }
            foreach (KeyValuePair<int, int> val in card_count)
            {
                // A count of exactly 2 is needed, so ranks held three or four times are ignored
                // here.
                if (val.Value == 2)
                {
                    ctr++;
                }
            }
            // Two pairs make ctr 2, so isPair is false and the hand is left to isTwoPair.
            if (ctr == 1)
            {
                isPair = true;
            }
            return isPair;
        }
        /// <summary>
        /// Requires isPair, then checks whether either hole card equals the highest board rank.
        /// With fewer than three board entries top_rank stays 0, so the match is tried against 0.
        /// </summary>
        public bool isTopPair(List<string> hole_cards, List<string> board)
        {
            bool isTopPair = false;
            if (isPair(hole_cards, board))
            {
                int top_rank = 0;
                if (board.Count >= 3)
                {
                    List<int> board_ranks = new List<int>();
                    foreach (string card in board)
                    {
                        if (!(string.IsNullOrEmpty(card)))
                        {
                            // When the board has three or more entries, at least one must be
                            // non-empty, because Max on an empty list throws
                            // InvalidOperationException.
                            board_ranks.Add(card_rank[card]);
                        }
                    }
                    top_rank = board_ranks.Max();
                }

                if ((hole_cards.Count == 2) && !(string.IsNullOrEmpty(hole_cards[0])) && !(string.IsNullOrEmpty(hole_cards[1])))
                {
                    // Only a hole card matching the top board rank is checked; the code does not
                    // confirm that this rank is the single paired one.
                    if ((card_rank[hole_cards[0]] == top_rank) || (card_rank[hole_cards[1]] == top_rank))
                    {
                        isTopPair = true;
                    }
                }
            }

            return isTopPair;
        }
        /// <summary>
        /// A pocket pair ranked above every board card, tested only once three or more board
        /// entries exist. For example, Q-Q on a J-8-3 board compares 12 with 11 and gives true.
        /// </summary>
        public bool isOverPair(List<string> hole_cards, List<string> board)
        {
            bool isOverPair = false;
            if ((isPocketPair(hole_cards)))
            {
                int top_rank = 0;
                if (board.Count >= 3)
                {
                    List<int> board_ranks = new List<int>();
                    foreach (string card in board)
                    {
                        if (!(string.IsNullOrEmpty(card)))
                        {
                            board_ranks.Add(card_rank[card]);
                        }
                    }
                    top_rank = board_ranks.Max();

                    if ((hole_cards.Count == 2) && !(string.IsNullOrEmpty(hole_cards[0])) && !(string.IsNullOrEmpty(hole_cards[1])))
                    {
                        // Both hole cards share a rank here, so testing the first is enough.
                        if (card_rank[hole_cards[0]] > top_rank)
                        {
                            isOverPair = true;
                        }
                    }
                }
            }
            return isOverPair;
        }
        /// <summary>
        /// Uses the same rank count as isPair but needs at least two ranks held exactly twice.
        /// Three of a kind with one pair gives false, while 7-7-7, 5-5 and 3-3 gives true.
        /// </summary>
        public bool isTwoPair(List<string> hole_cards, List<string> board)
        {
            bool isTwoPair = false;
            int ctr = 0;

            Dictionary<int, int> card_count = new Dictionary<int, int>();

            // count the number of times each card appeared
            foreach (string hole in hole_cards)
            {
                if (!(string.IsNullOrEmpty(hole)))
                {
                    if (card_count.ContainsKey(card_rank[hole]))
                    {
                        card_count[card_rank[hole]]++;
                    }
                    else
                    {
                        card_count[card_rank[hole]] = 1;
                    }
                }
            }
            foreach (string card in board)
            {
                if (!(string.IsNullOrEmpty(card)))
                {
                    if (card_count.ContainsKey(card_rank[card]))
                    {
                        card_count[card_rank[card]]++;
                    }
                    else
                    {
                        card_count[card_rank[card]] = 1;
                    }
                }
            }
            foreach (KeyValuePair<int, int> val in card_count)
            {
                if (val.Value == 2)
                {
                    ctr++;
                }
            }
            // Two or more paired ranks are needed; seven cards can hold three pairs.
            if (ctr >= 2)
            {
                isTwoPair = true;
            }
            return isTwoPair;
        }
        /// <summary>
        /// True when any rank, from the hole and board cards together, occurs exactly three times.
        /// Trips on the board alone count, and a rank held four times does not.
        /// </summary>
        public bool isSet(List<string> hole_cards, List<string> board)
        {
            bool isSet = false;
            Dictionary<int, int> card_count = new Dictionary<int, int>();

            // count the number of times each card appeared
            foreach (string hole in hole_cards)
            {
                if (!(string.IsNullOrEmpty(hole)))
                {
                    if (card_count.ContainsKey(card_rank[hole]))
                    {
                        card_count[card_rank[hole]]++;
                    }
                    else
                    {
                        card_count[card_rank[hole]] = 1;
                    }
                }
            }
            foreach (string card in board)
            {
                if (!(string.IsNullOrEmpty(card)))
                {
                    if (card_count.ContainsKey(card_rank[card]))
                    {
                        card_count[card_rank[card]]++;
                    }
                    else
                    {
                        card_count[card_rank[card]] = 1;
                    }
                }
            }
            foreach (KeyValuePair<int, int> val in card_count)
            {
                if (val.Value == 3)
                {
                    isSet = true;
                }
            }
            return isSet;
        }
        /// <summary>
        /// Collects the ranks, adding an extra 1 for each ace (rank 14) so that A-2-3-4-5 can form
        /// a run. It then sorts the ranks and measures the longest run of consecutive ranks.
        /// </summary>
        public bool isStraight(List<string> hole_cards, List<string> board)
        {
            bool isStraight = false;
            List<int> ranks = new List<int>();
            int ctr = 0;
            int ctr_max = 0;

            foreach (string card in hole_cards)
            {
                if (!(string.IsNullOrEmpty(card)))
                {
                    ranks.Add(card_rank[card]);
                    //cater for ace being tow below
                    if (card_rank[card] == 14)
                    {
                        ranks.Add(1);
                    }
                }
            }
            foreach (string card in board)
            {
                if (!(string.IsNullOrEmpty(card)))
                {
                    ranks.Add(card_rank[card]);
                    //cater for ace being tow below
                    if (card_rank[card] == 14)
                    {
                        ranks.Add(1);
                    }
                }
            }
            ranks.Sort();
            // An ace adds two entries, so A-2-3-4 reaches five entries. Its longest run is
            // 1-2-3-4, so the result is still false.
            if (ranks.Count >= 5)
            {
                // only works if sorted!!
                int last_rank = ranks[0];
                // The first rank starts a run of length 1. ctr_max changes only when a run grows,
                // which is enough because only runs of five or more matter.
                ctr++;
                for (int i = 1; i < (ranks.Count); i++)
                {
                    // For example, the sorted ranks 1,2,3,4,5,14 raise ctr from 1 to 5, so ctr_max
                    // is 5 and the wheel counts as a straight.
                    if (ranks[i] - last_rank == 1)
                    {
                        ctr++;
                        if (ctr > ctr_max)
                        {
                            ctr_max = ctr;
                        }
                    }
                    else if (ranks[i] != last_rank)
                    {
                        ctr = 1;
                    }
                    last_rank = ranks[i];
                }
                if (ctr_max >= 5)
                {
                    isStraight = true;
                }
            }
            return isStraight;
        }
        /// <summary>
        /// Counts cards per suit through card_suit and is true when any suit has five or more
        /// cards, with hole and board cards counted together.
        /// </summary>
        public bool isFlush(List<string> hole_cards, List<string> board)
        {
            bool isFlush = false;

            Dictionary<int, int> card_count = new Dictionary<int, int>();

            // count the number of times each suit appeared
            foreach (string hole in hole_cards)
            {
                if (!(string.IsNullOrEmpty(hole)))
                {
                    if (card_count.ContainsKey(card_suit[hole]))
                    {
                        card_count[card_suit[hole]]++;
                    }
                    else
                    {
                        card_count[card_suit[hole]] = 1;
                    }
                }
            }
            foreach (string card in board)
            {
                if (!(string.IsNullOrEmpty(card)))
                {
                    if (card_count.ContainsKey(card_suit[card]))
                    {
                        card_count[card_suit[card]]++;
                    }
                    else
                    {
                        card_count[card_suit[card]] = 1;
                    }
                }
            }
            foreach (KeyValuePair<int, int> val in card_count)
            {
                if (val.Value >= 5)
                {
                    isFlush = true;
                }
            }
            return isFlush;
        }
        /// <summary>
        /// Counts ranks the same way as isPair, then looks for one rank held exactly three times
        /// and a different rank held two or three times.
        /// </summary>
        public bool isFullHouse(List<string> hole_cards, List<string> board)
        {
            bool isFullHouse = false;

            Dictionary<int, int> card_count = new Dictionary<int, int>();

            // count the number of times each card appeared
            foreach (string hole in hole_cards)
            {
                if (!(string.IsNullOrEmpty(hole)))
                {
                    if (card_count.ContainsKey(card_rank[hole]))
                    {
                        card_count[card_rank[hole]]++;
                    }
                    else
                    {
                        card_count[card_rank[hole]] = 1;
                    }
                }
            }
            foreach (string card in board)
            {
                if (!(string.IsNullOrEmpty(card)))
                {
                    if (card_count.ContainsKey(card_rank[card]))
                    {
                        card_count[card_rank[card]]++;
                    }
                    else
                    {
                        card_count[card_rank[card]] = 1;
                    }
                }
            }

            bool is_two = false;
            int two_key = 0;
            bool is_three = false;
            int three_key = 0;

            // The last rank seen with a count of exactly 2 and the last with a count of exactly 3
            // are kept. A rank held four times sets neither flag; of two ranks held three times
            // each, the earlier one gives the pair.
            foreach (KeyValuePair<int, int> val in card_count)
            {
                int count = val.Value;
                if (count == 2)
                {
                    is_two = true;
                    two_key = val.Key;
                }
                if (count == 3)
                {
                    // For example, counts {7:3, 3:3} make the 7s the pair when the 3s are reached,
                    // so both flags are set and the result is true.
                    if (is_three)
                    {
                        is_two = true;
                        two_key = three_key;
                    }
                    is_three = true;
                    three_key = val.Key;
                }
                // The pair and the three come from different ranks, so the two keys can never be
                // equal once both flags are set. The check is made inside the loop, so the result
                // turns true as soon as both kinds have been seen.
                if ((is_two && is_three) && (two_key != three_key))
                {
                    isFullHouse = true;
                }
            }
            return isFullHouse;

        }
        /// <summary>
        /// True when any rank occurs four or more times across hole and board cards, including four
        /// of a kind on the board alone.
        /// </summary>
        public bool isFourOfAKind(List<string> hole_cards, List<string> board)
        {
            bool isFourOfAKind = false;
            Dictionary<int, int> card_count = new Dictionary<int, int>();

            // count the number of times each card appeared
            foreach (string hole in hole_cards)
            {
                if (!(string.IsNullOrEmpty(hole)))
                {
                    if (card_count.ContainsKey(card_rank[hole]))
                    {
                        card_count[card_rank[hole]]++;
                    }
                    else
                    {
                        card_count[card_rank[hole]] = 1;
                    }
                }
            }
            foreach (string card in board)
            {
                if (!(string.IsNullOrEmpty(card)))
                {
                    if (card_count.ContainsKey(card_rank[card]))
                    {
                        card_count[card_rank[card]]++;
                    }
                    else
                    {
                        card_count[card_rank[card]] = 1;
                    }
                }
            }
            foreach (KeyValuePair<int, int> val in card_count)
            {
                if (val.Value >= 4)
                {
                    isFourOfAKind = true;
                }
            }
            return isFourOfAKind;
        }
        /// <summary>
        /// A straight and a flush can come from different cards, so after both checks pass, the
        /// cards are grouped by suit and each group is tested for a straight on its own.
        /// </summary>
        public bool isStraightFlush(List<string> hole_cards, List<string> board)
        {
            bool isStraightFlush = false;
            if (isStraight(hole_cards, board) && isFlush(hole_cards, board))
            {
                List<string> cards = hole_cards.Concat(board).Where(c => !string.IsNullOrEmpty(c)).ToList();
                foreach (IGrouping<int, string> suited in cards.GroupBy(c => card_suit[c]))
                {
                    // The group's cards are passed as hole cards with an empty board. A suit with
                    // fewer than five ranks cannot pass the length check in isStraight.
                    if (isStraight(suited.ToList(), new List<string>()))
                    {
                        isStraightFlush = true;
                    }
                }
            }
            return isStraightFlush;
        }
        /* #endregion */
        /* #region Helper methods*/

        /* Calculate Starting Hand Strength (SHS) for each of the players*/
        public float GetSHS(List<string> hole_cards)
        {
            // The default score, returned for any two-card hand that matches none of the eight
            // levels.
            float retVal = 0.1257485f;
            if (hole_cards.Count != 2)
            {
                throw new Exception("hole_cards.Count != 2");
            }
            // Only identical strings count as duplicates here; no other check is made for a
            // repeated card.
            if (hole_cards[0] == hole_cards[1])
            {
                throw new Exception("invalid hand with duplicated cards (" + hole_cards[0] + "," + hole_cards[1] + ")");
            }

            //Examples: "As","Ah","2c","Th","Ts","Kd","Qc","Jh","as2c","KdQh","ah4c","9hAd","9h9d","Td5c","2cQc"
            HoleCards cards = new HoleCards(hole_cards[0], hole_cards[1]);

            //Level 1 starting hand strength
            if (cards.IsPair('A') ||
                cards.IsPair('K') ||
                cards.IsPair('Q') ||
                cards.IsPair('J') ||
                cards.IsSuited('A', 'K'))
            {
                // Levels are tested from strongest to weakest, and the first branch that matches
                // sets the score. Level 1 scores 8 and level 8 scores 1.
                retVal = 8f;
            }
            //Level 2 starting hand strength
            else if (cards.IsSuited('A', 'Q') ||
                cards.IsPair('T') ||
                cards.IsOffSuit('A', 'K') ||
                cards.IsSuited('A', 'J') ||
                cards.IsSuited('K', 'Q') ||
                cards.IsPair('9'))
            {
                // Level 2 scores 7.
                retVal = 7f;
            }
            //Level 3 starting hand strength
            else if (cards.IsSuited('A', 'T') ||
                cards.IsOffSuit('A', 'Q') ||
                cards.IsSuited('K', 'J') ||
                cards.IsPair('8') ||
                cards.IsSuited('K', 'T') ||
                cards.IsSuited('Q', 'J'))
            {
                // Level 3 scores 6.
                retVal = 6f;
            }
            //Level 4 starting hand strength
            else if (cards.IsSuited('A', '9') ||
                cards.IsOffSuit('A', 'J') ||
                cards.IsSuited('Q', 'T') ||
                cards.IsOffSuit('K', 'Q') ||
                cards.IsPair('7') ||
                cards.IsSuited('J', 'T'))
            {
                // Level 4 scores 5.
                retVal = 5f;
            }
            //Level 5 starting hand strength
            else if (cards.IsSuited('A', '8') ||
                cards.IsSuited('K', '9') ||
                cards.IsOffSuit('A', 'T') ||
                cards.IsSuited('A', '5') ||
                cards.IsSuited('A', '7'))
            {
                // Level 5 scores 4.
                retVal = 4f;
            }
            //Level 6 starting hand strength
            else if (cards.IsOffSuit('K', 'J') ||
                cards.IsPair('6') ||
                cards.IsSuited('T', '9') ||
                cards.IsSuited('A', '4') ||
                cards.IsSuited('Q', '9'))
            {
                // Level 6 scores 3.
                retVal = 3f;
            }
            //Level 7 starting hand strength
            else if (cards.IsSuited('J', '9') ||
                cards.IsOffSuit('Q', 'J') ||
                cards.IsSuited('A', '6') ||
                cards.IsPair('5') ||
                cards.IsSuited('A', '3') ||
                cards.IsSuited('K', '8') ||
                cards.IsOffSuit('K', 'T'))
            {
                // Level 7 scores 2.
                retVal = 2f;
            }
            //Level 8 starting hand strength
            else if (cards.IsSuited('9', '8') ||
                cards.IsSuited('T', '8') ||
                cards.IsSuited('K', '7') ||
                cards.IsSuited('A', '2'))
            {
                // Level 8 scores 1, the lowest listed score.
                retVal = 1f;
            }
            return retVal;
        }

        /* Calculate Starting Hand Strength (SHS) for each of the players*/
        public void CalculateSHS(Game current_game)
        {
            /* find the SHS for all players in the game */
            foreach (PlayerGame player in current_game.PlayerGames.Where(x=>x.holeCards.Count==2))
            {
                // Players without exactly two hole cards are skipped and keep their current SHS.
                // If GetSHS throws for a duplicated card, the loop stops, and players scored
                // before it keep their new values.
                player.SHS = GetSHS(player.holeCards);
            }
        }

        /* #endregion*/
    }
}
