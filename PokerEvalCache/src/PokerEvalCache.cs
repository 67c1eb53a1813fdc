/*
 * Computes expected win percentage and equity for each player whose hole cards are known, pre-flop
 * and then after the flop, turn and river, and writes them into the game's per-round player
 * records. For heads-up games, pre-flop odds come from the Cache when any key form of the two
 * hands, in either player order, is present. Otherwise, and for three or more players, the
 * evaluator calculates them. Post-flop odds are always calculated. Hit and miss counters record
 * how often the pre-flop cache answered.
 */
using CommonLibStandard;
using DataLayerInterface;
using Microsoft.Extensions.DependencyInjection;
using PokerEvalCacheInterface;
using PokerEvalStandard;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace PokerEvalCache
{
    public class PokerEvalCache : IPokerEvalCache
    {
        /// <summary>
        /// The counters are incremented atomically in EvaluatePlayerOdds. GetCacheInfo copies them,
        /// and ResetCache zeroes them without clearing the stored lookups.
        /// </summary>
        public int CacheHits = 0;
        public int CacheMisses = 0;

        public PokerEvalCache(IServiceProvider serviceProvider)
        {
            // The Cache constructor loads all lookups from the repository, so building this object
            // reads the whole odds table.
            _cache = new Cache(serviceProvider);
        }

        private ICache _cache { get; set; }

        /// <summary>
        /// Maps each two-character card, rank then suit, to an integer from 52 for the ace of
        /// spades down to 1 for the two of hearts. A card text not in the table throws
        /// KeyNotFoundException when a hand is built.
        /// </summary>
        private readonly Dictionary<string, int> reverse_hand_lookup = new Dictionary<string,int>
        {{"As",52},{"Ac",51},{"Ad",50},{"Ah",49},{"Ks",48},{"Kc",47},{"Kd",46},{"Kh",45},{"Qs",44},{"Qc",43},{"Qd",42},{"Qh",41},{"Js",40},{"Jc",39},{"Jd",38},{"Jh",37},{"Ts",36},{"Tc",35},{"Td",34},
            {"Th",33},{"9s",32},{"9c",31},{"9d",30},{"9h",29},{"8s",28},{"8c",27},{"8d",26},{"8h",25},{"7s",24},{"7c",23},{"7d",22},{"7h",21},{"6s",20},{"6c",19},{"6d",18},{"6h",17},{"5s",16},{"5c",15},
            {"5d",14},{"5h",13},{"4s",12},{"4c",11},{"4d",10},{"4h",9},{"3s",8},{"3c",7},{"3d",6},{"3h",5},{"2s",4},{"2c",3},{"2d",2},{"2h",1}};

        public void LoadCache()
        {
            // Reloads the stored lookups without touching the hit and miss counters.
            _cache.LoadCache();
        }

        public CacheInfo GetCacheInfo()
        {
            return new CacheInfo(CacheHits, CacheMisses);
        }

        public void ResetCache()
        {
            CacheHits = 0;
            CacheMisses = 0;
        }
    
        public void EvaluatePlayerOdds(Game currentGame)
        {

            // Counts how many cards the evaluator input string describes, with the separator
            // counted as one; the street checks below depend on it.
            int cardCount = 0;
            PokerEvalStandard.PokerEvalStandard poker_eval_standard = new PokerEvalStandard.PokerEvalStandard();
            // Has room for 15 players. Results fill the array in the order processable players
            // appear in PlayerGames, which every write-back loop relies on.
            PlayerOdds[] playerOdds = new PlayerOdds[15];
            for (int i = 0; i < 15; ++i)
            {
                playerOdds[i] = new PlayerOdds();
            }
            StartingHands hands = new StartingHands();

            //calculates number of players with known hole cards
            foreach (PlayerGame pg in currentGame.PlayerGames)
            {
                if (pg.processable)
                {
                    hands.Hands.Add(new Hand(reverse_hand_lookup[pg.holeCards[0]], reverse_hand_lookup[pg.holeCards[1]]));
                }
            }

            cardCount = hands.Hands.Count * 2;

            // Only heads-up hands consult the cache. Keys are tried in the given player order
            // first and then with the hands reversed; in the reversed case the stored player 1 and
            // player 2 figures are swapped back to match the game's order.
            if (hands.Hands.Count == 2)
            {

                OddsLookup cacheObj;
                bool foundInCache = false;
                foreach (string key in hands.GetPermutations())
                {
                    if (_cache.TryGetValue(key, out cacheObj))
                    {
                        // A hit fills only expected win percentage and equity. boards_evaluated
                        // keeps whatever the new PlayerOdds holds, and that value is what the
                        // pre-flop write-back copies.
                        System.Threading.Interlocked.Increment(ref CacheHits);

                        playerOdds[0].expected_win_percentage = (float)cacheObj.ex_wp_p1;
                        playerOdds[0].expected_equity = (float)cacheObj.ex_eq_p1;
                        playerOdds[1].expected_win_percentage = (float)cacheObj.ex_wp_p2;
                        playerOdds[1].expected_equity = (float)cacheObj.ex_eq_p2;
                        foundInCache = true;
                        break;

                    }
                }

                if (!foundInCache)
                {
                    foreach (string key in hands.ReverseHands().GetPermutations())
                    {
                        if (_cache.TryGetValue(key, out cacheObj))
                        {
                            System.Threading.Interlocked.Increment(ref CacheHits);

                            playerOdds[0].expected_win_percentage = (float)cacheObj.ex_wp_p2;
                            playerOdds[0].expected_equity = (float)cacheObj.ex_eq_p2;
                            playerOdds[1].expected_win_percentage = (float)cacheObj.ex_wp_p1;
                            playerOdds[1].expected_equity = (float)cacheObj.ex_eq_p1;

                            foundInCache = true;
                            break;

                        }
                    }
                }

                if (!foundInCache)
                {
                    // A miss is counted once even though both orderings were tried; the evaluator
                    // then fills playerOdds from the hands text.
                    System.Threading.Interlocked.Increment(ref CacheMisses);
                    string holeCards = hands.ToString();
                    poker_eval_standard.CalculatePlayerOdds(holeCards, cardCount, playerOdds);
                }

            }
            else if (hands.Hands.Count > 2)
            {
                // Games with three or more known hands are never looked up, and each one counts as
                // a miss.
                System.Threading.Interlocked.Increment(ref CacheMisses);
                string holeCards = hands.ToString();
                poker_eval_standard.CalculatePlayerOdds(holeCards, cardCount, playerOdds);
            }
            else
            {
                // Fewer than two known hands, including none, end processing of this game with an
                // exception before any round is written.
                throw new FileProcessingException("only 1 player with known hole cards", currentGame.HandHistory.FileName, currentGame.GameId);
            }


            //first update the pre-flop cards
            int playerIndex = 0;
            foreach (PlayerGame pg in currentGame.PlayerGames)
            {
                if (pg.processable)
                {
                    // Pre-flop results must be copied out now, because each later street
                    // overwrites the same playerOdds array.
                    pg.PlayerRounds[(int)eGameRound.PREFLOP].ExWp = playerOdds[playerIndex].expected_win_percentage;
                    pg.PlayerRounds[(int)eGameRound.PREFLOP].ExEq = playerOdds[playerIndex].expected_equity;
                    pg.PlayerRounds[(int)eGameRound.PREFLOP].BoardsEvaluated = playerOdds[playerIndex].boards_evaluated;
                    playerIndex++;
                }
            }

            // The evaluator input is the hole cards, a separator and the board so far, extended
            // card by card. cardCount is bumped once for the separator so the thresholds below
            // include it.
            string currentString = hands.ToString();
            currentString += " -- ";
            cardCount++;
            foreach (string card in currentGame.CommunityCards)
            {
                currentString += card + " ";
                cardCount++;

                // With N processable players, the flop is complete at 2N + 1 + 3. For N = 2,
                // cardCount is 5 after the separator, reaches 8 on the third board card and
                // triggers this block, then 9 for the turn and 10 for the river. Each block runs
                // at most once because cardCount only grows.
                if (cardCount == (currentGame.NumberProcessablePlayers * 2) + 1 + 3)
                {
                    poker_eval_standard.CalculatePlayerOdds(currentString, cardCount, playerOdds);
                    playerIndex = 0;
                    foreach (PlayerGame pg in currentGame.PlayerGames)
                    {
                        if (pg.processable)
                        {
                            pg.PlayerRounds[(int)eGameRound.FLOP].ExWp = playerOdds[playerIndex].expected_win_percentage;
                            pg.PlayerRounds[(int)eGameRound.FLOP].ExEq = playerOdds[playerIndex].expected_equity;
                            pg.PlayerRounds[(int)eGameRound.FLOP].BoardsEvaluated = playerOdds[playerIndex].boards_evaluated;
                            playerIndex++;
                        }
                    }
                }
                // Turn odds are recomputed from the full string including the flop cards, and they
                // replace the flop figures in playerOdds.
                if (cardCount == (currentGame.NumberProcessablePlayers * 2) + 1 + 3 + 1)
                {
                    poker_eval_standard.CalculatePlayerOdds(currentString, cardCount, playerOdds);
                    playerIndex = 0;
                    foreach (PlayerGame pg in currentGame.PlayerGames)
                    {
                        if (pg.processable)
                        {
                            pg.PlayerRounds[(int)eGameRound.TURN].ExWp = playerOdds[playerIndex].expected_win_percentage;
                            pg.PlayerRounds[(int)eGameRound.TURN].ExEq = playerOdds[playerIndex].expected_equity;
                            pg.PlayerRounds[(int)eGameRound.TURN].BoardsEvaluated = playerOdds[playerIndex].boards_evaluated;
                            playerIndex++;
                        }
                    }
                }
                if (cardCount == (currentGame.NumberProcessablePlayers * 2) + 1 + 3 + 1 + 1)
                {
                    // A board with fewer cards never reaches this threshold, so later rounds keep
                    // whatever values their PlayerRounds already held.
                    poker_eval_standard.CalculatePlayerOdds(currentString, cardCount, playerOdds);

                    playerIndex = 0;
                    foreach (PlayerGame pg in currentGame.PlayerGames)
                    {
                        if (pg.processable)
                        {
                            pg.PlayerRounds[(int)eGameRound.RIVER].ExWp = playerOdds[playerIndex].expected_win_percentage;
                            pg.PlayerRounds[(int)eGameRound.RIVER].ExEq = playerOdds[playerIndex].expected_equity;
                            pg.PlayerRounds[(int)eGameRound.RIVER].BoardsEvaluated = playerOdds[playerIndex].boards_evaluated;
                            playerIndex++;
                        }
                    }

                }
            }

        }
    }
}
