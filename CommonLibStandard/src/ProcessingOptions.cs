/*
 * Settings for a processing run: flags for moving, uploading, parallel work, stored procedures,
 * storage and reprocessing, plus progress reporting, a status callback and a batch size.
 */
using System;

namespace CommonLibStandard
{
    public class ProcessingOptions : IProcessingOptions
    {
        public bool MoveFiles { get; set; }
        public bool Upload { get; set; }
        public bool UseParallelProcessing { get; set; }
        public bool UseStoredProcedure { get; set; }
        /// <summary>
        /// These two flags default to true, unlike the others, so cumulative stats and database
        /// storage happen unless turned off.
        /// </summary>
        public bool UpdateCumulativeStats { get; set; } = true;
        public bool StoreInDatabase { get; set; } = true;
        public bool ReprocessHandHistories { get; set; }
        public Progress Progress { get; set; }
        public int BatchSize { get; set; } = 100;
        public Action<string> StatusCallback { get; set; }
    }
}
