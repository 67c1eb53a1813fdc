/*
 * Aggregates per-game player records into per-player statistics for day, month and all-time
 * periods, turns the sums into averages and percentages, and derives deviation, confidence and
 * luck figures from them. CalculateCumulativeStatsLinqToSQL groups a filtered query into raw sums
 * and emits separate showdown and hole-card records for the same player and period. MergeResults
 * folds records that share a key and only then calls CalculateAverages, which divides the sums and
 * calls CalculateLuckFactors, so that order must hold. The two batch methods each create and
 * dispose their own repository per call, report progress through a lock-guarded tracker the caller
 * passes in, and return failures inside the result instead of throwing.
 * CalculateCumulativeDBStatsSQL rolls already-averaged stored rows into one totals record by
 * weighting the averages back by their counts before dividing again.
 */
using CommonLibStandard;
using DataLayerInterface;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace StatsCalculator {

    /// <summary>
    /// Keeps only the injected logger and service provider as instance state; every figure is
    /// computed per call or read from the static table below.
    /// </summary>
    public class StatsCalculator : IStatsCalculator {
        /// <summary>
        /// Stores the provider, not a repository; each batch method resolves IContextFactory from
        /// it and creates and disposes its own repository per call.
        /// </summary>
        public StatsCalculator(IServiceProvider serviceProvider, ICommonLibLogger log) {
            _log = log;
            _serviceProvider = serviceProvider;
        }
        /// <summary>
        /// Fills SD, NSD, PC, LF1 to LF4 and LF from fields that CalculateAverages or
        /// CalculateCumulativeDBStatsSQL have already averaged, since LF2 reads BBP and SOP and LF3
        /// reads the per-showdown ANBW and AEXNBW. VAR, NW and EXNW must have values, as .Value is
        /// read on them. Each factor starts at 1 and keeps 1 when either of its inputs is zero.
        /// </summary>
        private void CalculateLuckFactors(CumulativeStats cs) {
            float? lf1 = 1;
            float? lf2 = 1;
            float? lf3 = 1;
            float? lf4 = 1;
            float? lf = 0;
            float total_weight = 0;
            // SD is the square root of the summed variance, e.g. VAR 4 gives SD 2.
            cs.SD = (float?)Math.Sqrt(cs.VAR.Value);
            float? NSD_ratio = 0;
            float deviation = (cs.NW - cs.EXNW).Value;

            // With zero SD the ratio stays 0, so NSD is 0 and PC reads the first table entry.
            // Example: NW 12, EXNW 10, SD 2 gives NSD 1.
            if (cs.SD != 0) NSD_ratio = deviation / cs.SD;
            cs.NSD = NSD_ratio;
            // The absolute NSD is scaled by 10 because the table holds one entry per tenth;
            // ceiling and floor pick the two entries around it. For NSD -0.25 the scaled value is
            // 2.5, giving indexes 2 and 3; a whole tenth such as 1.0 gives 10 for both.
            var upperIndex = Math.Ceiling(Math.Abs(cs.NSD.Value * 10));
            var lowerIndex = Math.Floor(Math.Abs(cs.NSD.Value * 10));
            // Any scaled value at or past the last index 34 reads the last entry for both, keeping
            // the indexes inside the 35-entry table; NSD 5.0 scales to 50 and is clamped to 34.
            if (upperIndex >= CONFIDENCE_TABLE_LOOKUP_SIZE - 1 || lowerIndex >= CONFIDENCE_TABLE_LOOKUP_SIZE - 1) {
                upperIndex = CONFIDENCE_TABLE_LOOKUP_SIZE - 1;
                lowerIndex = CONFIDENCE_TABLE_LOOKUP_SIZE - 1;
            }
            // Averages the two neighbouring entries, doubles the result and expresses it as a
            // percent. With indexes 2 and 3: (0.4207 + 0.3821) / 2 = 0.4014, doubled 0.8028, so PC
            // is 80.28; NSD 0 reads index 0 twice and gives PC 100.
            cs.PC = (2 * ((m_confidenceLookup[(int)lowerIndex] + m_confidenceLookup[(int)upperIndex])/2)) * 100;
            //LF1
            if (cs.NW != 0 && cs.EXNW != 0) {
                // LF1 compares wins to expected wins, then its distance from 1 is stretched by
                // LF1_SCALEFACTOR: NW 12 and EXNW 10 give 1.2, then (1.2 - 1) * 2.5 + 1 = 1.5; NW
                // 8 gives 0.8 and then 0.5.
                lf1 = cs.NW.Value / cs.EXNW;

                lf1 = (lf1 - 1) * LF1_SCALEFACTOR;
                lf1 = lf1 + 1;
            }
            // Each factor is added with its weight and the weight is tallied, so LF ends as a
            // weighted mean of the factors.
            lf += lf1 * LF1_WEIGHT;
            total_weight += LF1_WEIGHT;
            cs.LF1 = lf1;

            //LF2
            if (cs.BBP != 0 && cs.SOP != 0) {
                // LF2 is the ratio of the two percentages set by the averaging step, SOP over BBP;
                // SOP 20 and BBP 25 give 0.8.
                lf2 = cs.SOP / cs.BBP;
            
            }
            lf += lf2 * LF2_WEIGHT;
            total_weight += LF2_WEIGHT;
            cs.LF2 = lf2;

            //LF3
            if (cs.ANBW != 0 && cs.AEXNBW != 0) lf3 = cs.ANBW / cs.AEXNBW;
            // LF3 is ANBW over AEXNBW when both are non-zero; its weight is 0, so it is stored on
            // the record but adds nothing to lf or total_weight.
            lf += lf3 * LF3_WEIGHT;
            total_weight += LF3_WEIGHT;
            cs.LF3 = lf3;

            //LF4
            if (cs.NRIBHA != 0 && cs.NRIBHB != 0) {

                // LF4 is NRIBHA over NRIBHB, e.g. 3 over 4 gives 0.75; like LF3 it is stored but,
                // with zero weight, does not move LF.
                lf4 = cs.NRIBHA.Value / (float?)cs.NRIBHB;
            }
            lf += lf4 * LF4_WEIGHT;
            total_weight += LF4_WEIGHT;
            cs.LF4 = lf4;

            //Calculate LF
            if (total_weight != 0) {
                // With the current weights LF is the plain mean of LF1 and LF2: (1.5 * 50 + 0.8 *
                // 50 + 0 + 0) / 100 = 1.15.
                cs.LF = lf / total_weight;

            } else {
                cs.LF = 1.0f;
            }
        }
        /// <summary>
        /// Runs one batch of the query-based calculation: builds the filtered PlayerGame query in a
        /// new repository, computes grouped stats and appends them to the result. The stats come
        /// back as raw per-group sums, split into showdown and hole-card records; they still need
        /// MergeResults, which combines records per key and averages them.
        /// </summary>
        public ProcessingResults CalculateCumulativeStatsLinqToSqlBatch(FilterAndOptions filters, 
            CumulativeStatsOptions csOptions = null, 
            PagingInfo pagingInfo = null, 
            ProgressTracker pt = null,
            bool dataMigration = false) {
            ProcessingResults rv = new ProcessingResults();
            // Without options the defaults apply.
            csOptions = csOptions ?? new CumulativeStatsOptions();
            try {
                // The repository lives only for this block, and the grouping below materializes
                // its results with ToList, so all reading finishes before the repository is
                // disposed.
                using (IShowdownRepository dal = _serviceProvider.GetService<IContextFactory>().Create()) {

                    dal.AutoDetectChangesEnabled = false;

                    // The repository builds the base query from the filters and options; no rows
                    // are read until the grouping calls ToList.
                    IQueryable<PlayerGame> baseQuery = dal.GetCalculateStatsQuery(filters, csOptions);

                    var cs = CalculateCumulativeStatsLinqToSQL(baseQuery, csOptions, pagingInfo);

                    rv.CumulativeStats.AddRange(cs);

                    // The tracker is updated inside its lock so batches sharing it do not lose
                    // counts; NumberProcessed rises once per batch and the callback runs only when
                    // PercentComplete differs from the last value reported.
                    if (pt != null && pt.CallBack != null) {
                        lock (pt.lockObject) {
                            pt.NumberProcessed++;
                            int percentComplete = pt.PercentComplete;
                            if (pt.PreviousPercentComplete != pt.PercentComplete) {
                                pt.CallBack(percentComplete);
                                pt.PreviousPercentComplete = pt.PercentComplete;
                            }
                        }
                    }
                }

            } catch (Exception e) {
                // Any failure, including resolving the factory or building the query, is logged
                // and recorded in rv.Exceptions and the result is still returned, so callers must
                // check Exceptions rather than catch.
                _log.LogError($"Exception: {e.Message}");
                rv.Exceptions.Add(e);
            }
            return rv;
        }

        /// <summary>
        /// Hands the whole calculation for a set of players to the spUpdateCumulativeStats stored
        /// procedure; nothing is read back, so the result only ever carries exceptions. Progress
        /// and error handling follow the same pattern as the query-based batch.
        /// </summary>
        public ProcessingResults CalculateCumulativeStatsBatchSP(List<string> playerKeys, ProgressTracker pt = null, bool dataMigration = false) {
            ProcessingResults rv = new ProcessingResults();

            try {
                using (IShowdownRepository dal = _serviceProvider.GetService<IContextFactory>().Create()) {

                    //Prepare sql command
                    playerKeys = playerKeys.Select(x => Utility.EscapeSingleQuote(x)).ToList();
                    // Each key has its single quotes escaped by Utility.EscapeSingleQuote and the
                    // keys are joined with commas into one parameter value, e.g. keys a and b
                    // become "a,b". The reassignment above builds a new list, so the caller's list
                    // is untouched; a null list throws and ends up in rv.Exceptions.
                    string parsedPlayerKeys = string.Join(",", playerKeys);

                    StoredProcedure sp = new StoredProcedure();
                    sp.Name = "spUpdateCumulativeStats";
                    sp.Parameters = new Dictionary<string, object> {
                        { "PlayerKeys", parsedPlayerKeys}
                    };
                    // The connection string is taken from the same repository that runs the
                    // procedure.
                    dal.ExecuteStoredProcedure(sp, dal.ConnectionString);

                    if (pt != null && pt.CallBack != null) {
                        lock (pt.lockObject) {
                            pt.NumberProcessed++;
                            int percentComplete = pt.PercentComplete;
                            if (pt.PreviousPercentComplete != pt.PercentComplete) {
                                pt.CallBack(percentComplete);
                                pt.PreviousPercentComplete = pt.PercentComplete;
                            }
                        }
                    }
                }

            } catch (Exception e) {
                _log.LogError($"Exception: {e.Message}");
                rv.Exceptions.Add(e);
            }
            return rv;
        }

        /// <summary>
        /// This is the main table for the 'top-down' statistics approach.  It is the method used
        /// on pages with filtering and cumulative stats.  It processes PlayerGame
        /// table data with Linq-to-SQL and extracts the aggregate stats for all player/timestamp groups.
        /// </summary>
        public List<CumulativeStats> CalculateCumulativeStatsLinqToSQL(IQueryable<PlayerGame> baseQuery, CumulativeStatsOptions csOptions, PagingInfo pagingInfo = null) {
            List<CumulativeStats> rv = new List<CumulativeStats>();

            // The flop/showdown exclusion is honoured only for a single-period run; when
            // RecalculateAllPeriods is set the option is ignored.
            bool exclude_more_flop_players_than_showdown = false;
            if (!csOptions.RecalculateAllPeriods && csOptions.exclude_more_flop_players_than_showdown) {
                exclude_more_flop_players_than_showdown = true;
            }

            // Showdown sums come only from rows with Exclude equal to 0 and IsShowdown set,
            // optionally narrowed to rows where as many players reached showdown as saw the flop.
            var cs_base = baseQuery
                .Where(s => s.Exclude == 0 && s.IsShowdown)
                .Where(z => exclude_more_flop_players_than_showdown ? z.NumberAtFlop == z.NumberAtShowdown : true);

            // Hole-card counts use a separate base: every row with non-empty HoleCards, without
            // the Exclude or showdown filters, so NG and NS can be counted over different row
            // sets.
            var abbs_base = baseQuery
                .Where(g => !String.IsNullOrEmpty(g.HoleCards));

            // A period block runs when all periods are requested, when no period is given, or when
            // the period names this enum value ignoring case; a null or empty period therefore
            // produces all three blocks, and an unrecognised name produces none and an empty list.
            if (csOptions.RecalculateAllPeriods || 
                String.IsNullOrEmpty(csOptions.CumulativeStatsPeriod) ||
                csOptions.CumulativeStatsPeriod.Equals(CumulativeStatsType.Per_Day.ToString(), StringComparison.OrdinalIgnoreCase)) {

                //Daily stats
                List<CumulativeStats> statsPerDay = cs_base.GroupBy(x => new { x.PlayerKey, x.Day },
                    (key, values) => new {
                        Key = key.PlayerKey + key.Day,
                        key.PlayerKey,
                        key.Day,
                        NS = values.Count(),                            //NS
                        NW = values.Sum(y => y.Won),                   //NW
                        NBB = values.Sum(y => y.Bb),                    //NBB
                        NSO = values.Sum(y => y.So),                   //NSO
                        NAS = values.Sum(y => y.NumberAtShowdown),      //NAS
                        EXNW = values.Sum(y => y.ExEq / 100.0f),          //EXNW
                        AEXWP = values.Sum(y => y.ExWp),                //AEXWP
                        VAR = values.Sum(y => y.Var),                   //VAR
                        NRIBHA = values.Sum(y => y.Ribha),              //NRIBHA
                        NRIBHB = values.Sum(y => y.Ribhb),              //NRIBHB
                        NBB_O = values.Sum(y => y.BbO),                //NBB_O
                        abb_cw = values.Sum(y => y.BbCw),              //abb_cw
                        abb_ow = values.Sum(y => y.BbOw),              //abb_ow
                        ABB_F = values.Sum(y => y.BbF),                //ABB_F
                        NSO_O = values.Sum(y => y.SoO),                 //NSO_O
                        aso_cw = values.Sum(y => y.SoCw),               //aso_cw
                        aso_ow = values.Sum(y => y.SoOw),               //aso_ow
                        ASO_F = values.Sum(y => y.SoF),                 //ASO_F
                        AEXNBW = values.Sum(y => y.EXNBW),              //AEXNBW
                        NBW = values.Sum(y => y.NBW)                    //NBW
                    }
                    ).ToList()
                    .Select(
                    x => new CumulativeStats(x.PlayerKey, CumulativeStatsType.Per_Day, x.Day) {
                        NS = x.NS,
                        NW = x.NW,
                        NBB = x.NBB,
                        NSO = x.NSO,
                        NAS = x.NAS,
                        EXNW = x.EXNW,
                        AEXWP = x.AEXWP,
                        VAR = x.VAR,
                        NRIBHA = x.NRIBHA,
                        NRIBHB = x.NRIBHB,
                        NBB_O = x.NBB_O,
                        abb_cw = x.abb_cw,
                        abb_ow = x.abb_ow,
                        ABB_F = x.ABB_F,
                        AEXNBW = x.AEXNBW,
                        NSO_O = x.NSO_O,
                        aso_cw = x.aso_cw,
                        aso_ow = x.aso_ow,
                        ASO_F = x.ASO_F,
                        ANBW = x.NBW
                    }).ToList();

                // The grouping runs in the query and ToList materializes the anonymous sums before
                // the CumulativeStats objects are built in memory. The values are still totals:
                // NAS, AEXWP, the abb and aso fields and ANBW hold sums that CalculateAverages
                // later divides. EXNW divides each ExEq by 100 before summing, so values 65 and 40
                // give 1.05.
                rv = rv.Concat(statsPerDay).ToList();

                //Daily stats - analytic
                List<CumulativeStats> statsPerDayAnalytic = abbs_base.GroupBy(x => new { x.PlayerKey, x.Day },
                    (key, values) => new {
                        Key = key.PlayerKey + key.Day,
                        key.PlayerKey,
                        key.Day,
                        NG = values.Count(),                    //NG
                        SHS = values.Sum(y => y.SHS)            //SHS
                    }
                    ).ToList()
                    .Select(
                    x => new CumulativeStats(x.PlayerKey, CumulativeStatsType.Per_Day, x.Day) {
                        NG = x.NG,
                        ASHS = x.SHS,
                    }).ToList();

                // These hole-card records share player and day with the showdown records but are
                // separate objects carrying only NG and ASHS, where ASHS is still a sum of SHS;
                // MergeResults combines records with the same key.
                rv = rv.Concat(statsPerDayAnalytic).ToList();
            }
            

            
            // The monthly block mirrors the daily one, with Month as the period key and Per_Month
            // as the type.
            if (csOptions.RecalculateAllPeriods || 
                String.IsNullOrEmpty(csOptions.CumulativeStatsPeriod) ||
                csOptions.CumulativeStatsPeriod.Equals(CumulativeStatsType.Per_Month.ToString(), StringComparison.OrdinalIgnoreCase)) {

                //Per month stats
                List<CumulativeStats> statsPerMonth = cs_base.GroupBy(x => new { x.PlayerKey, x.Month },
                    (key, values) => new {
                        Key = key.PlayerKey + key.Month,
                        key.PlayerKey,
                        key.Month,
                        NS = values.Count(),                            //n_show
                        NW = values.Sum(y => y.Won),                   //n_won
                        NBB = values.Sum(y => y.Bb),                    //n_bb_cw
                        NSO = values.Sum(y => y.So),                   //n_so_cw
                        NAS = values.Sum(y => y.NumberAtShowdown),      //n_atshow
                        EXNW = values.Sum(y => y.ExEq / 100.0f),          //exp_n_won
                        AEXWP = values.Sum(y => y.ExWp),                //exp_won_pct
                        VAR = values.Sum(y => y.Var),                   //variance
                        NRIBHA = values.Sum(y => y.Ribha),              //n_ribbit_act
                        NRIBHB = values.Sum(y => y.Ribhb),              //n_ribbit_opp
                        NBB_O = values.Sum(y => y.BbO),                //n_bb_ow
                        abb_cw = values.Sum(y => y.BbCw),              //abb_cw
                        abb_ow = values.Sum(y => y.BbOw),              //abb_ow
                        ABB_F = values.Sum(y => y.BbF),                //abb_fold
                        NSO_O = values.Sum(y => y.SoO),                 //n_so_ow
                        aso_cw = values.Sum(y => y.SoCw),               //aso_cw
                        aso_ow = values.Sum(y => y.SoOw),               //aso_ow
                        ASO_F = values.Sum(y => y.SoF),                 //aso_fold
                        AEXNBW = values.Sum(y => y.EXNBW),              //aexnbw
                        NBW = values.Sum(y => y.NBW)                    //nbw
                    }
                    ).ToList()
                    .Select(
                    x => new CumulativeStats(x.PlayerKey, CumulativeStatsType.Per_Month, x.Month) {
                        NS = x.NS,
                        NW = x.NW,
                        NBB = x.NBB,
                        NSO = x.NSO,
                        NAS = x.NAS,
                        EXNW = x.EXNW,
                        AEXWP = x.AEXWP,
                        VAR = x.VAR,
                        NRIBHA = x.NRIBHA,
                        NRIBHB = x.NRIBHB,
                        NBB_O = x.NBB_O,
                        abb_cw = x.abb_cw,
                        abb_ow = x.abb_ow,
                        ABB_F = x.ABB_F,
                        NSO_O = x.NSO_O,
                        aso_cw = x.aso_cw,
                        aso_ow = x.aso_ow,
                        ASO_F = x.ASO_F,
                        AEXNBW = x.AEXNBW,
                        ANBW = x.NBW
                    }).ToList();

                rv = rv.Concat(statsPerMonth).ToList();

                //Per month stats - analytic
                List<CumulativeStats> statsPerMonthAnalytic = abbs_base.GroupBy(x => new { x.PlayerKey, x.Month },
                    (key, values) => new {
                        Key = key.PlayerKey + key.Month,
                        key.PlayerKey,
                        key.Month,
                        NG = values.Count(),                    //n_games
                        SHS = values.Sum(y => y.SHS)            //SHS
                    }
                    ).ToList()
                    .Select(
                    x => new CumulativeStats(x.PlayerKey, CumulativeStatsType.Per_Month, x.Month) {
                        NG = x.NG,
                        ASHS = x.SHS,
                    }).ToList();

                rv = rv.Concat(statsPerMonthAnalytic).ToList();
            }

            // All-time stats group by player alone; the timestamp is the All_Time enum name, the
            // same string MergeResults appends to build the key.
            if (csOptions.RecalculateAllPeriods || 
                String.IsNullOrEmpty(csOptions.CumulativeStatsPeriod) ||
                csOptions.CumulativeStatsPeriod.Equals(CumulativeStatsType.All_Time.ToString(), StringComparison.OrdinalIgnoreCase)) {

                //All time
                List<CumulativeStats> statsAllTime = cs_base.GroupBy(x => x.PlayerKey,
                    (key, values) => new {
                        Key = key + nameof(CumulativeStatsType.All_Time),
                        PlayerKey = key,
                        TimestampStr = nameof(CumulativeStatsType.All_Time),
                        NS = values.Count(),                            //n_show
                        NW = values.Sum(y => y.Won),                   //n_won
                        NBB = values.Sum(y => y.Bb),                    //n_bb_cw
                        NSO = values.Sum(y => y.So),                   //n_so_cw
                        NAS = values.Sum(y => y.NumberAtShowdown),      //n_atshow
                        EXNW = values.Sum(y => y.ExEq / 100.0f),          //exp_n_won
                        AEXWP = values.Sum(y => y.ExWp),                //exp_won_pct
                        VAR = values.Sum(y => y.Var),                   //variance
                        NRIBHA = values.Sum(y => y.Ribha),              //n_ribbit_act
                        NRIBHB = values.Sum(y => y.Ribhb),              //n_ribbit_opp
                        NBB_O = values.Sum(y => y.BbO),                //n_bb_ow
                        abb_cw = values.Sum(y => y.BbCw),              //abb_cw
                        abb_ow = values.Sum(y => y.BbOw),              //abb_ow
                        ABB_F = values.Sum(y => y.BbF),                //abb_fold
                        NSO_O = values.Sum(y => y.SoO),                 //n_so_ow
                        aso_cw = values.Sum(y => y.SoCw),               //aso_cw
                        aso_ow = values.Sum(y => y.SoOw),               //aso_ow
                        ASO_F = values.Sum(y => y.SoF),                 //aso_fold
                        AEXNBW = values.Sum(y => y.EXNBW),              //aexnbw
                        NBW = values.Sum(y => y.NBW)                    //nbw
                    }
                    ).ToList()
                    .Select(
                    x => new CumulativeStats(x.PlayerKey, CumulativeStatsType.All_Time, CumulativeStatsType.All_Time.ToString()) {
                        NS = x.NS,
                        NW = x.NW,
                        NBB = x.NBB,
                        NSO = x.NSO,
                        NAS = x.NAS,
                        EXNW = x.EXNW,
                        AEXWP = x.AEXWP,
                        VAR = x.VAR,
                        NRIBHA = x.NRIBHA,
                        NRIBHB = x.NRIBHB,
                        NBB_O = x.NBB_O,
                        abb_cw = x.abb_cw,
                        abb_ow = x.abb_ow,
                        ABB_F = x.ABB_F,
                        NSO_O = x.NSO_O,
                        aso_cw = x.aso_cw,
                        aso_ow = x.aso_ow,
                        ASO_F = x.ASO_F,
                        AEXNBW = x.AEXNBW,
                        ANBW = x.NBW
                    }).ToList();

                rv = rv.Concat(statsAllTime).ToList();

                //All time stats - analytic
                List<CumulativeStats> statsAllTimeAnalytic = abbs_base.GroupBy(x => x.PlayerKey,
                    (key, values) => new {
                        Key = key + nameof(CumulativeStatsType.All_Time),
                        key,
                        TimestampStr = nameof(CumulativeStatsType.All_Time),
                        NG = values.Count(),                    //n_games
                        SHS = values.Sum(y => y.SHS)            //SHS
                    }
                    ).ToList()
                    .Select(
                    x => new CumulativeStats(x.key, CumulativeStatsType.All_Time, CumulativeStatsType.All_Time.ToString()) {
                        NG = x.NG,
                        ASHS = x.SHS,
                    }).ToList();

                rv = rv.Concat(statsAllTimeAnalytic).ToList();

            }
            


            // The list holds raw sums and may contain two records per player and period, one from
            // each base query.
            return rv;
        }

        /// <summary>
        /// Combines records that share a player and period, then averages them. Day and month
        /// records are keyed by PlayerKey plus TimestampStr, all-time ones by PlayerKey plus
        /// "All_Time"; any other type, such as DbStats, is dropped. The first record for a key is
        /// stored and later ones are added to it with the CumulativeStats + operator.
        /// </summary>
        public List<CumulativeStats> MergeResults(List<CumulativeStats> csList) {
            Dictionary<string, CumulativeStats> dict = new Dictionary<string, CumulativeStats>();

            foreach (CumulativeStats cs in csList) {
                if (cs.Type == CumulativeStatsType.Per_Day || cs.Type == CumulativeStatsType.Per_Month) {
                    string key = cs.PlayerKey + cs.TimestampStr;
                    if (dict.ContainsKey(key)) {
                        dict[key] += cs;
                    } else {
                        dict[key] = cs;
                    }
                } else if (cs.Type == CumulativeStatsType.All_Time) {
                    string key = cs.PlayerKey + CumulativeStatsType.All_Time.ToString();
                    if (dict.ContainsKey(key)) {
                        dict[key] += cs;
                    } else {
                        dict[key] = cs;
                    }
                }
            }

            // Averaging runs only after all additions, because it turns sums into means; averaging
            // first would add means instead of totals.
            List<CumulativeStats> rv = dict.Values.ToList();
            CalculateAverages(rv);
            return rv;
        }

        /// <summary>
        /// Converts summed fields into averages and percentages in place, then fills the luck
        /// figures. It expects raw sums, so running it twice on the same objects divides again.
        /// Each division is skipped when its count is 0, leaving that field as summed.
        /// </summary>
        public void CalculateAverages(List<CumulativeStats> csList) {
            foreach (CumulativeStats cs in csList) {

                // VAR must have a value; NSD is forced to 0 when SD is 0 to avoid dividing by
                // zero.
                cs.SD = (float?)Math.Sqrt(cs.VAR.Value);
                cs.NSD = cs.SD == 0 ? 0 : (cs.NW - cs.EXNW)/ cs.SD;
                var upperIndex = Math.Ceiling(Math.Abs(cs.NSD.Value * 10));
                var lowerIndex = Math.Floor(Math.Abs(cs.NSD.Value * 10));
                if (upperIndex >= CONFIDENCE_TABLE_LOOKUP_SIZE - 1 || lowerIndex >= CONFIDENCE_TABLE_LOOKUP_SIZE - 1) {
                    upperIndex = CONFIDENCE_TABLE_LOOKUP_SIZE - 1;
                    lowerIndex = CONFIDENCE_TABLE_LOOKUP_SIZE - 1;
                }
                // Same table read as in CalculateLuckFactors: entries 0.4207 and 0.3821 give
                // 80.28.
                cs.PC = 2 * (m_confidenceLookup[(int)lowerIndex] + m_confidenceLookup[(int)upperIndex]) / 2 * 100;
                // ASHS is averaged over NG, the count of hole-card rows, while the showdown means
                // below use NS.
                if (cs.NG != 0) cs.ASHS = cs.ASHS / cs.NG;
                if (cs.NS != 0) {
                    // Example: NAS 9 summed over NS 3 showdowns gives an average of 3 players at
                    // showdown.
                    cs.NAS = cs.NAS / cs.NS;
                    cs.AEXWP = cs.AEXWP / cs.NS;
                    cs.AEXNBW = cs.AEXNBW / cs.NS;
                    cs.ANBW = cs.ANBW / cs.NS;
                }
                // BBP and SOP are percentages: NBB 3 out of NBB_O 12 gives 3 * 100 / 12 = 25.
                if (cs.NBB_O != 0) cs.BBP = cs.NBB * 100 / cs.NBB_O;
                if (cs.NSO_O != 0) cs.SOP = cs.NSO * 100 / cs.NSO_O;
                if (cs.NBB != 0) {
                    // abb fields are per NBB and aso fields per NSO, matching the counts used to
                    // weight them back in CalculateCumulativeDBStatsSQL.
                    cs.abb_cw = cs.abb_cw / cs.NBB;
                    cs.abb_ow = cs.abb_ow / cs.NBB;
                    cs.ABB_F = cs.ABB_F / cs.NBB;
                }
                if (cs.NSO != 0) {
                    cs.aso_cw = cs.aso_cw / cs.NSO;
                    cs.aso_ow = cs.aso_ow / cs.NSO;
                    cs.ASO_F = cs.ASO_F / cs.NSO;
                }

                // Luck factors must follow the averaging, since LF2 reads BBP and SOP and LF3
                // reads the averaged ANBW and AEXNBW.
                CalculateLuckFactors(cs);
            }
        }
        /// <summary>
        /// Builds one totals record across stored cumulative-stats rows under a placeholder player
        /// "***TOTALS***" with type, timestamp and key DbStats. Each Sum below runs as its own
        /// query over the IQueryable. With no rows only the identifying fields and timestamps are
        /// set and no figures are computed.
        /// </summary>
        public CumulativeStats CalculateCumulativeDBStatsSQL(IQueryable<CumulativeStats> cumulative_stats) {

            // LastModified and TimestampDt share this single local-time reading.
            DateTime now = DateTime.Now;

            CumulativeStats cs = new CumulativeStats();

            Player player = new Player("***TOTALS***", "DbStats");

            cs.Player = player;
            cs.PlayerKey = cs.Player.Key;
            cs.Type = CumulativeStatsType.DbStats;
            cs.TimestampStr = "DbStats";
            cs.Key = "DbStats";
            cs.LastModified = now;

            cs.TimestampDt = (DateTime?)now;


            // Count runs first so an empty source returns the header-only record without issuing
            // the sums.
            int numRows = cumulative_stats.Count();
            if (numRows > 0) {

                // Counts such as NG, NS and NW are stored as totals and summed directly.
                cs.NG = cumulative_stats.Select(x => x.NG).Sum();
                cs.NS = cumulative_stats.Select(x => x.NS).Sum();
                cs.NW = cumulative_stats.Select(x => x.NW).Sum();
                // Stored averages are multiplied back by their counts so that dividing the total
                // later gives a count-weighted mean. For example, 0.4 over 10 showdowns and 0.6
                // over 30 gives (4 + 18) / 40 = 0.55. ASHS is a mean per game, the others per
                // showdown.
                cs.NAS = cumulative_stats.Select(x => x.NAS * x.NS).Sum();
                cs.AEXWP = cumulative_stats.Select(x => x.AEXWP * (float)x.NS).Sum();
                // EXNW and VAR are stored as totals, so they are summed without weighting.
                cs.EXNW = cumulative_stats.Select(x => x.EXNW).Sum();
                cs.ASHS = cumulative_stats.Select(x => x.ASHS * (float)x.NG).Sum();
                cs.VAR = cumulative_stats.Select(x => x.VAR).Sum();
                cs.PC = cumulative_stats.Select(x => x.PC).Sum();
                // NBB_O and NSO_O are summed so BBP and SOP are recomputed from totals instead of
                // averaging stored percentages: rows of 1 of 4 and 3 of 8 give 4 * 100 / 12, about
                // 33, not the mean of 25 and 37.5.
                cs.NBB = cumulative_stats.Select(x => x.NBB).Sum();
                cs.NBB_O = cumulative_stats.Select(x => x.NBB_O).Sum();
                cs.NSO = cumulative_stats.Select(x => x.NSO).Sum();
                cs.NSO_O = cumulative_stats.Select(x => x.NSO_O).Sum();
                // abb fields are weighted by NBB and aso fields by NSO, the divisors
                // CalculateAverages used, so the division below restores count-weighted means.
                cs.abb_cw = cumulative_stats.Select(x => x.abb_cw * (float)x.NBB).Sum();
                cs.abb_ow = cumulative_stats.Select(x => x.abb_ow * (float)x.NBB).Sum();
                cs.ABB_F = cumulative_stats.Select(x => x.ABB_F * (float)x.NBB).Sum();
                cs.aso_cw = cumulative_stats.Select(x => x.aso_cw * (float)x.NSO).Sum();
                cs.aso_ow = cumulative_stats.Select(x => x.aso_ow * (float)x.NSO).Sum();
                cs.ASO_F = cumulative_stats.Select(x => x.ASO_F * (float)x.NSO).Sum();
                cs.AEXNBW = cumulative_stats.Select(x => x.AEXNBW * (float)x.NS).Sum();
                cs.ANBW = cumulative_stats.Select(x => x.ANBW * (float)x.NS).Sum();
                cs.NRIBHA = cumulative_stats.Select(x => x.NRIBHA).Sum();
                cs.NRIBHB = cumulative_stats.Select(x => x.NRIBHB).Sum();
                cs.LF1 = cumulative_stats.Select(x => x.LF1).Sum();
                cs.LF2 = cumulative_stats.Select(x => x.LF2).Sum();
                cs.LF3 = cumulative_stats.Select(x => x.LF3).Sum();
                cs.LF4 = cumulative_stats.Select(x => x.LF4).Sum();
                cs.LF = cumulative_stats.Select(x => x.LF).Sum();

                if (cs.NBB_O != 0) cs.BBP = cs.NBB * 100 / cs.NBB_O;
                if (cs.NSO_O != 0) cs.SOP = cs.NSO * 100 / cs.NSO_O;

                if (numRows != 0) {
                    cs.PC = cs.PC / (float)numRows;
                }

                // The weighted sums are divided by the totals just summed, completing the
                // count-weighted means described above.
                if (cs.NG != 0) cs.ASHS = cs.ASHS / cs.NG;
                if (cs.NS != 0) {
                    cs.NAS = cs.NAS / cs.NS;
                    cs.AEXWP = cs.AEXWP / cs.NS;
                    cs.AEXNBW = cs.AEXNBW / cs.NS;
                    cs.ANBW = cs.ANBW / cs.NS;
                }

                cs.SD = -1.0f;
                cs.NSD = -1.0f;

                if (cs.NBB != 0) {
                    cs.abb_cw = cs.abb_cw / cs.NBB;
                    cs.abb_ow = cs.abb_ow / cs.NBB;
                    cs.ABB_F = cs.ABB_F / cs.NBB;
                }
                if (cs.NSO != 0) {
                    cs.aso_cw = cs.aso_cw / cs.NSO;
                    cs.aso_ow = cs.aso_ow / cs.NSO;
                    cs.ASO_F = cs.ASO_F / cs.NSO;
                }

                // CalculateLuckFactors derives SD, NSD, PC and the luck factors from these totals
                // and averages, so VAR, NW and EXNW must have values here.
                CalculateLuckFactors(cs);
            }
            return cs;
        }


        //*******PRIVATE FIELDS*********
        private CommonLibStandard.ICommonLibLogger _log { get; set; }

        /// <summary>
        /// Used only to resolve IContextFactory in the two batch methods.
        /// </summary>
        private IServiceProvider _serviceProvider { get; set; }
        /// <summary>
        /// Stretches LF1's distance from 1, so 20% more wins than expected becomes an LF1 of 1.5.
        /// </summary>
        private const float LF1_SCALEFACTOR = 2.5f;
        /// <summary>
        /// LF1 and LF2 share the weight equally and LF3 and LF4 have none, so LF is the mean of LF1
        /// and LF2.
        /// </summary>
        private const float LF1_WEIGHT = 50.0f;
        private const float LF2_WEIGHT = 50.0f;
        private const float LF3_WEIGHT = 0.0f;
        private const float LF4_WEIGHT = 0.0f;
        private static readonly float TOTAL_WEIGHT = 100.0f;
        /// <summary>
        /// Read at the floor and ceiling of |NSD| * 10, so entry i belongs to |NSD| = i / 10;
        /// values fall from 0.5 at index 0 toward 0 at index 34, so PC falls from 100 as NSD moves
        /// away from 0.
        /// </summary>
        private static readonly float[] m_confidenceLookup = new[]{
            0.5000f, 0.4602f, 0.4207f, 0.3821f,
            0.3446f, 0.3085f, 0.2743f, 0.2420f,
            0.2119f, 0.1841f, 0.1587f, 0.1357f,
            0.1151f, 0.0968f, 0.0808f, 0.0668f,
            0.0548f, 0.0446f, 0.0359f, 0.0287f,
            0.0228f, 0.0179f, 0.0139f, 0.0107f,
            0.0082f, 0.0062f, 0.0047f, 0.0035f,
            0.0026f, 0.0019f, 0.0013f, 0.0010f,
            0.0007f, 0.0005f, 0.0003f };

        /// <summary>
        /// Must equal the table length; the clamp uses this value minus 1 as the last valid index.
        /// </summary>
        private const int CONFIDENCE_TABLE_LOOKUP_SIZE = 35;

    }
}
