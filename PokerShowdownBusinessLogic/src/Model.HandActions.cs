/*
 * Reads hand-history files into games, saves their shared reference data and cumulative stats, and
 * keeps a running chip and pot account while a hand is replayed. ProcessFile and ProcessFileStream
 * turn a file into a ProcessingResults, with players, player-games and hand histories keyed by
 * entity Key. The reconcile methods merge parsed entities into the repository with automatic
 * change detection off: a match by Key is updated in place, otherwise the entity is added and
 * remembered so later duplicates in the same run update it instead. The action methods stage each
 * player's chips in pending_chips and StandingBet, and ReconcilePots later moves those staged
 * chips into the main pot and side pots.
 */
using CommonLibStandard;
using DataLayerInterface;
using HandHistoryProcessorInterface;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using static CommonLibStandard.Utility;

namespace PokerShowdown_BusinessLogic
{
    public partial class Model : PokerShowdown_BusinessLogic_Interface.IModel
    {

        private void ReconcileLevelsBuyInsAndSites(ProcessingResults results_current_directory, IProcessingOptions options)
        {
            using (var _repository = _serviceProvider.GetService<IContextFactory>().Create())
            {
                // Several PlayerGames point at one Game, so grouping by Key and keeping the last
                // entry gives one Game per hand; for example, nine player-games of one hand yield
                // a single Game.
                List<Game> new_games = results_current_directory.PlayerGames.Values.Select(pg => pg.Game).GroupBy(x => x.Key).Select(y => y.Last()).ToList();
                // This must be set before the ReconcileEntity calls, because that method marks
                // Added or Modified states by hand only while change detection is off.
                _repository.AutoDetectChangesEnabled = false;
                options.StatusCallback?.Invoke("Updating levels, buyins, sites, handhistories in database");
                Dictionary<string, Game> new_games_dict = new_games.GroupBy(x => x.Key).Select(y => y.Last()).ToDictionary(z => z.Key, z => z);
                var newSites = new_games.Select(x => x.Site).ToList().GroupBy(s => s.Key).Select(y=>y.Last()).ToList();
                Dictionary<string, Site> new_sites_dict = newSites.ToDictionary(z => z.Key, z=>z);
                // The existing dictionaries are loaded once for the whole run and ReconcileEntity
                // adds new entities to them, so a second game with the same site, buy-in or level
                // key updates the first one rather than inserting it twice.
                Dictionary<string, Site> existing_sites_dict = _repository.SitesNoTracking.ToDictionary(x => x.Key, x => x);
                var newBuyins = new_games.Select(x => x.BuyIn).ToList().GroupBy(x => x.Key).Select(y => y.Last()).ToList();
                Dictionary<string, BuyIn> new_buyins_dict = newBuyins.ToDictionary(z => z.Key, z=>z);
                Dictionary<string, BuyIn> existing_buyins_dict = _repository.BuyIns.ToDictionary(x => x.Key, x => x);
                var newLevels = new_games.Select(x => x.Level).ToList().GroupBy(x => x.Key).Select(y => y.Last()).ToList();
                Dictionary<string, Level> new_levels_dict = newLevels.ToDictionary(z => z.Key, z => z);
                Dictionary<string, Level> existing_levels_dict = _repository.LevelsNoTracking.ToDictionary(x => x.Key, x => x);
                Dictionary<string, HandHistory> new_handhistories_dict = new_games_dict.Select(g=>g.Value.HandHistory).ToList().GroupBy(x => x.Key).Select(y => y.Last()).ToDictionary(z => z.Key, z=>z);
                const int CHUNK_SIZE = 10;
                int lastPercentSent = 0;
                // For example, 25 games give Ceiling(2.5) = 3 chunks of 10, 10 and 5; with no
                // games the loop is skipped, but SaveChanges and the progress reset still run.
                int totalSteps = (int)Math.Ceiling(((float)new_games.Count) / CHUNK_SIZE);
                for (int iStep = 0; iStep < totalSteps; iStep++)
                {
                    List<Game> new_games_slice = new_games.Skip(iStep * CHUNK_SIZE).Take(CHUNK_SIZE).ToList();
                    List<string> gameKeys = new_games_slice.Select(pg => pg.Key).ToList();
                    Dictionary<string,HandHistory> existing_handhistories_dict = _repository.HandHistoriesNoTracking.Where(hh=>gameKeys.Contains(hh.Key)).ToDictionary(x => x.Key, x => x);

                    // The callbacks run whether the entity was matched or newly added, so after
                    // this loop every game in the chunk has null Level, BuyIn and Site references;
                    // null references are skipped entirely.
                    foreach (Game newGame in new_games_slice)
                    {
                        // Game: Level
                        ReconcileEntity(_repository, existing_levels_dict, newGame.Level, () => newGame.Level = null, true);

                        // Game: Buyin
                        ReconcileEntity(_repository, existing_buyins_dict, newGame.BuyIn, () => newGame.BuyIn = null, true);

                        // Game: Site
                        ReconcileEntity(_repository, existing_sites_dict, newGame.Site, () => newGame.Site = null, true);
                    }

                    if (options.Progress?.Callback != null)
                    {
                        // The percentage is taken before the current step counts, so three steps
                        // report 0, 33 and 66; 0 is never sent because lastPercentSent starts at
                        // 0, and 100 is never reached here.
                        int percentDone = iStep * 100 / totalSteps;
                        if (percentDone != lastPercentSent)
                        {
                            options.Progress.Callback(percentDone);
                            lastPercentSent = percentDone;
                        }
                    }
                }

                // All chunks are saved in one call, so a failure here loses the whole run's level,
                // buy-in and site changes.
                _repository.SaveChanges();
                if (options != null)
                {
                    // Progress is reset to 0 once the save has finished.
                    options.Progress?.Callback?.Invoke(0);
                }
            }
        }

        private void ReconcileCumulativeStatsBatch(List<CumulativeStats> newCumulativeStats, IProcessingOptions options, CumulativeStatsOptions csOptions)
        {
            using (var repo = _serviceProvider.GetService<IContextFactory>().Create())
            {
                repo.AutoDetectChangesEnabled = false;
                // Despite its name, this holds the number of stats entries, not a set of keys.
                var allKeys = newCumulativeStats.Select(pg => pg.Key).Count();
                int batchSize = csOptions.BatchSize;

                // For example, 250 stats with a batch size of 100 give Ceiling(2.5) = 3 batches of
                // 100, 100 and 50.
                int totalBatches = (int)Math.Ceiling((float)allKeys / batchSize);
                if (totalBatches == 0)
                {  // We might have gotten here just to record files processed from the cumulative options, keep this at 1 for granularity of progress
                    totalBatches++; 
                }
                ProgressTracker progressTracker = new ProgressTracker(options.Progress?.Callback, totalBatches);

                for (int batchNo = 0; batchNo < totalBatches; batchNo++)
                {
                    List<CumulativeStats> currentBatch = newCumulativeStats.Skip(batchNo * batchSize).Take(batchSize).ToList();
                    var pKeyBatch = currentBatch.Select(pg => pg.Key).ToList();
                    // Only the keys in this batch are looked up, so each query stays bounded by
                    // the batch size instead of loading the whole table.
                    Dictionary<string, CumulativeStats> cumulativeStatsDictionary = repo.CumulativeStatsNoTracking.Where(cs => pKeyBatch.Contains(cs.Key)).ToDictionary(z=>z.Key, z=>z);

                    foreach (CumulativeStats newCs in currentBatch)
                    {
                        // The Player reference is cleared first, so the stats object reaches the
                        // repository with no player attached.
                        newCs.Player = null;
                        ReconcileEntity(repo, cumulativeStatsDictionary, newCs, () =>
                        {
                            repo.Detach(newCs?.Player);
                        }, true);
                    }

                    // Saving after every batch means that batches already saved stay saved if a
                    // later batch throws.
                    repo.SaveChanges();

                    if (progressTracker.CallBack != null)
                    {
                        progressTracker.NumberProcessed++;
                        // The callback fires only when the percentage computed by ProgressTracker
                        // changes, so repeated values are not resent.
                        if (progressTracker.PreviousPercentComplete != progressTracker.PercentComplete)
                        {
                            progressTracker.CallBack(progressTracker.PercentComplete);
                            progressTracker.PreviousPercentComplete = progressTracker.PercentComplete;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Merges one entity into the tracked set by Key. A null entity is ignored and its callback
        /// is not run. On a match, the values are copied onto the existing object, which is
        /// attached if untracked and marked Modified. Otherwise the new object is added and stored
        /// under its Key. The state changes apply only when changeState is true and automatic
        /// change detection is off.
        /// </summary>
        void ReconcileEntity<T1>(IShowdownRepository repo, Dictionary<string,T1> existingItems, T1 newEntity, Action setRelationship, bool changeState = false)
            where T1 : class, IDbObject
        {
            if (newEntity != null)
            {
                if (existingItems.ContainsKey(newEntity.Key))
                {
                    var existingEntity = existingItems[newEntity.Key];
                    existingEntity.CopyFrom(newEntity);
                    if (changeState && !repo.AutoDetectChangesEnabled)
                    {
                        if (!repo.ExistsInContext(existingEntity))
                        {
                            repo.Attach(existingEntity);
                        }
                        // The dictionary entry may be an object added earlier in this same run by
                        // the branch below; this check keeps that pending insert from being
                        // switched to Modified.
                        if (!repo.IsAdded(existingEntity))
                        {
                            repo.SetModified(existingEntity);
                        }
                    }
                    
                    setRelationship();
                }
                else
                {
                    repo.Add(newEntity);
                    // Recording the new entity under its Key makes any later entity with the same
                    // Key in this run take the update branch above.
                    existingItems[newEntity.Key] = newEntity;
                    if (changeState && !repo.AutoDetectChangesEnabled && !repo.IsModified(newEntity))
                    {
                        repo.SetAdded(newEntity);
                    }
                    setRelationship();
                }
            }
        }

        /// <summary>
        /// Opening the file happens outside the try block, so a missing or locked file throws to
        /// the caller. Errors raised while hashing or parsing are logged and returned in the
        /// result, and they are also added to results_current_directory.
        /// </summary>
        private ProcessingResults ProcessFile(string full_path_filename, ProcessingResults results_current_directory, IProcessingOptions options)
        {
            ProcessingResults results_current_file = new ProcessingResults();
            using (var fs = File.OpenRead(full_path_filename))
            {
                try
                {
                    string fileHash = CommonLibStandard.Utility.GetFileHash(full_path_filename);
                    results_current_file = ProcessFileStream(fs, full_path_filename, fileHash);
                    if (options != null)
                    {
                        // number_files_processed is 1 only when the processor found at least one
                        // game text in the stream, so empty files do not advance progress.
                        options.Progress?.AddNumberFinished(results_current_file.number_files_processed);
                    }
                }
                catch (Exception ex)
                {
                    string msg = string.Format("Exception caught in Model::ProcessHandHistoriesAsync\nFile {0}\nException: {1}\nStack trace {2}\n\n"
                        , full_path_filename, ex.Message, ex.StackTrace);
                    _log.LogError(msg);
                    results_current_file.Exceptions.Add(new FileProcessingException(msg, full_path_filename));
                    results_current_directory.AccumulateResults(results_current_file);
                }
            }
            return results_current_file;
        }

        /// <summary>
        /// Splits the stream into game texts and keeps only those the processor recognises.
        /// processGames is run on the kept texts, and the games it returns are indexed by Key into
        /// a fresh ProcessingResults. Any exception is logged and stored in the result instead of
        /// being thrown.
        /// </summary>
        private ProcessingResults ProcessFileStream(Stream stream, string fileName, string fileHash)
        {
            List<Game> games = new List<Game>();
            ProcessingResults results_current_file = new ProcessingResults();
            IHandHistoryProcessor hhp = _serviceProvider.GetRequiredService<IHandHistoryProcessor>();
            List<Game> all_games = new List<Game>();
            ulong totalHands = 0;
            Dictionary<string, PlayerGame> startingPlayers = new Dictionary<string, PlayerGame>();
            Dictionary<string, PlayerGame> endingPlayers = new Dictionary<string, PlayerGame>();
            string errmsg;
            try
            {
                List<StringBuilder> games_strings = hhp.ReadGames(stream);
                var processableGameStrings = new List<StringBuilder>();
                if (games_strings.Count > 0)
                {
                    foreach (var item in games_strings)
                    {
                        // Splitting on both \r and \n leaves an empty entry inside every CRLF
                        // pair; for example, "A\r\nB" gives "A", "", "B", and the filter below
                        // reduces it to "A", "B". That makes the five-line support check see five
                        // real lines.
                        var eachline = item.ToString().Split(new char[] { '\r', '\n' });
                        eachline = eachline.Where(x => !String.IsNullOrEmpty(x)).ToArray();
                        // Games with fewer than five non-empty lines are dropped before the
                        // support check is called.
                        if (eachline.Length >= 5 && hhp.isSupported(eachline.Take(5).ToArray()))
                        {
                            processableGameStrings.Add(item);
                        }
                    }
                    if (processableGameStrings.Count > 0)
                    {
                        // The games read below are the ones in the list passed to processGames; if
                        // no text is supported, that list stays empty.
                        results_current_file = hhp.processGames(processableGameStrings, games, fileName, fileHash);
                    }
                    else
                    {
                        if (stream is FileStream fileStream) { 
                            errmsg = string.Format("Not a hand history of a supported site: {0}\n", fileStream.Name);
                        } else
                        {
                            errmsg = "Not a hand history of a supported site\n";
                        } 
                        _log.LogInformation(errmsg);
                    }
                    all_games.AddRange(games);
                    // The file counts as processed whenever it held any game text, even if no game
                    // was supported.
                    results_current_file.number_files_processed++;
                    foreach (Game cur_game in games)
                    {
                        foreach (var pg_entry in cur_game.PlayerGames)
                        {
                            // Assignment by Key lets a later duplicate overwrite an earlier one
                            // without throwing, unlike Add.
                            results_current_file.Players[pg_entry.Key] = pg_entry.Player;
                            results_current_file.PlayerGames[pg_entry.Key] = pg_entry;
                        }
                        HandHistory hh = cur_game.HandHistory;
                        results_current_file.HandHistories[hh.Key] = hh;
                    }
                }
            }
            catch (Exception ex)
            {
                errmsg = "Exception: " + ex.Message + Environment.NewLine
                + "File: " + fileName + Environment.NewLine
                + "InnerException: " + ex.InnerException?.Message + Environment.NewLine
                + "StackTrace: " + ex.StackTrace + Environment.NewLine
                + Environment.NewLine;
                _log.LogError(errmsg);
                results_current_file.Exceptions.Add(new FileProcessingException(errmsg,fileName));
            }

            return results_current_file;
        }


        /// <summary>
        /// The ante leaves the stack and goes straight into the main pot, Pots[0]. Blinds and bets
        /// instead wait in pending_chips until ReconcilePots.
        /// </summary>
        public void ProcessAnte(Game current_game, float amt, PlayerGame pg)
        {
            pg.chip_count -= amt;
            current_game.Pots[0] += amt;
            pg.amt_ante = amt;
        }

        public void ProcessGiantBlind(Game current_game, float amt, PlayerGame pg)
        {
            // The blind replaces, rather than adds to, the player's pending chips, and amt_blind
            // records it so ReconcilePots can separate it from voluntary money.
            pg.pending_chips = amt;
            pg.amt_blind = amt;
        }

        public void ProcessBlinds(Game current_game, float amt, PlayerGame pg)
        {
            pg.pending_chips = amt;
            pg.amt_blind = amt;
        }

        public void ProcessBigBlind(Game current_game, float amt, PlayerGame pg)
        {
            pg.pending_chips = amt;
            pg.amt_blind = amt;
        }

        public void ProcessSmallBlind(Game current_game, float amt, PlayerGame pg)
        {
            pg.pending_chips = amt;
            pg.amt_blind = amt;
        }

        public void ProcessCall(Game current_game, float amt, PlayerGame pg)
        {
            // A call adds amt on top of what is already pending and leaves StandingBet unchanged.
            pg.pending_chips += amt;
        }

        public void ProcessBet(Game current_game, float amt, PlayerGame pg)
        {
            // A bet sets both the player's pending amount and the amount others must match.
            pg.pending_chips = amt;
            current_game.StandingBet = amt;
        }

        public void ProcessRaiseAllinTo(Game current_game, float amt, PlayerGame pg)
        {
            // Here amt is an increment: with 20 pending and a StandingBet of 20, an amt of 50
            // gives 70 and 70. ProcessRaiseTo instead treats its amount as a total.
            pg.pending_chips += amt; // pending chips may have bets pending
            current_game.StandingBet += amt;
        }

        public void ProcessRaiseTo(Game current_game, float amt, PlayerGame pg)
        {
            // A raise to 60 with 20 already pending sets pending_chips to 60, not 80.
            pg.pending_chips = amt;
            current_game.StandingBet = amt;
        }

        public void ProcessUncalledBet(Game current_game, float amt, PlayerGame pg)
        {
            // For example, a bet of 100 with 60 returned uncalled leaves 40 pending and a
            // StandingBet of 40.
            pg.pending_chips -= amt;
            current_game.StandingBet -= amt;
        }


        /// <summary>
        /// Closes a betting round. First, each pending amount is recorded as that round's AmtVPIP,
        /// and players who folded in the blinds round lose their blind to the main pot. Then the
        /// distinct pending amounts, in ascending order, are used as levels: at each level every
        /// player still pending pays the difference from the previous level into the current pot.
        /// An all-in player caps the pot, so the next level opens a new side pot.
        /// </summary>
        public void ReconcilePots(Game current_game)
        {
            List<PlayerGame> pendingPlayergames = current_game.PlayerGames.Where(y => y.pending_chips > 0).OrderBy(x => x.pending_chips).ToList().Distinct().ToList();
            // Make Player Amt VPIP Calculations
            foreach (PlayerGame pg in pendingPlayergames)
            {
                if(current_game.CurrentRound == eGameRound.Blinds)
                {
                    // For example, 6 pending with a blind of 2 records an AmtVPIP of 4.
                    pg.PlayerRounds[(int)current_game.CurrentRound].AmtVPIP = pg.pending_chips - pg.amt_blind; // We will eventually roll the blinds back, so assume they are never subtracted from pending_chips 
                    // If this guy folded, then they won't get the chips after the blinds are returned
                    if (pg.folded == 1)
                    {
                        pg.pending_chips -= pg.amt_blind;
                        pg.chip_count -= pg.amt_blind;
                        current_game.Pots[0] += pg.amt_blind;
                    }
                }
                else
                {
                    pg.PlayerRounds[(int)current_game.CurrentRound].AmtVPIP = pg.pending_chips;
                }
            }

            // This is computed after the fold adjustment, so a folded player whose pending amount
            // was only the blind now has 0 and drops out of the levels.
            List<float> pendingChipAmts = pendingPlayergames.Where(y => y.pending_chips > 0).Select(x => x.pending_chips).Distinct().OrderBy(x => x).ToList();
            float prevChipAmounts = 0;

            // Chips continue into the newest pot unless NewSidePot was set, which may have
            // happened in an earlier round.
            int curPot = current_game.Pots.Count - 1;
            for(int iLevel = 0; iLevel<pendingChipAmts.Count; iLevel++)
            {
                if (current_game.NewSidePot)
                {
                    current_game.Pots.Add(0);
                    curPot++;
                    current_game.NewSidePot = false;
                }
                // Worked case: A has 2 pending and a stack of 2, while B and C each have 6
                // pending. The levels are [2, 6]. At level 1 each player pays 2, so the pot gains
                // 6, and A matches the all-in test and sets NewSidePot. At level 2 a new pot is
                // opened, and only B and C, who still have chips pending, pay 4 each into it, for
                // a total of 8.
                float curChipLevel = pendingChipAmts[iLevel] - prevChipAmounts;
                float potTotal = 0;
                foreach(PlayerGame cur_pg in current_game.PlayerGames.Where(pg => pg.pending_chips > 0))
                {
                    // A player whose whole pending amount is used up at this level and whose stack
                    // is no larger than it is all-in, so anything above this level must go to a
                    // new side pot. The check runs before this level's chips are subtracted, on
                    // what the lower levels left.
                    if (cur_pg.pending_chips == curChipLevel
                        && cur_pg.chip_count <= curChipLevel)
                    {
                        current_game.NewSidePot = true;
                    }
                    potTotal += curChipLevel;
                    cur_pg.pending_chips -= curChipLevel;
                    cur_pg.chip_count -= curChipLevel;
                    // inPots lists each pot index the player has paid into, with no duplicates, so
                    // a player is eligible only for those pots.
                    if (!cur_pg.inPots.Contains(curPot))
                    {
                        cur_pg.inPots.Add(curPot);
                    }
                }
                current_game.Pots[curPot] += potTotal;
                prevChipAmounts += curChipLevel;
            }
        }


        public int CountNumberAtShowdown(Game current_game)
        {
            int count = 0;
            foreach (PlayerGame pg in current_game.PlayerGames)
            {
                // Count the number of players who had cards shown their way
                if (pg.IsShowdown) { count++; }
            }
            return count;
        }

        public int CountNumberMucked(Game current_game)
        {
            int count = 0;
            foreach (PlayerGame pg in current_game.PlayerGames)
            {
                if (pg.mucked_cards) { count++; }
            }
            return count;
        }

        public int CountNumberWinners(Game current_game)
        {
            int count = 0;
            foreach (PlayerGame pg in current_game.PlayerGames)
            {
                // Any non-zero Won counts, so a negative value would also count as a winner.
                if (pg.Won != 0) { count++; }
            }
            return count;
        }

        public bool DetermineIfProcessableShowdown(Game current_game)
        {
            bool rVal = false;
            // A showdown is treated as processable only when at least two players can be
            // evaluated.
            if (current_game.IsShowdown && current_game.NumberProcessablePlayers >= 2)
            {
                rVal = true;
            }
            return rVal;
        }

        public void DetermineProcessablePlayers(Game current_game)
        {
            foreach (PlayerGame pg in current_game.PlayerGames)
            {
                // Only shown players with exactly two non-empty hole cards qualify; the flag is
                // never reset here, so a player flagged earlier stays flagged.
                if (pg.IsShowdown && pg.holeCards.Count == 2
                    && !String.IsNullOrEmpty(pg.holeCards[0])
                    && !String.IsNullOrEmpty(pg.holeCards[1]))
                {
                    pg.processable = true;
                }
            }
        }

        /// <summary>
        /// Returns every processable bad-beat player tied for the highest ExEq in the given round.
        /// With values 0.3, 0.5 and 0.5, the first player is replaced by the second, and the third
        /// is added on the tie. Because best_equity starts at 0, players with an ExEq of 0 are kept
        /// when no one is higher, and negative values are never kept. Ties use exact float
        /// equality.
        /// </summary>
        List<PlayerGame> DetermineBadBeatFavorites(Game current_game, eGameRound round)
        {
            List<PlayerGame> rVal = new List<PlayerGame>();
            float best_equity = 0;
            foreach (PlayerGame pg in current_game.BadBeatPlayers)
            {
                if (pg.processable)
                {
                    if (pg.PlayerRounds[(int)round].ExEq == best_equity)
                    {
                        rVal.Add(pg);
                    }
                    else if (pg.PlayerRounds[(int)round].ExEq > best_equity)
                    {
                        best_equity = pg.PlayerRounds[(int)round].ExEq;
                        rVal.Clear();
                        rVal.Add(pg);
                    }
                }
            }
            return rVal;
        }
    }
}
