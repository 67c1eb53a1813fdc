/*
 * Turns hand-history text files, or named streams, into processing results, stores them in the
 * database and refreshes cumulative statistics. Files and streams are handled one by one or as
 * parallel tasks, and each unit's ProcessingResults is merged into one aggregate. StoreResultsInDb
 * then runs the reconciliation steps under a lock and, when asked, calls
 * RecalculateCumulativeStats. That method computes per-player stats in batches through the stats
 * calculator, reconciles them, and finishes with database-wide stats. Repositories are created per
 * call from the injected service provider and disposed when the call ends, and progress and status
 * go back through callbacks on the processing options.
 */
using System.Collections.Generic;
using CommonLibStandard;
using PokerEvalStandard;
using System;
using System.Diagnostics;
using System.IO;
using DataLayerInterface;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Linq;
using StatsCalculator;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using PokerShowdown_BusinessLogic_Interface;
using PokerEvalCacheInterface;
using HandHistoryProcessorInterface;

namespace PokerShowdown_BusinessLogic
{
    public partial class Model : IModel
    {
        private const int PREFLOP = 0;

        // expected percentage of hands against a random hand that will be in the top for starting hands as defined by poker lounge
        // roughly 1/2 the fraction of hands in the deck that qualify as being in the top 
        private const float EXPECTED_PREMIUM_HAND_RATIO = 0.049773756F;

        // expected variance of the above ratio
        private const float EXPECTED_PREMIUM_HAND_VARIANCE = 0.04729633F;

        /// <summary>
        /// Static, so a single table mapping string keys to ProbabilitiesHU values is shared by
        /// every Model instance rather than held per object.
        /// </summary>
        public static Dictionary<string, ProbabilitiesHU> prob_lookup;

        private const float ODDS_WEIGHT_OFFSET = 50.0F;

        public const float TOLERANCE = 0.01F;

        /// <summary>
        /// Injected cache; ProcessDirectoryAsync reads its CacheInfo into the results only after
        /// every file has been processed and stored.
        /// </summary>
        private IPokerEvalCache _pokerEvalCache;

        public int dummy_var;

        public static object locker = new object();

        /// <summary>
        /// Progress callback taking an int; UpdateProgressBar replaces it, and the public setter
        /// allows the same directly.
        /// </summary>
        public Action<int> update_pb { get; set;}
        
        
        private ICommonLibLogger _log { get; set; }
        private IStatsCalculator _statsCalculator { get; set; }
        public int HHLimit { get; set; } =0;



        /// <summary>
        /// The 52 two-character card codes (rank character then suit letter), ordered by rank from
        /// 2 up to A and within each rank by h, d, c, s; being an initialized property, each
        /// instance starts with its own array.
        /// </summary>
        public string[] Cards { get; set; } =
            {"2h", "2d", "2c", "2s", "3h", "3d", "3c", "3s", "4h", "4d", "4c", "4s", "5h", "5d", "5c", "5s",
            "6h", "6d", "6c", "6s", "7h", "7d", "7c", "7s", "8h", "8d", "8c", "8s", "9h", "9d", "9c", "9s",
            "Th", "Td", "Tc", "Ts", "Jh", "Jd", "Jc", "Js",
            "Qh", "Qd", "Qc", "Qs", "Kh", "Kd", "Kc", "Ks", "Ah", "Ad", "Ac", "As"};

        /// <summary>
        /// Maps a card code to its numeric rank, with T=10, J=11, Q=12, K=13 and ace high at 14;
        /// for example "Qd" gives 12, and an unknown code makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        readonly Dictionary<string, int> card_rank = new Dictionary<string, int>()
        {
            {"As", 14},
            {"Ac", 14},
            {"Ad", 14},
            {"Ah", 14},
            {"Ks", 13},
            {"Kc", 13},
            {"Kd", 13},
            {"Kh", 13},
            {"Qs", 12},
            {"Qc", 12},
            {"Qd", 12},
            {"Qh", 12},
            {"Js", 11},
            {"Jc", 11},
            {"Jd", 11},
            {"Jh", 11},
            {"Ts", 10},
            {"Tc", 10},
            {"Td", 10},
            {"Th", 10},
            {"9s", 9},
            {"9c", 9},
            {"9d", 9},
            {"9h", 9},
            {"8s", 8},
            {"8c", 8},
            {"8d", 8},
            {"8h", 8},
            {"7s", 7},
            {"7c", 7},
            {"7d", 7},
            {"7h", 7},
            {"6s", 6},
            {"6c", 6},
            {"6d", 6},
            {"6h", 6},
            {"5s", 5},
            {"5c", 5},
            {"5d", 5},
            {"5h", 5},
            {"4s", 4},
            {"4c", 4},
            {"4d", 4},
            {"4h", 4},
            {"3s", 3},
            {"3c", 3},
            {"3d", 3},
            {"3h", 3},
            {"2s", 2},
            {"2c", 2},
            {"2d", 2},
            {"2h", 2}
         };

        /// <summary>
        /// Suit numbers h=0, d=1, c=2, s=3 for every rank, matching the suit order in Cards, so a
        /// card's index there is (rank - 2) * 4 + suit; for "Qd" that is (12 - 2) * 4 + 1 = 41,
        /// which is where "Qd" sits.
        /// </summary>
        readonly Dictionary<string, int> card_suit = new Dictionary<string, int>()
        {
            {"As", 3},
            {"Ac", 2},
            {"Ad", 1},
            {"Ah", 0},
            {"Ks", 3},
            {"Kc", 2},
            {"Kd", 1},
            {"Kh", 0},
            {"Qs", 3},
            {"Qc", 2},
            {"Qd", 1},
            {"Qh", 0},
            {"Js", 3},
            {"Jc", 2},
            {"Jd", 1},
            {"Jh", 0},
            {"Ts", 3},
            {"Tc", 2},
            {"Td", 1},
            {"Th", 0},
            {"9s", 3},
            {"9c", 2},
            {"9d", 1},
            {"9h", 0},
            {"8s", 3},
            {"8c", 2},
            {"8d", 1},
            {"8h", 0},
            {"7s", 3},
            {"7c", 2},
            {"7d", 1},
            {"7h", 0},
            {"6s", 3},
            {"6c", 2},
            {"6d", 1},
            {"6h", 0},
            {"5s", 3},
            {"5c", 2},
            {"5d", 1},
            {"5h", 0},
            {"4s", 3},
            {"4c", 2},
            {"4d", 1},
            {"4h", 0},
            {"3s", 3},
            {"3c", 2},
            {"3d", 1},
            {"3h", 0},
            {"2s", 3},
            {"2c", 2},
            {"2d", 1},
            {"2h", 0}
        };

        /// <summary>
        /// Resolves IContextFactory on every database call, so each public method gets its own
        /// repository and disposes it through its using block.
        /// </summary>
        private IServiceProvider _serviceProvider;

        /// <summary>
        /// Only stores the dependencies; no repository is opened and no file is touched until a
        /// processing method is called.
        /// </summary>
        public Model(IServiceProvider serviceProvider, IPokerEvalCache pokerEval, ICommonLibLogger log, IStatsCalculator statsCalculator)
        {
            this._serviceProvider = serviceProvider;
            this._pokerEvalCache = pokerEval;
            this._log = log;
            this._statsCalculator = statsCalculator;
        }

        /// <summary>
        /// Overwrites any earlier callback; passing null leaves update_pb null.
        /// </summary>
        public void UpdateProgressBar(Action<int> callback)
        {
            this.update_pb = callback;
        }



        /// <summary>
        /// Chooses the all-time cumulative stats row with the largest NG and loads the player with
        /// that key, returning null when the table is empty or no player matches.
        /// </summary>
        public async Task<Player> GetPlayerWithMostShowdownsAsync(bool useShowdowns)
        {
            string playerKey = string.Empty;
            Player player = null;

            using (IShowdownRepository repository = _serviceProvider.GetService<IContextFactory>().Create())
            {
                // Change detection is switched off because this method only queries and never
                // saves.
                repository.AutoDetectChangesEnabled = false;

                CumulativeStats stats = repository.CumulativeStatsAllTimeNoTracking.OrderByDescending(x => x.NG).FirstOrDefault();
                // stats is null when there are no all-time rows, and the null-conditional then
                // leaves playerKey null so the player lookup is skipped.
                playerKey = stats?.PlayerKey;

                // Fallback key is the player name followed by the site key, e.g. name "alpha" and
                // site key "7" give "alpha7"; it is built only when both parts are non-empty.
                if (playerKey == null && stats != null && !string.IsNullOrEmpty(stats.Player.PlayerName) && !string.IsNullOrEmpty(stats.Player.SiteKey))
                {
                    playerKey = stats.Player.PlayerName + stats.Player.SiteKey;
                }

                if (playerKey != null)
                {
                    player = repository.PlayersNoTracking.Where(x => x.Key == playerKey).FirstOrDefault();
                }
            }

            return player;
        }


        /// <summary>
        /// Lists the top-level .txt files and, only if options.MoveFiles is set, moves each one to
        /// the processed folder, counting successes in number_files_moved.
        /// </summary>
        public async Task<ProcessingResults> MoveFilesAsync(string directory, IProcessingOptions options)
        {
            ProcessingResults results = new ProcessingResults();

            var fileNames = Directory.EnumerateFiles(directory, "*.txt", SearchOption.TopDirectoryOnly).ToList();

            _log.LogInformation($"Found {fileNames.Count} files in {directory}\n");

            var orderedFiles = new DirectoryInfo(directory).GetFiles().OrderBy(f => f.LastWriteTime).ToList();
            // The loop bound is the smaller of the .txt count and the count of all files in the
            // directory; files are taken in EnumerateFiles order, and orderedFiles contributes
            // only its count.
            int number_files = Math.Min(orderedFiles.Count, fileNames.Count);

            for (int k = 0; k < number_files; k++)
            {
                string file = fileNames[k];

                if (options.MoveFiles)
                {
                    try
                    {
                        string status = $"Moving File: {file}\n";
                        _log.LogInformation(status);
                        // false selects the processed_by_ps destination, which MoveFile builds
                        // under local application data rather than inside the scanned directory.
                        MoveFile(file, false);
                        results.number_files_moved++;
                    }
                    catch (Exception e)
                    {
                        // A failed move is logged and the loop continues, so one locked or missing
                        // file does not stop the others, and it is not counted.
                        _log.LogError("Exception trying to move " + file + ": " + e.Message);
                    }
                }
            }

            return results;
        }


        /// <summary>
        /// Stream keys are paths such as "folder/name.txt"; the name and an optional hash are taken
        /// from the key, each stream is processed, and the merged results are stored in the
        /// database once at the end.
        /// </summary>
        public async Task<ProcessingResults> ProcessStreamsAsync(Dictionary<string, Stream> streams, FilterAndOptions filters, IProcessingOptions processingOptions, CumulativeStatsOptions csOptions)
        {
            ProcessingResults directoryResults = new ProcessingResults();
            int k = 0;

            try
            {
                Task<ProcessingResults>[] tasks = new Task<ProcessingResults>[streams.Count];

                foreach (var pair in streams)
                {
                    // With two or more segments the second is used, so "a/b/c.txt" gives "b"; a
                    // key without '/' is used whole, and an empty key yields an empty name.
                    string[] parts = pair.Key.Split('/');
                    string fileName = string.Empty;
                    string fileHash = string.Empty;

                    if (parts.Length >= 2)
                    {
                        fileName = parts[1];
                    }
                    else if (parts.Length == 1)
                    {
                        fileName = parts[0];
                    }

                    // Captures the 64 letters or digits, in either case, between the last
                    // underscore and ".txt"; when the name does not match, fileHash stays empty.
                    Regex hashRegex = new Regex("^.*_([0-9A-Z]{64}).txt", RegexOptions.IgnoreCase);
                    Match match = hashRegex.Match(fileName);
                    if (match.Success)
                    {
                        GroupCollection groups = match.Groups;
                        if (groups.Count == 2)
                        {
                            fileHash = groups[1].ToString();
                        }
                    }

                    if (processingOptions.UseParallelProcessing)
                    {
                        // k advances only here, so the task array is filled only in parallel mode;
                        // each lambda captures its own pair because foreach gives a fresh variable
                        // per iteration.
                        tasks[k++] = Task.Run(() =>
                        {
                            ProcessingResults results_file = ProcessFileStream(pair.Value, fileName, fileHash);
                            // Progress is reported from the worker thread as each stream finishes,
                            // so updates arrive in completion order rather than key order.
                            processingOptions.Progress?.AddNumberFinished(results_file.number_files_processed);
                            return results_file;
                        });
                    }
                    else
                    {
                        // The sequential path goes through ProcessFileStreamAsync, which wraps the
                        // same ProcessFileStream call and also logs "Task finished".
                        ProcessingResults results_file = await ProcessFileStreamAsync(pair.Value, fileName, fileHash);
                        processingOptions.Progress?.AddNumberFinished(results_file.number_files_processed);
                        directoryResults.AccumulateResults(results_file);
                    }
                }

                if (processingOptions.UseParallelProcessing)
                {
                    Task[] temp = tasks;
                    // WaitAll blocks this thread until every task ends and throws an
                    // AggregateException if any faulted; the finally below still disposes the
                    // streams before that exception leaves the method.
                    Task.WaitAll(temp);

                    foreach (var task in tasks)
                    {
                        directoryResults.AccumulateResults(task.Result);
                    }
                }

                _log.LogInformation("All tasks finished");
            }
            finally
            {
                // Streams are disposed only after all processing, including parallel tasks, has
                // ended, so no task reads a closed stream; the caller hands ownership of every
                // stream to this method.
                foreach (Stream stream in streams.Values)
                {
                    stream.Dispose();
                }
            }

            _log.LogInformation(string.Format($"Number of showdowns generated: {directoryResults.PlayerGames.Count}"));

            // Storing runs once over the merged results instead of once per stream, so
            // reconciliation sees every game from this call together.
            directoryResults = StoreResultsInDb(directoryResults, filters, processingOptions, csOptions);

            return directoryResults;
        }


        /// <summary>
        /// Player keys come from the distinct PlayerKey values of the query when one is given,
        /// otherwise from filters.SelectedPlayerKeys, and are split into batches of
        /// csOptions.BatchSize that are calculated sequentially or as parallel tasks.
        /// </summary>
        public ProcessingResults CalculateCumulativeStatsBatch(IQueryable<PlayerGame> playerGameQuery, FilterAndOptions filters, IProcessingOptions pOptions, CumulativeStatsOptions csOptions, bool dataMigration = false)
        {
            ProcessingResults results = new ProcessingResults();

            using (IShowdownRepository repository = _serviceProvider.GetService<IContextFactory>().Create())
            {
                pOptions.StatusCallback?.Invoke("Calculating cumulative stats");

                List<string> player_keys = filters.SelectedPlayerKeys;
                if (playerGameQuery != null)
                {
                    player_keys = playerGameQuery.GroupBy(n => n.PlayerKey).Select(g => g.Key).ToList();
                }

                int number_players = player_keys.Count();
                int batch_size = csOptions.BatchSize;
                // Ceiling division: 250 players with a batch size of 100 give ceiling(2.5) = 3
                // batches of 100, 100 and 50 keys.
                int number_batches = (int)Math.Ceiling((float)number_players / (float)batch_size);
                // Zero players still give one batch with an empty key list, so the calculator is
                // called once.
                if (number_batches == 0)
                {
                    number_batches++;
                }
                if (pOptions.UseStoredProcedure && number_players == 0)
                {
                    number_batches = 1;
                }

                List<Task<ProcessingResults>> tasks = new List<Task<ProcessingResults>>();
                // One tracker is shared by all batches and told the batch count, so progress is
                // measured across the whole run rather than per batch.
                ProgressTracker progress_tracker = new ProgressTracker(pOptions.Progress?.Callback, number_batches);

                for (int batch = 0; batch < number_batches; batch++)
                {
                    List<string> playerKeyBatch = player_keys.Skip(batch * batch_size).Take(batch_size).ToList();
                    // Each batch gets its own clone of the filters, so parallel tasks do not
                    // overwrite one another's SelectedPlayerKeys on a shared object.
                    FilterAndOptions batch_filters = filters.Clone() as FilterAndOptions;
                    batch_filters.SelectedPlayerKeys = playerKeyBatch;

                    if (pOptions.UseParallelProcessing)
                    {
                        if (pOptions.UseStoredProcedure)
                        {
                            // playerKeyBatch is declared inside the loop, so each task's lambda
                            // keeps its own list; creating the task and then calling Start makes
                            // it run on the thread pool as Task.Run would.
                            var task = new Task<ProcessingResults>(() => _statsCalculator.CalculateCumulativeStatsBatchSP(playerKeyBatch, progress_tracker, dataMigration));
                            tasks.Add(task);
                            task.Start();
                        }
                        else
                        {
                            var task = new Task<ProcessingResults>(() => _statsCalculator.CalculateCumulativeStatsLinqToSqlBatch(batch_filters, csOptions, null, progress_tracker, dataMigration));
                            tasks.Add(task);
                            task.Start();
                        }
                    }
                    else if (pOptions.UseStoredProcedure)
                    {
                        ProcessingResults batch_results = _statsCalculator.CalculateCumulativeStatsBatchSP(playerKeyBatch, progress_tracker, dataMigration);
                        results.AccumulateResults(batch_results);
                    }
                    else
                    {
                        ProcessingResults batch_results = _statsCalculator.CalculateCumulativeStatsLinqToSqlBatch(batch_filters, csOptions, null, progress_tracker, dataMigration);
                        results.AccumulateResults(batch_results);
                    }
                }

                if (pOptions.UseParallelProcessing)
                {
                    Task[] temp = tasks.ToArray();
                    Task.WaitAll(temp);

                    foreach (var task in tasks)
                    {
                        results.AccumulateResults(task.Result);
                    }
                }

                // Once every batch has finished, the progress callback is sent 0.
                if (pOptions.Progress?.Callback != null)
                {
                    pOptions.Progress.Callback(0);
                }

                // Only the non-stored-procedure path merges the accumulated per-batch
                // CumulativeStats through the stats calculator.
                if (!pOptions.UseStoredProcedure)
                {
                    results.CumulativeStats = _statsCalculator.MergeResults(results.CumulativeStats);
                }

                // An empty status string is sent at the end of the step, the same pattern the
                // other methods follow when their work finishes.
                pOptions.StatusCallback?.Invoke(string.Empty);
            }

            return results;
        }


        /// <summary>
        /// Builds a single database-wide CumulativeStats from the all-time rows, sets its
        /// NumberUploads to the hand-history row count and appends it to the returned results.
        /// </summary>
        public ProcessingResults CalculateDbStats(IProcessingOptions options)
        {
            ProcessingResults results = new ProcessingResults();

            using (IShowdownRepository repository = _serviceProvider.GetService<IContextFactory>().Create())
            {
                options.StatusCallback?.Invoke("Calculating database stats");

                // The all-time filter is passed as an unexecuted query, so the stats calculator
                // decides how and when it is evaluated.
                CumulativeStats db_stats = _statsCalculator.CalculateCumulativeDBStatsSQL(repository.CumulativeStatsNoTracking.Where(cs => cs.Type == CumulativeStatsType.AllTime));

                // The count from the scalar query comes back in the number_updates field of the
                // returned results.
                ProcessingResults scalar_results = repository.ExecuteScalarSQL("select count(*) from handhistories", repository.ConnectionString);

                // GetService returns null when no ILogger is registered, which is why the logging
                // is guarded.
                ILogger logger = _serviceProvider.GetService<ILogger>();
                if (logger != null)
                {
                    logger.LogInformation(string.Format($"Scalar query returned {scalar_results.number_updates}"));
                    logger.LogInformation($"DbStats Type: {db_stats.Type}, PlayerName: {db_stats.Player.PlayerName}, Site: {db_stats.Player.Site}, TimestampStr: {db_stats.TimestampStr}");
                }

                db_stats.NumberUploads = scalar_results.number_updates;

                repository.CumulativeStatsNoTracking.Where(cs => cs.Type == CumulativeStatsType.Database).SingleOrDefault();

                List<CumulativeStats> stats_list = new List<CumulativeStats>();
                stats_list.Add(db_stats);
                results.CumulativeStats.AddRange(stats_list);

                options.StatusCallback?.Invoke(string.Empty);

                repository.SaveChanges();
            }

            return results;
        }


        /// <summary>
        /// Times the whole run, prepares the output folders when files are to be moved, processes
        /// every top-level .txt file and attaches cache info and elapsed time to the results.
        /// </summary>
        public async Task<ProcessingResults> ProcessDirectoryAsync(string directory, FilterAndOptions filters, IProcessingOptions options, CumulativeStatsOptions csOptions)
        {

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            
            string status = $"Processing Directory: {directory}\n";
            _log.LogInformation(status);
            options.StatusCallback?.Invoke(status);

            

            // These folders live inside the scanned directory, whereas MoveFile writes to folders
            // of the same names under local application data.
            var PROCESSED_FOLDER = Path.Combine(directory, "processed_by_ps");
            var PROCESS_EXCEPTIONS_FOLDER = Path.Combine(directory, "exceptions");


            if (options.MoveFiles)
            {
                if(!Directory.Exists(PROCESSED_FOLDER))
                    Directory.CreateDirectory(PROCESSED_FOLDER);

                if (!Directory.Exists(PROCESS_EXCEPTIONS_FOLDER))
                    Directory.CreateDirectory(PROCESS_EXCEPTIONS_FOLDER);
                
            }




            // Only the top directory is scanned; subfolders and non-.txt files are ignored, and
            // this count becomes the progress total.
            var fileNames = Directory.EnumerateFiles(directory, "*.txt", SearchOption.TopDirectoryOnly).ToList();
            if(options.Progress != null)
            {
                options.Progress.Total = fileNames.Count;
            }


            _log.LogInformation($"Found {fileNames.Count} files in {directory}\n");


            var results_current_directory = await ProcessFilesAsync(fileNames, filters, options, csOptions);



           //
           // get information about the cache
           //
           CacheInfo cache_info = _pokerEvalCache.GetCacheInfo();
           // Read after all files are processed and stored, so the info reflects the cache at the
           // end of this run.
           results_current_directory.cache_info = cache_info;
            
            

            stopwatch.Stop();
            TimeSpan ts = stopwatch.Elapsed;
            // The elapsed time covers database storage and cumulative stats recalculation as well,
            // because ProcessFilesAsync calls StoreResultsInDb.
            results_current_directory.processing_time = ts;

            options.StatusCallback?.Invoke(string.Empty);

            return results_current_directory;
        }

        /// <summary>
        /// Processes each file through ProcessFile, either in parallel tasks or in order, merges
        /// the per-file results, then stores everything with StoreResultsInDb; an exception
        /// anywhere replaces the results with a fresh object that holds only the exceptions.
        /// </summary>
        private async Task<ProcessingResults> ProcessFilesAsync(List<string> fileNames, FilterAndOptions filters, IProcessingOptions options, CumulativeStatsOptions csOptions)
        {

            int number_files = 0;
            ProcessingResults results_current_directory = new ProcessingResults();


            try
            {
                number_files = fileNames.Count();
                results_current_directory.total_number_files = number_files;



                string status;
                int k = 0;
                // Sized to the file count but filled only in parallel mode, because k advances
                // only there.
                Task<ProcessingResults>[] process_file_tasks = new Task<ProcessingResults>[number_files];
                foreach (var file in fileNames)
                {
                    if (options.UseParallelProcessing)
                    {
                        status = $"Processing files in {Path.GetDirectoryName(file)} concurrently ({number_files} tasks)";
                        options.StatusCallback?.Invoke(status);
                        // The shared results object is passed into every ProcessFile call as well
                        // as accumulated afterwards, and file is captured per iteration by the
                        // foreach.
                        var task = new Task<ProcessingResults>(() => ProcessFile(file, results_current_directory, options));
                        process_file_tasks[k++] = task;
                        task.Start();
                    }
                    else
                    {
                        status = "Processing file " + file;
                        options.StatusCallback?.Invoke(status);
                        var results_file = ProcessFile(file, results_current_directory, options);
                        results_current_directory.AccumulateResults(results_file);
                    }
                }

                if (options.UseParallelProcessing)
                {
                    Task[] temp = process_file_tasks;
                    // If any file's task faults, WaitAll throws an AggregateException that is
                    // caught below, so results from the files that succeeded are discarded and
                    // nothing from this call is stored.
                    Task.WaitAll(temp);

                    foreach(var task in process_file_tasks)
                    {
                        results_current_directory.AccumulateResults(task.Result);
                    }
                }

                status = "Writing to database";
                options.StatusCallback?.Invoke(status);


                //
                // store results of processing the files in the database
                //
                results_current_directory = StoreResultsInDb(results_current_directory, filters, options, csOptions);


                status = string.Empty;
                options.StatusCallback?.Invoke(status);


            }
            catch (AggregateException ae)
            {
                // Partial results are dropped; the caller receives only the list of failures.
                results_current_directory = new ProcessingResults();
                // Flatten unwraps nested AggregateExceptions so that each underlying failure is
                // formatted, logged and recorded on its own.
                foreach (var e in ae.Flatten().InnerExceptions)
                {
                    string message = ExceptionFormatter.GetMessage(e, true);
                    Console.WriteLine(message);
                    _log.LogInformation(message);
                    results_current_directory.Exceptions.Add(e);

                }
            }
            catch (Exception e)
            {
                results_current_directory = new ProcessingResults();
                // Includes up to two levels of inner exception; each missing level becomes empty
                // text through the null-conditional operators.
                string message = "Exception: " + e.Message + ", InnerException: " +
                    e.InnerException?.Message + ", InnerInnerException: " +
                    e.InnerException?.InnerException?.Message +
                    ", StackTrace: " + e.StackTrace;

                Console.WriteLine(message);
                _log.LogInformation(message);
                results_current_directory.Exceptions.Add(e);
            }

            return results_current_directory;
        }



        /// <summary>
        /// Moves a file into PokerShowdown\processed_by_ps or PokerShowdown\exceptions under local
        /// application data, e.g. C:\hh\t1.txt goes to
        /// &lt;LocalAppData&gt;\PokerShowdown\processed_by_ps\t1.txt when exceptionFolder is false.
        /// </summary>
        private void MoveFile(string file, bool exceptionFolder)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PokerShowdown");
            var fileNameFull = Path.GetFileName(file);
            var processedFolder = Path.Combine(folder, "processed_by_ps");
            var exceptionsFolder = Path.Combine(folder, "exceptions");

            var newFileFull = string.Empty;
            if (exceptionFolder)
            {
                newFileFull = Path.Combine(exceptionsFolder, fileNameFull);
            }
            else
            {
                newFileFull = Path.Combine(processedFolder, fileNameFull);
            }

            // CreateDirectory does nothing when the folder exists, so both folders are ensured on
            // every call whichever destination is chosen.
            Directory.CreateDirectory(processedFolder);
            Directory.CreateDirectory(exceptionsFolder);

            // File.Move throws when the destination already exists, so an earlier file of the same
            // name is deleted first and the newer one replaces it.
            if (File.Exists(newFileFull))
                File.Delete(newFileFull);

            string status = $"Moving file {file} to {newFileFull}\n";
            _log.LogInformation(status);
            File.Move(file, newFileFull);
        }



        /// <summary>
        /// Runs ProcessFileStream synchronously on the caller's thread, accumulates its results
        /// into a new ProcessingResults and returns that; no work is awaited.
        /// </summary>
        public async Task<ProcessingResults> ProcessFileStreamAsync(Stream stream, string fileInfo, string fileHash)
        {
            ProcessingResults accumulated_file_results = new ProcessingResults();

            ProcessingResults results_file = ProcessFileStream(stream, fileInfo, fileHash);

            accumulated_file_results.AccumulateResults(results_file);

            _log.LogInformation("Task finished");

            return accumulated_file_results;
        }

        /// <summary>
        /// Holds a lock on static_lock_object while reconciliation and optional stats recalculation
        /// run, so callers using the same lock object never interleave these database steps.
        /// </summary>
        private ProcessingResults StoreResultsInDb(ProcessingResults results_current_directory, FilterAndOptions filters, IProcessingOptions options, CumulativeStatsOptions csOptions)
        {
            ProcessingResults updated_stats_current_directory = results_current_directory;
            
            lock(static_lock_object)
            {
                // Level 1 and Level 2
                ReconcileLevelsBuyInsAndSites(results_current_directory, options);
                // Players and games are reconciled after levels, buy-ins and sites and before
                // player games; the three steps run in this fixed order inside the lock.
                ReconcilePlayersAndGames(results_current_directory, options);
                
                
                
                ReconcilePlayerGames(results_current_directory, options);
                
                                                                



                // 
                // Add new CumulativeStats if needed and update the existing CumulativeStats as well
                //
                if (options.UpdateCumulativeStats)
                {
                    // Only players that appear in this run's PlayerGames have their cumulative
                    // stats recalculated, since the batch method takes its player keys from this
                    // query.
                    updated_stats_current_directory = RecalculateCumulativeStats(results_current_directory.PlayerGames.Values.AsQueryable(), filters, options, csOptions, updated_stats_current_directory);

                    options.StatusCallback?.Invoke(string.Empty);
                }

            
                
            }
            
            



            return updated_stats_current_directory;
		}



		/// <summary>
		/// Order is fixed: per-player batch stats first, then ReconcileCumulativeStatsBatch on
		/// those stats, then database-wide stats; the += combines results with the
		/// ProcessingResults addition operator.
		/// </summary>
		public CommonLibStandard.ProcessingResults RecalculateCumulativeStats(IQueryable<PlayerGame> playerGameQuery, CommonLibStandard.FilterAndOptions filters, CommonLibStandard.IProcessingOptions options, CommonLibStandard.CumulativeStatsOptions csOptions, CommonLibStandard.ProcessingResults results)
		{
            // dataMigration is passed as false, so this path always runs the calculator's normal,
            // non-migration mode.
            results += CalculateCumulativeStatsBatch(playerGameQuery, filters, options, csOptions, false);

            //
            // change stream to match type in database (if needed)
            //
            ReconcileCumulativeStatsBatch(results.CumulativeStats, options, csOptions);

            //
            // this has to go after calculating the cumulative stats
            //
            results += CalculateDbStats(options);

			return results;
		}




	}
}
