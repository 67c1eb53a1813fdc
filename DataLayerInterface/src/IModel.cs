/*
 * Declares the business logic in two groups. The first is per-action callbacks and counts that the
 * hand history rules call on a Game while a hand is replayed. The second is the jobs the program
 * runs: processing files or streams, reprocessing, moving files, and reading stats and filter
 * lists through a repository passed in by the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommonLibStandard;
using DataLayerInterface;

namespace PokerShowdown_BusinessLogic_Interface
{
    /// <summary>
    /// The business logic: the hand history rules call back into it while a hand is replayed, and
    /// the program calls its jobs (processing, stats, filter lists). Model implements it.
    /// </summary>
    public interface IModel
    {
        /// <summary>
        /// Each Process call takes the game being replayed, the amount from the action and the
        /// acting player's PlayerGame.
        /// </summary>
        void ProcessAnte(Game current_game, float amt, PlayerGame pg);
        void ProcessGiantBlind(Game current_game, float amt, PlayerGame pg);
        void ProcessBlinds(Game current_game, float amt, PlayerGame pg);
        void ProcessBigBlind(Game current_game, float amt, PlayerGame pg);
        void ProcessSmallBlind(Game current_game, float amt, PlayerGame pg);
        void ProcessCall(Game current_game, float amt, PlayerGame pg);
        void ProcessBet(Game current_game, float amt, PlayerGame pg);
        void ProcessRaiseAllinTo(Game current_game, float amt, PlayerGame pg);
        void ProcessRaiseTo(Game current_game, float amt, PlayerGame pg);
        void ProcessUncalledBet(Game current_game, float amt, PlayerGame pg);
        void EndOfRound(Game current_game, int pass, bool printSummary, bool flip_hh);
        /// <summary>
        /// Like the Process calls, these take only the current Game and return a count, a flag or
        /// nothing.
        /// </summary>
        int CountPlayersInHand(Game current_game);
        void SetWentToShowdownFlags(Game current_game);
        int CountNumberAtShowdown(Game current_game);
        int CountNumberMucked(Game current_game);
        int CountNumberWinners(Game current_game);
        int CountProcessablePlayers(Game current_game);
        bool DetermineIfProcessableShowdown(Game current_game);
        void DetermineProcessablePlayers(Game current_game);
        void CalculateSHS(Game current_game);

        /// <summary>
        /// The processing jobs run asynchronously and report through ProcessingResults. Each takes
        /// IProcessingOptions, whose flags choose moving, uploading, parallel work and storing. The
        /// three processing jobs also take the filters and the cumulative stats options.
        /// </summary>
        Task<ProcessingResults> ProcessDirectoryAsync(string directory, FilterAndOptions filters, IProcessingOptions options, CumulativeStatsOptions csOptions);
        Task<ProcessingResults> ProcessStreamsAsync(Dictionary<string, Stream> streams, FilterAndOptions filters, IProcessingOptions processingOptions, CumulativeStatsOptions csOptions);
        Task<ProcessingResults> ReprocessAllFiles(FilterAndOptions filters, IProcessingOptions options, CumulativeStatsOptions csOptions);
        Task<ProcessingResults> MoveFilesAsync(string directory, IProcessingOptions options);
        void DeletePSDatabaseData();
        Task<Player> GetPlayerWithMostShowdownsAsync(bool useShowdowns);
        /// <summary>
        /// pagingInfo and progressCallback are optional and default to null.
        /// GetCumulativeStatsCount takes the same repository, filters and stats options, without
        /// them.
        /// </summary>
        List<CumulativeStats> GetCumulativeStats(IShowdownRepository repo, FilterAndOptions filtersAndOptions, CumulativeStatsOptions csOptions, PagingInfo pagingInfo = null, Action<int> progressCallback = null);
        int GetCumulativeStatsCount(IShowdownRepository repo, FilterAndOptions filtersAndOptions, CumulativeStatsOptions csOptions);
        HandHistory GetHandHistory(Game game);
        /// <summary>
        /// The filter lists come from the repository passed in, and buy-ins and levels are narrowed
        /// by a game type string. GetGameTypes takes no repository.
        /// </summary>
        List<Player> GetPlayerList(IShowdownRepository repo, FilterAndOptions filters);
        List<string> GetBuyIns(IShowdownRepository repo, string gameType);
        List<string> GetLevels(IShowdownRepository repo, string gameType);
        List<string> GetGameTypes();
        List<string> GetPokerRooms(IShowdownRepository repo);
    }
}
