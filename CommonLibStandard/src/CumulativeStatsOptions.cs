/*
 * Holds the settings for a cumulative stats run: a period string and an exclusion flag, plus
 * tuning values for batch size, progress reporting, recalculation and parallel work. Clone and
 * ToString both use only the period and the flag.
 */
using System;

namespace CommonLibStandard
{
    public class CumulativeStatsOptions : ICloneable
    {
        public string CumulativeStatsPeriod { get; set; } = string.Empty;
        public bool exclude_more_flop_players_than_showdown { get; set; }

        // Performance optimization options
        public Action<int> ProgressCallback { get; set; }
        public int BatchSize { get; set; } = 25;
        public bool RecalculateAllPeriods { get; set; } = false;
        public bool UseParallelProcessing { get; set; } = false;

        public object Clone()
        {
            return new CumulativeStatsOptions()
            {
                CumulativeStatsPeriod = CumulativeStatsPeriod,
                exclude_more_flop_players_than_showdown = exclude_more_flop_players_than_showdown
                // Don't clone performance options - they should be instance-specific
            };
        }

        public override string ToString()
        {
            // Example: period "Per_Day" with the flag true gives "Per_DayTrue".
            return $"{CumulativeStatsPeriod}{exclude_more_flop_players_than_showdown}";
        }
    }
}
