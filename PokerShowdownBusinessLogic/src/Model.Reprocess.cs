/*
 * Rereads every stored hand history in pages of ten and turns each page into in-memory UTF-8
 * streams keyed by the history's key. It sends each page through ProcessStreamsAsync and adds that
 * page's results into one running total. Status and progress callbacks are reset for each page and
 * cleared at the end. Small helpers count the processable and all-in players of a game, and an
 * enum ranks hand categories.
 */
using CommonLibStandard;
using DataLayerInterface;
using Microsoft.Extensions.DependencyInjection;
using PokerEvalStandard;
using PokerShowdown_BusinessLogic_Interface;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static CommonLibStandard.Level;


namespace PokerShowdown_BusinessLogic
{
    public partial class Model : IModel
    {
        public async Task<ProcessingResults> ReprocessAllFiles(FilterAndOptions filters, IProcessingOptions options, CumulativeStatsOptions csOptions)
        {
            ProcessingResults masterProcessingResults = new ProcessingResults();

            using (IShowdownRepository context = _serviceProvider.GetService<IContextFactory>().Create())
            {
                IQueryable<HandHistory> query = context.HandHistoriesNoTracking;

                int totalcount = query.Count();
                int pagesize = 10;
                // Rounding up keeps a partial last page: 25 rows give 2.5, so 3 pages with skips
                // of 0, 10 and 20, and the last page takes 5. With no rows the loop never runs and
                // empty results are returned.
                int totalPages = (int)Math.Ceiling((float)totalcount / pagesize);

                for (int p = 0; p < totalPages; p++)
                {
                    int skipAmount = p * pagesize;

                    // Ordering by Key gives Skip and Take a stable sequence, so pages neither
                    // overlap nor miss rows.
                    var mapped = query.OrderBy(x => x.Key).Skip(skipAmount).Take(pagesize).ToList();

                    if (options.StatusCallback != null)
                        options.StatusCallback($"Reprocessing {mapped.Count()} hand histories ({skipAmount}-{skipAmount + mapped.Count} out of {totalcount})");

                    if(options.Progress != null && options.Progress.Callback != null)
                    {
                        // Progress restarts at zero for each page, and Total is set to that page's
                        // size rather than the overall count.
                        options.Progress.Callback(0);
                        options.Progress.Current = 0;
                        options.Progress.Total = mapped.Count();
                    }

                    Dictionary<string, Stream> streams = new Dictionary<string, Stream>();
                    foreach (HandHistory childHH in mapped)
                    {
                        // A repeated key overwrites the earlier stream in the dictionary.
                        streams[childHH.Key] = new MemoryStream(Encoding.UTF8.GetBytes(childHH.Hh));
                    }

                    masterProcessingResults += await ProcessStreamsAsync(streams, filters, options, csOptions);

                    //garbage collect
                    foreach (var kp in streams)
                        kp.Value.Dispose();
                }

                if (options.Progress?.Callback != null)
                    options.Progress.Callback(0);

                if (options.StatusCallback != null)
                    options.StatusCallback("");
            }
            return masterProcessingResults;
        }

        public int CountProcessablePlayers(Game current_game)
        {
            int count = 0;
            foreach (var pg in current_game.PlayerGames)
            {
                if (pg.processable)
                    count++;
            }
            return count;
        }

        public int CountAllinPlayers(Game current_game)
        {
            int count = 0;
            foreach (var pg in current_game.PlayerGames)
            {
                // Any nonzero allin value counts, whatever its sign.
                if (pg.allin != 0)
                    count++;
            }
            return count;
        }

        static object static_lock_object = new object();
        /// <summary>
        /// The semaphore has four slots, all free at the start, so at most four holders can have it
        /// at once.
        /// </summary>
        static Semaphore static_semaphore = new Semaphore(4, 4);
        delegate void my_delegate(string msg);
    }

    public enum HandRanks
    {
        Nothin = 0,
        PocketPair = 1,
        BigPocketPair = 2,
        Pair = 3,
        TopPair = 4,
        OverPair = 5,
        TwoPair = 6,
        Set = 7,
        Straight = 8,
        Flush = 9,
        FullHouse = 10,
        FourOfAKind = 11,
        StraightFlush = 12
    };
}
