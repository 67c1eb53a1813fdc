/*
 * Defines the data-access contract for showdown data: queryable entity sets, per-entity
 * change-state controls, list-based add-or-update methods, saves, and raw SQL execution. Callers
 * read through the IQueryable properties and the filter-driven query builders, change entities
 * through Add, Attach, Remove or AddOrUpdate, and have SaveChanges and SaveChangesAsync to
 * persist. The repository extends IDisposable, so whoever holds one should dispose it. The delete,
 * raw SQL and bulk-load methods take a connection string argument rather than reading the
 * ConnectionString property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using CommonLibStandard;

namespace DataLayerInterface
{

    public interface IShowdownRepository: IDisposable
    {
        string SCHEMA_VERSION { get; set; }
        /// <summary>
        /// Typed as object, so callers must cast it to a concrete context type before using it.
        /// </summary>
        object Context { get; }
        bool AutoDetectChangesEnabled { get; set; }
        void DetectChanges();
        /// <summary>
        /// Also returns object, so the entry has to be cast before use.
        /// </summary>
        object GetDbEntry<T>(T o);
        void SetTimeout(int value);
        void SetUnchanged<T>(T o);
        void SetModified(object o);
        void SetDeleted(object o);
        void SetAdded(object o);
        bool IsAdded(object o);
        /// <summary>
        /// The property is named by a string, so a misspelled name compiles and only shows up at
        /// run time.
        /// </summary>
        void SetIsModifiedField(object o, string propertyName);
        bool IsModified(object o);
        void RefreshEntity(object o);
        /// <summary>
        /// Most entity sets come in pairs such as PlayerGames and PlayerGamesNoTracking, which
        /// expose the same entity type through two separate queries.
        /// </summary>
        IQueryable<PlayerGame> PlayerGames { get; }
        IQueryable<PlayerGame> PlayerGamesNoTracking { get; }
        IQueryable<Player> GetPlayers(bool getFromShowdowns);
        IQueryable<string> GetPlayerNames(bool getFromShowdowns);
        IQueryable<Site> Sites { get; }
        IQueryable<Site> SitesNoTracking { get; }
        IQueryable<Level> Levels { get; }
        IQueryable<Level> LevelsNoTracking { get; }
        IQueryable<BuyIn> BuyIns { get; }
        IQueryable<BuyIn> BuyInsNoTracking { get; }
        IQueryable<PlayerRound> PlayerRounds { get; }
        IQueryable<PlayerRound> PlayerRoundsNoTracking { get; }
        IQueryable<SchemaVersion> SchemaVersions { get; }
        IQueryable<CumulativeStats> CumulativeStats { get; }
        IQueryable<CumulativeStats> CumulativeStatsNoTracking { get; }
        IQueryable<CumulativeStats> CumulativeStatsDaily { get; }
        IQueryable<CumulativeStats> CumulativeStatsMonthly { get; }
        IQueryable<CumulativeStats> CumulativeStatsAllTime { get; }
        IQueryable<CumulativeStats> CumulativeStatsAllTimeNoTracking { get; }
        IQueryable<CumulativeStats> DbStats { get; }
        IQueryable<HandHistory> HandHistories { get; }
        IQueryable<HandHistory> HandHistoriesNoTracking { get; }
        IQueryable<Player> Players { get; }
        IQueryable<Player> PlayersNoTracking { get; }
        IQueryable<Game> Games { get; }
        IQueryable<Game> GamesNoTracking { get; }
        IQueryable<OddsLookup> OddsLookups { get; }
        IQueryable<OddsLookup> OddsLookupsNoTracking { get; }
        /// <summary>
        /// pagingInfo defaults to null, so callers may omit paging.
        /// </summary>
        IQueryable<PlayerGame> GetShowdownDisplayQuery(FilterAndOptions filters, PagingInfo pagingInfo = null);
        /// <summary>
        /// Takes the same filters but no PagingInfo, so its count cannot depend on a page.
        /// </summary>
        int GetShowdownDisplayCount(FilterAndOptions filters);
        IQueryable<PlayerGame> GetCalculateStatsQuery(FilterAndOptions filters, CumulativeStatsOptions csOptions);
        string ConnectionString { get; }
        /// <summary>
        /// These members require T to be a class implementing IDbObject.
        /// </summary>
        void Add<T>(T s) where T : class, IDbObject;
        void Attach<T>(T s) where T : class, IDbObject;
        /// <summary>
        /// Detach and ExistsInContext only require a class, so they also accept types that do not
        /// implement IDbObject.
        /// </summary>
        void Detach<T>(T o) where T : class;
        bool ExistsInContext<T>(T entity) where T : class;
        T Find<T>(string key) where T : class, IDbObject;
        void AddRange<T>(List<T> s) where T : class, IDbObject;
        void Remove<T>(T s) where T : class, IDbObject;
        /// <summary>
        /// When the argument is exactly one of these list types, C# picks the non-generic overload
        /// over AddOrUpdate&lt;T&gt;; other IDbObject lists fall to the generic one.
        /// </summary>
        ProcessingResults AddOrUpdate(List<Game> rows);
        ProcessingResults AddOrUpdate(List<PlayerGame> rows);
        ProcessingResults AddOrUpdate(List<HandHistory> rows);
        ProcessingResults AddOrUpdate(List<PlayerRound> rows);
        ProcessingResults AddOrUpdate(List<Site> rows);
        ProcessingResults AddOrUpdate(List<Level> rows);
        ProcessingResults AddOrUpdate(List<BuyIn> rows);
        ProcessingResults AddOrUpdate(List<Player> rows);
        ProcessingResults AddOrUpdate(List<CumulativeStats> rows);
        ProcessingResults AddOrUpdate<T>(List<T> rows) where T : class, IDbObject;
        void DeleteData();
        void SaveChanges();
        Task SaveChangesAsync();
        string GetDbLocation();
        void DeleteCumulativeStats(string connectionString);
        void DeletePlayers(string connectionString);
        ProcessingResults ExecuteNonQuerySQL(string sql, string connectionString);
        ProcessingResults ExecuteScalarSQL(string sql, string connectionString);
        /// <summary>
        /// Runs the named procedure with the Name and Parameters values carried by StoredProcedure.
        /// </summary>
        ProcessingResults ExecuteStoredProcedure(StoredProcedure sp, string connectionString);
        ProcessingResults BulkLoad(List<OddsLookup> items, string connectionString);
    }
}
