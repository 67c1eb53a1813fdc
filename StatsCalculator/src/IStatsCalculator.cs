/*
 * Declares the contract for computing cumulative statistics, either as batch runs over filtered
 * games or player keys that return processing results, or as aggregation over PlayerGame or
 * CumulativeStats queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using CommonLibStandard;
using DataLayerInterface;

namespace StatsCalculator
{
    public interface IStatsCalculator
    {
        /// <summary>
        /// Options, paging and progress tracking default to null, and dataMigration defaults to
        /// false.
        /// </summary>
        ProcessingResults CalculateCumulativeStatsLinqToSqlBatch(FilterAndOptions filters, CumulativeStatsOptions csOptions = null, PagingInfo pagingInfo = null, ProgressTracker pt = null, bool dataMigration = false);
        ProcessingResults CalculateCumulativeStatsBatchSP(List<String> playerKeys, ProgressTracker pt = null, bool dataMigration = false);
        List<CumulativeStats> MergeResults(List<CumulativeStats> csList);

        CumulativeStats CalculateCumulativeDBStatsSQL(IQueryable<CumulativeStats> cumulative_stats);

        /// <summary>
        /// The stats are built from the games in baseQuery, and paging is optional.
        /// </summary>
        List<CumulativeStats> CalculateCumulativeStatsLinqToSQL(IQueryable<PlayerGame> baseQuery, CumulativeStatsOptions csOptions, PagingInfo pagingInfo = null);
    }
}
