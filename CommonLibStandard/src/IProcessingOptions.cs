using System;

namespace CommonLibStandard
{
    /// <summary>
    /// How a batch of hand histories is processed; ProcessingOptions holds the values.
    /// </summary>
    public interface IProcessingOptions
    {
        bool MoveFiles { get; set; }
        bool Upload { get; set; }
        bool UseParallelProcessing { get; set; }
        bool UseStoredProcedure { get; set; }
        bool UpdateCumulativeStats { get; set; }
        bool StoreInDatabase { get; set; }
        bool ReprocessHandHistories { get; set; }
        Progress Progress { get; set; }
        int BatchSize { get; set; }
        Action<string> StatusCallback { get; set; }
    }
}
