/*
 * Gathers the counts, timings, exceptions and processed entities of a processing run, and merges
 * runs together. AccumulateResults, also reached through the + operator, sums every counter and
 * appends the lists. It copies dictionary entries by key, so the merged-in run wins when a key
 * repeats. ToString derives a games-per-second rate from the merged totals and builds a multi-line
 * report. Nothing here takes a lock, so callers merging results from parallel work must coordinate
 * that themselves.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CommonLibStandard
{
    public class ProcessingResults
    {
        /// <summary>
        /// Sets the counters to zero and cache_info to an empty CacheInfo. Counters it leaves out,
        /// such as the cumulative stat counts, keep the default of zero.
        /// </summary>
        public ProcessingResults()
        {
            cache_info = new CacheInfo(0, 0);
            number_directories = 0;
            total_number_files = 0;
            number_processable_games = 0;
            number_game_inserts = 0;
            number_game_updates = 0;
            number_hand_history_inserts = 0;
            number_hand_history_updates = 0;
            duplicate_games = 0;
            number_games_processed = 0;
            total_number_games = 0;
            games_per_second = 0f;
            number_files_processed = 0;
            number_files_moved = 0;
            number_files_uploaded = 0;
        }

        /// <summary>
        /// Every collection starts empty rather than null. AccumulateResults relies on this when it
        /// appends to or indexes into both its own and the other instance's collections.
        /// </summary>
        public List<string> FilesProcessed { get; set; } = new List<string>();
        public List<Exception> Exceptions { get; set; } = new List<Exception>();
        public Dictionary<string, PlayerGame> PlayerGames { get; set; } = new Dictionary<string, PlayerGame>();
        public List<CumulativeStats> CumulativeStats { get; set; } = new List<CumulativeStats>();
        public Dictionary<string, HandHistory> HandHistories { get; set; } = new Dictionary<string, HandHistory>();
        public Dictionary<string, Player> Players { get; set; } = new Dictionary<string, Player>();


        public int number_inserts { get; set; }
        public int number_updates { get; set; }

        /// <summary>
        /// Merging adds the durations together, so overlapping parallel runs report the sum of
        /// their times rather than the elapsed wall-clock time.
        /// </summary>
        public TimeSpan processing_time;
        public int number_directories;
        public int total_number_files;
        public int number_game_inserts;
        public int number_game_updates;
        public int number_player_inserts { get; set; }
        public int number_player_updates { get; set; }
        public int number_hand_history_inserts;
        public int number_hand_history_updates;
        public int number_cumulative_stat_inserts;
        public int number_cumulative_stat_updates;
        public int number_processable_games;
        public int duplicate_games;
        public CacheInfo cache_info;
        public int number_games_processed;
        public int total_number_games;
        /// <summary>
        /// This is a stored rate that merging simply adds up. ToString overwrites it from the game
        /// count and processing_time whenever the time is nonzero; otherwise the accumulated value
        /// is printed as it stands.
        /// </summary>
        public float games_per_second;
        public int number_files_processed;
        public int number_files_moved;
        public int number_files_uploaded;

        /// <summary>
        /// Adds rhs into this instance in place and leaves rhs unchanged. cache_info is combined
        /// through CacheInfo's + operator, and exceptions, files and cumulative stats are appended
        /// in rhs's order.
        /// </summary>
        public void AccumulateResults(ProcessingResults rhs)
        {
            Exceptions.AddRange(rhs.Exceptions);
            processing_time += rhs.processing_time;
            number_directories += rhs.number_directories;
            total_number_files += rhs.total_number_files;
            number_game_inserts += rhs.number_game_inserts;
            number_game_updates += rhs.number_game_updates;
            number_player_inserts += rhs.number_player_inserts;
            number_player_updates += rhs.number_player_updates;
            number_hand_history_inserts += rhs.number_hand_history_inserts;
            number_hand_history_updates += rhs.number_hand_history_updates;
            number_cumulative_stat_inserts += rhs.number_cumulative_stat_inserts;
            number_cumulative_stat_updates += rhs.number_cumulative_stat_updates;
            number_processable_games += rhs.number_processable_games;
            duplicate_games += rhs.duplicate_games;
            cache_info += rhs.cache_info;
            number_games_processed += rhs.number_games_processed;
            total_number_games += rhs.total_number_games;
            games_per_second += rhs.games_per_second;
            number_files_processed += rhs.number_files_processed;
            number_files_moved += rhs.number_files_moved;
            number_files_uploaded += rhs.number_files_uploaded;

            // Indexer assignment is used rather than Add, so a key already present is replaced by
            // rhs's value instead of throwing.
            foreach (var playerGame in rhs.PlayerGames)
            {
                PlayerGames[playerGame.Key] = playerGame.Value;
            }

            foreach (var handHistory in rhs.HandHistories)
            {
                HandHistories[handHistory.Key] = handHistory.Value;
            }

            foreach (var player in rhs.Players)
            {
                Players[player.Key] = player.Value;
            }

            FilesProcessed.AddRange(rhs.FilesProcessed);
            CumulativeStats.AddRange(rhs.CumulativeStats);
        }

        /// <summary>
        /// Mutates and returns lhs itself rather than a new object. After a += b, every reference
        /// to a's object sees the merged totals.
        /// </summary>
        public static ProcessingResults operator +(ProcessingResults lhs, ProcessingResults rhs)
        {
            lhs.AccumulateResults(rhs);
            return lhs;
        }

        /// <summary>
        /// Calling this with no argument resolves to object.ToString, so pass the flag explicitly
        /// to get this report. Building the report also rewrites games_per_second.
        /// </summary>
        public string ToString(bool includeExceptionDetails = false)
        {
            var result = new StringBuilder();

            // Skips the rate when no time was recorded, because dividing by zero seconds would
            // give infinity or NaN. For example, 600 games over 2 minutes 30 seconds gives 600 /
            // 150 = 4 games/sec.
            if (processing_time != TimeSpan.Zero)
            {
                // The whole time counts, hours and fractions of a second included.
                games_per_second = (float) (number_processable_games / processing_time.TotalSeconds);
            }

            // Hours come from TotalHours, so a duration of 1 day, 2 hours, 5 minutes and 7 seconds
            // prints as 26 hours, 5 minutes, 7 seconds rather than wrapping at a day.
            result.Append(
                $"Processing Time: {(int) processing_time.TotalHours} hours, {processing_time.Minutes} minutes, {processing_time.Seconds} seconds, for {number_processable_games} processable games ({games_per_second} games/sec){Environment.NewLine}");
            result.Append($"Number Files Processed: {number_files_processed}{Environment.NewLine}");
            result.Append($"Number Files Moved: {number_files_moved}{Environment.NewLine}");
            result.Append($"Number Files Uploaded: {number_files_uploaded}{Environment.NewLine}");

            result.Append($"Number Processable Games Found: {number_processable_games}{Environment.NewLine}");
            result.Append($"Number Showdowns Added: {number_game_inserts}{Environment.NewLine}");
            result.Append($"Number Showdowns Updated: {number_game_updates}{Environment.NewLine}");
            result.Append($"Number HandHistories Added: {number_hand_history_inserts}{Environment.NewLine}");
            result.Append($"Number HandHistories Updated: {number_hand_history_updates}{Environment.NewLine}");
            result.Append($"Number CumulativeStats Added: {number_cumulative_stat_inserts}{Environment.NewLine}");
            result.Append($"Number CumulativeStats Updated: {number_cumulative_stat_updates}{Environment.NewLine}");
            result.Append($"Cache Hit Percentage (preflop only): {cache_info.CacheHitPercentage}{Environment.NewLine}");
            result.Append($"Number Exceptions: {Exceptions.Count} (If there were exceptions, and hand histories are being uploaded, issues may be fixed soon){Environment.NewLine}");
            result.Append("Files Processed:" + Environment.NewLine);

            foreach (var file in FilesProcessed)
            {
                result.AppendLine($"{file}");
            }

            // This note is added once whenever any exception was recorded, whether or not details
            // were requested.
            if (Exceptions.Count > 0)
            {
                result.AppendLine("*If there were exceptions, and hand histories are being uploaded, check back soon issues may be fixed");
            }
            
            // Only each exception's Message is listed, without its type or stack trace.
            if (includeExceptionDetails)
            {
                foreach (var ex in Exceptions)
                {
                    result.AppendLine(ex.Message);
                }
            }

            return result.ToString();
        }
    }
}
