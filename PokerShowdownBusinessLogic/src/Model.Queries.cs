/*
 * Answers read queries for poker showdown statistics: the players leading on equity within a game,
 * cumulative player statistics and how many there are, a game's hand history, the player list and
 * buy-in descriptions. Cumulative stats come by one of two paths. When a game-type, buy-in or
 * level filter or the flop-player exclusion is set, they are computed on the fly from player games
 * through the stats calculator. Otherwise stored rows are filtered, sorted and paged inside the
 * query. GetCumulativeStatsCount makes the same branch test and applies the same stored-row
 * filters as GetCumulativeStats.
 */
using StatsCalculator;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonLibStandard;
using HandHistoryProcessorInterface;
using DataLayerInterface;
using PokerEvalStandard;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using PokerShowdown_BusinessLogic_Interface;

namespace PokerShowdown_BusinessLogic
{
    public partial class Model : IModel
    {
        #region StatsCalculation

        /// <summary>
        /// Returns the highest ExEq among processable players for the given round. Because the
        /// running maximum starts at 0, the result is 0 when there are no processable players or
        /// when every equity is zero or negative.
        /// </summary>
        private float GetMaxEquity(Game current_game, eGameRound round)
        {
            float max_equity = 0;
            foreach (PlayerGame y in current_game.PlayerGames.Where(x => x.processable))
            {
                if (y.PlayerRounds[(int)round].ExEq > max_equity)
                {
                    max_equity = y.PlayerRounds[(int)round].ExEq;
                }
            }
            return max_equity;
        }

        /// <summary>
        /// Finds the players whose bet in the deciding round was marked good and who share the top
        /// equity for that round, returning every tied player rather than one.
        /// </summary>
        private List<PlayerGame> PlayersWithGreatestEquity(Game current_game)
        {
            float max_equity = 0;
            // The current round is the default, and BBRound replaces it whenever it holds a value.
            var round = current_game.CurrentRound;
            if (current_game.BBRound != null && current_game.BBRound != null)
            {
                round = (eGameRound)current_game.BBRound;
            }
            // Only players with GoodBet equal to 1 set the maximum. If none of them has equity
            // above 0, the maximum stays 0 and the final filter returns only good-bet players
            // whose equity is exactly 0.
            foreach (PlayerGame y in current_game.PlayerGames.Where(x => x.processable))
            {
                if (y.PlayerRounds[(int)round].GoodBet == 1 && y.PlayerRounds[(int)round].ExEq > max_equity)
                {
                    max_equity = y.PlayerRounds[(int)round].ExEq;
                }
            }
            // Exact float equality works here because max_equity was copied from one of these same
            // ExEq values rather than computed.
            return current_game.PlayerGames.Where(x => x.processable && x.PlayerRounds[(int)round].GoodBet == 1 && x.PlayerRounds[(int)round].ExEq == max_equity).ToList();
        }

        /// <summary>
        /// Returns one page of cumulative stats rows. Filters that the stored rows cannot express
        /// force a live calculation. Otherwise the stored table is queried directly.
        /// </summary>
        public List<CumulativeStats> GetCumulativeStats(IShowdownRepository repo, FilterAndOptions filtersAndOptions, CumulativeStatsOptions csOptions, PagingInfo pagingInfo = null, Action<int> progressCallback = null)
        {
            List<CumulativeStats> ret = new List<CumulativeStats>();

            repo.AutoDetectChangesEnabled = false;
            if (!String.IsNullOrEmpty(filtersAndOptions.SelectedGameType) || !String.IsNullOrEmpty(filtersAndOptions.SelectedBuyInKey) || !String.IsNullOrEmpty(filtersAndOptions.SelectedLevelKey) || filtersAndOptions.exclude_more_flop_players_than_showdown)
            {
                    // This writes to the caller's csOptions object. As a result, every
                    // RecalculateAllPeriods test in the paging branches below is false, and the
                    // period string alone picks the branch.
                    csOptions.RecalculateAllPeriods = false;
                    // Only player games with non-empty hole cards count toward the hand totals
                    // that decide which players fill a page.
                    IQueryable<PlayerGame> t = repo.PlayerGamesNoTracking.Where(g => (g.HoleCards ?? "") != "");
                    repo.AutoDetectChangesEnabled = false;
                    // pOptions, including the progress callback, reaches only the
                    // CalculateCumulativeStatsBatch call below. The paged calculator path does not
                    // receive it.
                    IProcessingOptions pOptions = new ProcessingOptions();
                    pOptions.StoreInDatabase = false;   //optional since doing cumulative stats
                    pOptions.UseParallelProcessing = csOptions.UseParallelProcessing;
                    pOptions.Progress = new Progress() { Callback = progressCallback };

                    List<string> player_keys = null;
                    if (filtersAndOptions.SelectedPlayerKeys != null && filtersAndOptions.SelectedPlayerKeys.Count > 0)
                    {
                        player_keys = filtersAndOptions.SelectedPlayerKeys;

                    } else if (pagingInfo != null && pagingInfo.CurrentPage >= 1 && pagingInfo.ItemsPerPage > 0)
                    {
                        // An empty period or Per_Day groups by player and day. The keys are
                        // ordered by most recent day, then by hand count. A player with rows on
                        // several days can appear once per day group, so a key may repeat within a
                        // page. For example, page 3 with 20 items per page skips 40 groups and
                        // takes the next 20 keys.
                        if (csOptions.RecalculateAllPeriods || String.IsNullOrEmpty(csOptions.CumulativeStatsPeriod) || csOptions.CumulativeStatsPeriod.Equals("Per_Day", StringComparison.OrdinalIgnoreCase))
                        {
                            //get the keys using pagingInfo here
                            player_keys = t
                                .GroupBy(x => new { x.PlayerKey, x.Day })
                                .Select(x => new { x.Key.PlayerKey, x.Key.Day, NS = x.Count() })
                                .OrderByDescending(a => a.Day)
                                .ThenByDescending(b => b.NS)
                                .Select(x => x.PlayerKey)
                                .Skip((pagingInfo.CurrentPage - 1) * pagingInfo.ItemsPerPage)
                                .Take(pagingInfo.ItemsPerPage)
                                .ToList();
                        }
                        else if (csOptions.RecalculateAllPeriods || String.IsNullOrEmpty(csOptions.CumulativeStatsPeriod) || csOptions.CumulativeStatsPeriod.Equals("Per_Month", StringComparison.OrdinalIgnoreCase))
                        {
                            //get the keys using pagingInfo here
                            player_keys = t
                                .GroupBy(x => new { x.PlayerKey, x.Month })
                                .Select(x => new { x.Key.PlayerKey, x.Key.Month, NS = x.Count() })
                                .OrderByDescending(a => a.Month)
                                .ThenByDescending(b => b.NS)
                                .Select(x => x.PlayerKey)
                                .Skip((pagingInfo.CurrentPage - 1) * pagingInfo.ItemsPerPage)
                                .Take(pagingInfo.ItemsPerPage)
                                .ToList();
                        }
                        else if (csOptions.RecalculateAllPeriods || String.IsNullOrEmpty(csOptions.CumulativeStatsPeriod) || csOptions.CumulativeStatsPeriod.Equals("All_Time", StringComparison.OrdinalIgnoreCase))
                        {
                            //get the keys using pagingInfo here
                            player_keys = t
                                .GroupBy(x => (x.PlayerKey))
                                .Select(x => new { x.Key, NS = x.Count() })
                                .OrderByDescending(b => b.NS)
                                .Select(x => x.Key)
                                .Skip((pagingInfo.CurrentPage - 1) * pagingInfo.ItemsPerPage)
                                .Take(pagingInfo.ItemsPerPage)
                                .ToList();
                        }
                    }


                    ProcessingResults res = null;

                    if (player_keys != null)
                    {
                        // The batch calculator reads the player keys through filtersAndOptions, so
                        // they are assigned there before the call, and the caller's own list is
                        // put back after it.
                        List<string> selectedPlayerKeys = filtersAndOptions.SelectedPlayerKeys;
                        filtersAndOptions.SelectedPlayerKeys = player_keys;
                        res = _statsCalculator.CalculateCumulativeStatsLinqToSqlBatch(filtersAndOptions, csOptions, pagingInfo);
                        res.CumulativeStats = _statsCalculator.MergeResults(res.CumulativeStats);
                        filtersAndOptions.SelectedPlayerKeys = selectedPlayerKeys;
                    }
                    else
                    {
                        // No player keys were selected or derived, so the whole filtered set is
                        // calculated in one batch with progress reporting.
                        res = CalculateCumulativeStatsBatch(null, filtersAndOptions, pOptions, csOptions);
                    }
                ret = res.CumulativeStats;
                // Sorting relies on the comparison that CumulativeStats defines for itself,
                // applied in memory to both calculator paths.
                ret.Sort();
            }
            else
            {
                IQueryable<CumulativeStats> query = repo.CumulativeStatsNoTracking;
                // SelectedPlayerKeys must not be null here, because Count is read without a check.
                if (filtersAndOptions.SelectedPlayerKeys.Count > 0)
                {
                    query = query.Where(x => filtersAndOptions.SelectedPlayerKeys.Contains(x.PlayerKey));
                }
                if (!String.IsNullOrEmpty(filtersAndOptions.SelectedPlayerKey))
                {
                    // Despite its name, SelectedPlayerKey is matched against the player's name,
                    // not against a key.
                    query = query.Where(x => filtersAndOptions.SelectedPlayerKey == x.Player.PlayerName);
                }
                if (!String.IsNullOrEmpty(filtersAndOptions.SelectedSiteKey))
                {
                    query = query.Where(x => x.Player.SiteKey == filtersAndOptions.SelectedSiteKey);
                }
                if (filtersAndOptions.Timestamp != null && filtersAndOptions.Timestamp.HasValue)
                {
                    query = query.Where(x => x.TimestampDt == filtersAndOptions.Timestamp.Value);
                }

                // SelectedMode must exactly match a CumulativeStatsType member name. Otherwise
                // Enum.Parse throws before any query runs.
                var res = (CumulativeStatsType)Enum.Parse(typeof(CumulativeStatsType), filtersAndOptions.SelectedMode);
                query = query.Where(x => x.Type == res);
                // All-time rows are narrowed to the "All_Time" timestamp string and ranked by game
                // count. Periodic rows come newest period first, then by game count within a
                // period.
                if (res == CumulativeStatsType.AllTime)
                {
                    query = query.Where(x => x.TimestampStr == "All_Time");
                    query = query
                    .OrderByDescending(x => x.NG);
                }
                else
                {
                    query = query
                    .OrderByDescending(x => x.TimestampDt)
                    .ThenByDescending(y => y.NG);
                }

                // A null or non-positive page setting returns every matching row.
                if (pagingInfo != null && pagingInfo.CurrentPage >= 1 && pagingInfo.ItemsPerPage > 0)
                {
                    query = query.Skip((pagingInfo.CurrentPage - 1) * pagingInfo.ItemsPerPage)
                        .Take(pagingInfo.ItemsPerPage);
                }
                ret = query.ToList();
            }
            return ret;
        }

        /// <summary>
        /// Counts the rows that GetCumulativeStats would return across all pages, using the same
        /// branch test and filters.
        /// </summary>
        public int GetCumulativeStatsCount(IShowdownRepository repo, FilterAndOptions filtersAndOptions, CumulativeStatsOptions csOptions)
        {
            int count = 0;
            repo.AutoDetectChangesEnabled = false;
            if (!String.IsNullOrEmpty(filtersAndOptions.SelectedGameType) || !String.IsNullOrEmpty(filtersAndOptions.SelectedBuyInKey) || !String.IsNullOrEmpty(filtersAndOptions.SelectedLevelKey) || filtersAndOptions.exclude_more_flop_players_than_showdown)
            {
                    csOptions.RecalculateAllPeriods = false;
                    IProcessingOptions pOptions = new ProcessingOptions();
                    pOptions.StoreInDatabase = false;   //optional since doing cumulative stats
                    pOptions.UseParallelProcessing = csOptions.UseParallelProcessing;

                    // The live path calculates every period without paging or progress reporting.
                    // It then keeps only the rows whose type matches the selected mode, so it
                    // costs as much as an unpaged GetCumulativeStats call.
                    ProcessingResults res = CalculateCumulativeStatsBatch(null, filtersAndOptions, pOptions, csOptions);

                    var type = (CumulativeStatsType)Enum.Parse(typeof(CumulativeStatsType), filtersAndOptions.SelectedMode);
                    count = res.CumulativeStats.Where(x => x.Type == type).Count();
            }
            else
            {
                IQueryable<CumulativeStats> query = repo.CumulativeStatsNoTracking;
                if (filtersAndOptions.SelectedPlayerKeys.Count > 0)
                {
                    query = query.Where(x => filtersAndOptions.SelectedPlayerKeys.Contains(x.PlayerKey));
                }
                if (!String.IsNullOrEmpty(filtersAndOptions.SelectedPlayerKey))
                {
                    query = query.Where(x => filtersAndOptions.SelectedPlayerKey == x.Player.PlayerName);
                }
                if (!String.IsNullOrEmpty(filtersAndOptions.SelectedSiteKey))
                {
                    query = query.Where(x => x.Player.SiteKey == filtersAndOptions.SelectedSiteKey);
                }
                if (filtersAndOptions.Timestamp != null && filtersAndOptions.Timestamp.HasValue)
                {
                    query = query.Where(x => x.TimestampDt == filtersAndOptions.Timestamp.Value);
                }

                var res = (CumulativeStatsType)Enum.Parse(typeof(CumulativeStatsType), filtersAndOptions.SelectedMode);
                query = query.Where(x => x.Type == res);
                if (res == CumulativeStatsType.AllTime)
                {
                    query = query.Where(x => x.TimestampStr == "All_Time");
                    query = query
                    .OrderByDescending(x => x.NG);
                }
                else
                {
                    query = query
                    .OrderByDescending(x => x.TimestampDt)
                    .ThenByDescending(y => y.NG);
                }
                // The ordering above does not change the count. The count runs in the data store
                // over the filtered, unpaged query.
                count = query.Count();
            }
            return count;
        }


        /// <summary>
        /// Opens a repository of its own from the factory and disposes it when the method returns.
        /// First runs the query before disposal, and it throws if the game has no stored hand
        /// history.
        /// </summary>
        public HandHistory GetHandHistory(Game game)
        {
            using (IShowdownRepository repo = _serviceProvider.GetService<IContextFactory>().Create())
            {
                return repo.HandHistoriesNoTracking
                    .Where(x => x.GameKey == game.Key)
                    .First();
            }
        }

        public List<Player> GetPlayerList(IShowdownRepository repo, FilterAndOptions filters)
        {
            List<Player> players = new List<Player>();
            IQueryable<Player> q = repo.PlayersNoTracking;

            if (!String.IsNullOrEmpty(filters.SelectedSiteKey))
            {
                q = q.Where(x => x.SiteKey == filters.SelectedSiteKey);
            }

            // A blank player with empty strings is always placed first, ahead of the database
            // players, so the list is never empty.
            players.Add(new Player(String.Empty, String.Empty));
            // Distinct runs before the sort, and the sort uses PlayerNameDisplay rather than
            // PlayerName.
            List<Player> player_list_db = q.Distinct().OrderBy(x => x.PlayerNameDisplay).ToList();   //order by display because its what the users will see
            players.AddRange(player_list_db);

            return players;
        }

        public List<string> GetBuyIns(IShowdownRepository repo, string gameType)
        {
            // Descriptions are returned in ordinal-free default string order as the data store
            // sorts them. A game type keeps the buy-ins of its games only.
            var buyIns = repo.BuyInsNoTracking;
            // The games set is only referenced inside the filter, where it becomes a subquery that
            // keeps a buy-in when at least one game with the requested type uses its key.
            var games = repo.GamesNoTracking;
            if (!String.IsNullOrEmpty(gameType))
                buyIns = buyIns.Where(b => games.Any(g => g.BuyInKey == b.Key && g.GameType == gameType));
            // With an empty or null game type, the descriptions of all buy-ins are returned.
            // Duplicate descriptions are not removed.
            return buyIns.Select(n => n.Description).OrderBy(x => x).ToList();
        }
        #endregion
    }
}
