/*
 * Wraps one Entity Framework context as a unit of work that the rest of the program reads and
 * writes through; the constructor creates the context and Dispose releases it. Queries come from
 * paired properties, one tracking and one AsNoTracking, and many of them use Include to eager-load
 * related rows. Writes go through Add, the state setters or the AddOrUpdate overloads, and none of
 * them reach the database until SaveChanges or SaveChangesAsync runs. A second group of methods
 * skips the context and sends SQL straight to a SQL Server Compact database over its own
 * SqlCeConnection, logging failures to the injected logger instead of throwing them. The display
 * and statistics query builders chain optional filters onto PlayerGame queries.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity; // needed for context load optimization
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Text;
using DataLayerInterface;
using System.Data.Entity.Migrations;
using System.Data.SqlServerCe;
using System.Threading.Tasks;
using System.Threading;
using System.Data.SqlTypes;
using CommonLibStandard;

namespace DataLayerWpfApp
{
    // does UOW and Repository pattern
    public class ShowdownRepository : IShowdownRepository, IDisposable
    {
        /// <summary>
        /// Smallest DateTime that the SQL datetime type can store, taken from SqlDateTime.MinValue.
        /// </summary>
        private static readonly DateTime _minDatetime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;

        // ef context object
        private PS_Data_EF _context;

        /// <summary>
        /// Receives every exception that the raw-SQL methods catch. Those methods log and return
        /// instead of rethrowing, so their failures surface here and in the returned results.
        /// </summary>
        private ICommonLibLogger _logger { get; set; }

        /// <summary>
        /// When this is false, Entity Framework stops scanning tracked entities on SaveChanges.
        /// Property edits made to tracked objects, such as those done by CopyFrom in AddOrUpdate,
        /// are then only saved if DetectChanges is called first.
        /// </summary>
        public bool AutoDetectChangesEnabled
        {
            get
            {
                return _context.Configuration.AutoDetectChangesEnabled;
            }
            set
            {
                _context.Configuration.AutoDetectChangesEnabled = value;
            }
        }

        /// <summary>
        /// Compares every tracked entity with its snapshot and updates entry states. It is needed
        /// before saving whenever AutoDetectChangesEnabled has been turned off.
        /// </summary>
        public void DetectChanges()
        {
            _context.ChangeTracker.DetectChanges();
        }

        /// <summary>
        /// Exposes the underlying context as a plain object, so a caller that uses it shares the
        /// same tracked entities and pending changes as this repository.
        /// </summary>
        public object Context
        {
            get
            {
                return _context;
            }
        }

        /// <summary>
        /// Schema version text, "1.0.0" unless a caller assigns another value.
        /// </summary>
        public string SCHEMA_VERSION { get; set; } = "1.0.0";

        /// <summary>
        /// Each repository owns its own context, so entities tracked here are unknown to any other
        /// repository instance. The logger is kept for the raw-SQL methods.
        /// </summary>
        public ShowdownRepository(ICommonLibLogger logger)
        {
            _context = new PS_Data_EF();
            _logger = logger;
        }

        /// <summary>
        /// Returns the context's entry for the object typed as object, so callers can inspect its
        /// state without referencing Entity Framework types.
        /// </summary>
        public object GetDbEntry<T>(T o)
        {
            return _context.Entry(o);
        }

        /// <summary>
        /// Stops the context from tracking the object, so later saves ignore it. Null input, and
        /// objects not found among the locally tracked entities, are left alone.
        /// </summary>
        public void Detach<T>(T o) where T : class
        {
            if (o == null)
            {
                return;
            }

            if (_context.Entry(o) == null)
            {
                return;
            }

            // Detaching goes through ObjectContext because DbContext has no Detach method.
            // ExistsInContext looks only at DbSet.Local, which lists Added, Unchanged and Modified
            // entities, so an entity marked Deleted is not detached here.
            if (ExistsInContext(o))
            {
                ((IObjectContextAdapter)_context).ObjectContext.Detach(o);
            }
        }

        /// <summary>
        /// Read from the context's own connection. The no-argument delete methods reuse it to open
        /// a separate SqlCeConnection to the same database.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return _context.Database.Connection.ConnectionString;
            }
        }

        /// <summary>
        /// Timeout in seconds for the commands the context sends; it applies to queries and saves
        /// issued after this call.
        /// </summary>
        public void SetTimeout(int value)
        {
            _context.Database.CommandTimeout = value;
        }

        /// <summary>
        /// Setting an entry's state attaches a detached object first, so these setters also work on
        /// objects the context has not seen yet. Unchanged means nothing is written for the object
        /// on the next save.
        /// </summary>
        public void SetUnchanged<T>(T o)
        {
            _context.Entry(o).State = System.Data.Entity.EntityState.Unchanged;
        }
        /// <summary>
        /// Marks every mapped property as changed, so the next save writes an UPDATE for the whole
        /// row, not only for the fields that differ.
        /// </summary>
        public void SetModified(object o)
        {
            _context.Entry(o).State = System.Data.Entity.EntityState.Modified;
        }

        /// <summary>
        /// The row is deleted on the next SaveChanges; the object stays in memory until then.
        /// </summary>
        public void SetDeleted(object o)
        {
            _context.Entry(o).State = System.Data.Entity.EntityState.Deleted;
        }

        /// <summary>
        /// The object is inserted on the next SaveChanges, and IsAdded below reports true until a
        /// save succeeds.
        /// </summary>
        public void SetAdded(object o)
        {
            _context.Entry(o).State = System.Data.Entity.EntityState.Added;
        }

        public bool IsAdded(object o)
        {
            return _context.Entry(o).State == System.Data.Entity.EntityState.Added;
        }
        /// <summary>
        /// Flags one property so that only its column is written, and leaves the entity's other
        /// properties as they were. The name must match a mapped property of the object.
        /// </summary>
        public void SetIsModifiedField(object o, string propertyName)
        {
            _context.Entry(o).Property(propertyName).IsModified = true;
        }

        public bool IsModified(object o)
        {
            return _context.Entry(o).State == System.Data.Entity.EntityState.Modified;
        }

        /// <summary>
        /// Tracking query that eager-loads each row's player with site, its rounds, and its game
        /// with level, buy-in and hand histories. The typed AddOrUpdate for PlayerGame loads
        /// existing rows through this property, so all of those related objects come along.
        /// </summary>
        public IQueryable<PlayerGame> PlayerGames
        {
            get
            {
                return _context.PlayerGames.Include(x => x.Player.Site).Include(y => y.PlayerRounds).Include(x => x.Game.Level).Include(x => x.Game.BuyIn).Include(pg => pg.Game.HandHistories);
            }
        }

        /// <summary>
        /// Same shape as PlayerGames but untracked. Results load with less overhead, but edits to
        /// them are not saved by SaveChanges unless the objects are attached first.
        /// </summary>
        public IQueryable<PlayerGame> PlayerGamesNoTracking
        {
            get
            {
                return _context.PlayerGames.Include(pg => pg.Player.Site).Include(y => y.PlayerRounds).Include(pg => pg.Game.Level).Include(pg => pg.Game.BuyIn).Include(pg => pg.Game.HandHistories).AsNoTracking();
            }
        }

        /// <summary>
        /// Loads each stats row's player and site across every Type value. AddOrUpdate for
        /// CumulativeStats matches keys against this set.
        /// </summary>
        public IQueryable<CumulativeStats> CumulativeStats
        {
            get
            {
                return _context.CumulativeStats.Include(x => x.Player.Site);
            }
        }

        public IQueryable<CumulativeStats> CumulativeStatsNoTracking
        {
            get
            {
                return _context.CumulativeStats.Include(x => x.Player.Site).AsNoTracking();
            }
        }

        /// <summary>
        /// These stats views read one table and differ only by the Type value they keep: Per_Day,
        /// Per_Month, All_Time or DbStats.
        /// </summary>
        public IQueryable<CumulativeStats> CumulativeStatsDaily
        {
            get
            {
                return _context.CumulativeStats.Include(x => x.Player.Site).Where(c => c.Type == CumulativeStatsType.Per_Day);
            }
        }

        public IQueryable<CumulativeStats> CumulativeStatsMonthly
        {
            get
            {
                return _context.CumulativeStats.Include(x => x.Player.Site).Where(c => c.Type == CumulativeStatsType.Per_Month);
            }
        }

        public IQueryable<CumulativeStats> CumulativeStatsAllTime
        {
            get
            {
                return _context.CumulativeStats.Include(x => x.Player.Site).Where(c => c.Type == CumulativeStatsType.All_Time);
            }
        }

        public IQueryable<CumulativeStats> CumulativeStatsAllTimeNoTracking
        {
            get
            {
                return _context.CumulativeStats.Include(x => x.Player.Site).Where(c => c.Type == CumulativeStatsType.All_Time).AsNoTracking();
            }
        }

        /// <summary>
        /// Rows of type DbStats from the same cumulative stats table, with player and site loaded.
        /// </summary>
        public IQueryable<CumulativeStats> DbStats
        {
            get
            {
                return _context.CumulativeStats.Include(x => x.Player.Site).Where(c => c.Type == CumulativeStatsType.DbStats);
            }
        }


        // Use AsNoTracking alot on query as per https://msdn.microsoft.com/en-us/library/gg679467(v=vs.113).aspx

        // expensive query
        public IQueryable<Game> Games
        {
            get
            {
                // Eager-loads the buy-in, site, level and every hand history of each game, so one
                // game row can pull many history rows. Filter the query before enumerating it.
                return _context.Games.Include(x => x.BuyIn).Include(y => y.Site).Include(z => z.Level).Include(g => g.HandHistories);
            }
        }

        public IQueryable<Game> GamesNoTracking
        {
            get
            {
                return _context.Games.Include(x => x.BuyIn).Include(y => y.Site).Include(z => z.Level).Include(g => g.HandHistories).AsNoTracking();
            }
        }

        // expensive query
        public IQueryable<HandHistory> HandHistories
        {
            get
            {
                return _context.Handhistories;
            }
        }

        public IQueryable<HandHistory> HandHistoriesNoTracking
        {
            get
            {
                return _context.Handhistories.AsNoTracking();
            }
        }

        // only exposed for optimized player stats analysis
        public IQueryable<Player> Players
        {
           get
            {
                // Loads each player's site; PlayersNoTracking below does not include it.
                return _context.Players.Include(x => x.Site);
            }
        }

        public IQueryable<Player> PlayersNoTracking
        {
            get
            {
                // Untracked and without the site include; GetPlayers builds on this query.
                return _context.Players.AsNoTracking();
            }
        }

        public IQueryable<Site> Sites
        {
            get
            {
                return _context.Sites;
            }
        }

        public IQueryable<Site> SitesNoTracking
        {
            get
            {
                return _context.Sites.AsNoTracking();
            }
        }

        public IQueryable<Level> Levels
        {
            get
            {
                return _context.Levels;
            }
        }

        public IQueryable<Level> LevelsNoTracking
        {
            get
            {
                return _context.Levels.AsNoTracking();
            }
        }

        public IQueryable<BuyIn> BuyIns
        {
            get
            {
                return _context.BuyIns;
            }
        }

        public IQueryable<BuyIn> BuyInsNoTracking
        {
            get
            {
                return _context.BuyIns.AsNoTracking();
            }
        }

        public IQueryable<PlayerRound> PlayerRounds
        {
            get
            {
                return _context.PlayerRounds;
            }
        }

        public IQueryable<PlayerRound> PlayerRoundsNoTracking
        {
            get
            {
                return _context.PlayerRounds.AsNoTracking();
            }
        }

        /// <summary>
        /// Odds rows are read here through Entity Framework, but BulkLoad writes them with a direct
        /// table insert that this context does not see.
        /// </summary>
        public IQueryable<OddsLookup> OddsLookups
        {
            get
            {
                return _context.OddsLookups;
            }
        }

        public IQueryable<OddsLookup> OddsLookupsNoTracking
        {
            get
            {
                return _context.OddsLookups.AsNoTracking();
            }
        }

        /// <summary>
        /// Tracking only; there is no untracked variant.
        /// </summary>
        public IQueryable<SchemaVersion> SchemaVersions
        {
            get
            {
                return _context.SchemaVersions;
            }
        }

        // ***
        // Direct manipulation methods
        // ***
        public void Add<T>(T s) where T : class, IDbObject
        {
            // Queues an insert for the next save; from here on the entity is tracked as Added.
            _context.Set<T>().Add(s);
        }

        public void Attach<T>(T s) where T : class, IDbObject
        {
            // Tracks the entity as Unchanged on the assumption that its row already exists, so
            // later property edits become UPDATEs.
            _context.Set<T>().Attach(s);
        }

        /// <summary>
        /// Checks by reference against the objects already in the context's Local collection,
        /// without a database query. A different instance with the same key returns false.
        /// </summary>
        public bool ExistsInContext<T>(T entity) where T : class
        {
            return _context.Set<T>().Local.Any(e => e == entity);
        }

        public T Find<T>(string key) where T : class, IDbObject
        {
            // Find looks among tracked entities first and only queries the database if the key is
            // not there. It returns null when no row matches, and the key is a single string.
            return _context.Set<T>().Find(key);
        }

        public void AddRange<T>(List<T> s) where T : class, IDbObject
        {
            // Marks the whole list as Added in one call.
            _context.Set<T>().AddRange(s);
        }

        public void Remove<T>(T s) where T : class, IDbObject
        {
            // Marks a tracked entity Deleted; its row goes on the next save.
            _context.Set<T>().Remove(s);
        }



        /// <summary>
        /// Upserts a batch of games by Key. One query fetches the stored rows whose keys appear in
        /// the list, then each input is either added as new or has its values copied onto the
        /// tracked stored copy. Example: inputs A, B and C with only B stored give 2 inserts and 1
        /// update. Nothing is written until SaveChanges.
        /// </summary>
        public ProcessingResults AddOrUpdate(List<Game> rows)
        {
            ProcessingResults results = new ProcessingResults();

            // On an empty list the key list is empty, the lookup returns no rows and both counts
            // stay at 0.
            var keys = rows.Select(x => x.Key).ToList();

            // Loaded through the tracking Games property, so updated objects are tracked and
            // saved, and the includes pull each game's related rows along. Contains on the key
            // list becomes a SQL IN clause.
            Dictionary<string, Game> dbItems = this.Games.Where(x => keys.Contains(x.Key)).ToDictionary(x => x.Key, y => y);

            foreach (Game item in rows)
            {
                Game resultItem;
                // If the input holds the same key twice and that key is not stored, both copies
                // are added. If it is stored, both copies are written onto the same object and the
                // later one's values remain.
                if (!dbItems.TryGetValue(item.Key, out resultItem))
                {
                    Add(item);
                    results.number_inserts++;
                }
                else
                {
                    // CopyFrom writes onto the tracked instance, not the input object, so the
                    // input itself stays untracked.
                    resultItem.CopyFrom(item);
                    results.number_updates++;
                }
            }

            return results;
        }

        /// <summary>
        /// Same upsert as the Game overload, over hand histories loaded through the tracking
        /// HandHistories property, which has no includes.
        /// </summary>
        public ProcessingResults AddOrUpdate(List<HandHistory> rows)
        {
            ProcessingResults results = new ProcessingResults();

            var keys = rows.Select(x => x.Key).ToList();


            Dictionary<string, HandHistory> dbItems = this.HandHistories.Where(x => keys.Contains(x.Key)).ToDictionary(x => x.Key, y => y);

            foreach (HandHistory item in rows)
            {
                HandHistory resultItem;
                if (!dbItems.TryGetValue(item.Key, out resultItem))
                {
                    Add(item);
                    results.number_inserts++;
                }
                else
                {
                    resultItem.CopyFrom(item);
                    results.number_updates++;
                }
            }

            return results;
        }

        /// <summary>
        /// Same upsert over player rounds, matched by Key against the tracking PlayerRounds set.
        /// </summary>
        public ProcessingResults AddOrUpdate(List<PlayerRound> rows)
        {
            ProcessingResults results = new ProcessingResults();

            var keys = rows.Select(x => x.Key).ToList();


            Dictionary<string, PlayerRound> dbItems = this.PlayerRounds.Where(x => keys.Contains(x.Key)).ToDictionary(x => x.Key, y => y);

            foreach (PlayerRound item in rows)
            {
                PlayerRound resultItem;
                if (!dbItems.TryGetValue(item.Key, out resultItem))
                {
                    Add(item);
                    results.number_inserts++;
                }
                else
                {
                    resultItem.CopyFrom(item);
                    results.number_updates++;
                }
            }

            return results;
        }

        /// <summary>
        /// Same upsert over sites. Sites and the other lookup sets below load without includes, so
        /// only the rows themselves are fetched.
        /// </summary>
        public ProcessingResults AddOrUpdate(List<Site> rows)
        {
            ProcessingResults results = new ProcessingResults();

            var keys = rows.Select(x => x.Key).ToList();


            Dictionary<string, Site> dbItems = this.Sites.Where(x => keys.Contains(x.Key)).ToDictionary(x => x.Key, y => y);

            foreach (Site item in rows)
            {
                Site resultItem;
                if (!dbItems.TryGetValue(item.Key, out resultItem))
                {
                    Add(item);
                    results.number_inserts++;
                }
                else
                {
                    resultItem.CopyFrom(item);
                    results.number_updates++;
                }
            }

            return results;
        }

        public ProcessingResults AddOrUpdate(List<Level> rows)
        {
            ProcessingResults results = new ProcessingResults();

            var keys = rows.Select(x => x.Key).ToList();


            Dictionary<string, Level> dbItems = this.Levels.Where(x => keys.Contains(x.Key)).ToDictionary(x => x.Key, y => y);

            foreach (Level item in rows)
            {
                Level resultItem;
                if (!dbItems.TryGetValue(item.Key, out resultItem))
                {
                    Add(item);
                    results.number_inserts++;
                }
                else
                {
                    resultItem.CopyFrom(item);
                    results.number_updates++;
                }
            }

            return results;
        }

        public ProcessingResults AddOrUpdate(List<BuyIn> rows)
        {
            ProcessingResults results = new ProcessingResults();

            var keys = rows.Select(x => x.Key).ToList();


            Dictionary<string, BuyIn> dbItems = this.BuyIns.Where(x => keys.Contains(x.Key)).ToDictionary(x => x.Key, y => y);

            foreach (BuyIn item in rows)
            {
                BuyIn resultItem;
                if (!dbItems.TryGetValue(item.Key, out resultItem))
                {
                    Add(item);
                    results.number_inserts++;
                }
                else
                {
                    resultItem.CopyFrom(item);
                    results.number_updates++;
                }
            }

            return results;
        }

        /// <summary>
        /// Same upsert over players, loaded with their site through the Players property.
        /// </summary>
        public ProcessingResults AddOrUpdate(List<Player> rows)
        {
            ProcessingResults results = new ProcessingResults();

            var keys = rows.Select(x => x.Key).ToList();

            Dictionary<string, Player> dbItems = this.Players.Where(x => keys.Contains(x.Key)).ToDictionary(x => x.Key, y => y);

            foreach (Player item in rows)
            {
                Player resultItem;
                if (!dbItems.TryGetValue(item.Key, out resultItem))
                {
                    Add(item);
                    results.number_inserts++;
                }
                else
                {
                    resultItem.CopyFrom(item);
                    results.number_updates++;
                }
            }

            return results;
        }

        /// <summary>
        /// Same upsert over player games. Matching goes through PlayerGames, so every stored row is
        /// fetched with its player, rounds and game graph, which makes this the heaviest overload.
        /// </summary>
        public ProcessingResults AddOrUpdate(List<PlayerGame> rows)
        {
            ProcessingResults results = new ProcessingResults();

            var keys = rows.Select(x => x.Key).ToList();

            Dictionary<string, PlayerGame> dbItems = this.PlayerGames.Where(x => keys.Contains(x.Key)).ToDictionary(x => x.Key, y => y);

            foreach (PlayerGame item in rows)
            {
                PlayerGame resultItem;
                if (!dbItems.TryGetValue(item.Key, out resultItem))
                {
                    Add(item);
                    results.number_inserts++;
                }
                else
                {
                    resultItem.CopyFrom(item);
                    results.number_updates++;
                }
            }

            return results;
        }

        /// <summary>
        /// Same upsert over cumulative stats of every Type, since the key lookup uses the
        /// unfiltered CumulativeStats property.
        /// </summary>
        public ProcessingResults AddOrUpdate(List<CumulativeStats> rows)
        {
            ProcessingResults results = new ProcessingResults();

            var keys = rows.Select(x => x.Key).ToList();

            Dictionary<string, CumulativeStats> dbItems = this.CumulativeStats.Where(x => keys.Contains(x.Key)).ToDictionary(x => x.Key, y => y);

            foreach (CumulativeStats item in rows)
            {
                CumulativeStats resultItem;
                if (!dbItems.TryGetValue(item.Key, out resultItem))
                {
                    Add(item);
                    results.number_inserts++;
                }
                else
                {
                    resultItem.CopyFrom(item);
                    results.number_updates++;
                }
            }

            return results;
        }

        /// <summary>
        /// Generic form of the typed overloads. It reads straight from the entity set, so no
        /// related rows are eager-loaded, and it works for any IDbObject type.
        /// </summary>
        public ProcessingResults AddOrUpdate<T>(List<T> rows) where T : class, IDbObject
        {
            ProcessingResults results = new ProcessingResults();

            var keys = rows.Select(x => x.Key).ToList();

            // Stored rows must have unique Keys here, because ToDictionary throws on a repeated
            // key.
            Dictionary<string, T> dbItems = this._context.Set<T>().Where(x => keys.Contains(x.Key)).ToDictionary(x => x.Key, y => y);

            foreach (T item in rows)
            {
                T resultItem;
                if (!dbItems.TryGetValue(item.Key, out resultItem))
                {
                    _context.Set<T>().Add(item);
                    results.number_inserts++;
                }
                else
                {
                    resultItem.CopyFrom(item);
                    results.number_updates++;
                }
            }

            return results;
        }

        // get players from unfiltered data
        // sorted in descending order so that hero players are normally at top of combo box
        public IQueryable<Player> GetPlayers(bool getFromShowdowns)
        {
            var result = new List<string>();

            // Distinct applies to the whole Player entity; the descending order is by PlayerName.
            var dbpq = PlayersNoTracking.Distinct();
            // Returns an untracked query that has not run yet; each enumeration runs it again
            // against the database.
            return dbpq.OrderByDescending(x => x.PlayerName);
        }

        /// <summary>
        /// Projects the ordered player query down to names. Because Distinct ran on whole Player
        /// rows, a name shared by two player rows appears twice.
        /// </summary>
        public IQueryable<string> GetPlayerNames(bool getFromShowdowns)
        {
            var result = new List<string>();

            var dbpq = GetPlayers(getFromShowdowns);
            return dbpq.Select(x => x.PlayerName);
        }

        // encapsulate handling UI concurrency issues - retry
        public void SaveChanges()
        {
            // allow 5 tries to save the changes
            int tries = 0;
            // retry turns true only after a save succeeds. The loop runs until that happens or
            // until five attempts have failed.
            var retry = false;
            // Keeps the most recent exception so it can be rethrown once the attempts run out.
            Exception retryex = null;
            
            do
            {
                try
                {
                    tries++;

                    _context.SaveChanges();
                    retry = true;
                }
                catch (DbUpdateConcurrencyException duce)
                {
                    retryex = duce;
                    // Single throws if the conflict lists more than one entry. That exception
                    // leaves this catch block and the method without any further retries.
                    var entry = duce.Entries.Single();
                    var cuv = entry.GetDatabaseValues();

                    // No stored values means the row was deleted in the meantime. Retrying cannot
                    // resolve that, so the conflict is rethrown at once.
                    if (cuv == null)
                        throw duce;

                    // Adopts the stored values as the originals while keeping this context's
                    // current values, so the next attempt overwrites the other writer's changes.
                    entry.OriginalValues.SetValues(cuv);
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception e)
                {
                    // Any other failure, including a database error, is also retried after a
                    // one-second wait.
                    retryex = e;
                    // ok it failed for some other reason - wait and retry
                    // wish we could log this somewhere
                    System.Threading.Thread.Sleep(1000);
                }
            } while (!retry && tries < 5);

            // Example: five failures leave tries at 5 and retry false, so the last exception is
            // thrown after about five seconds of waiting. A success on the third try returns
            // quietly.
            if (!retry && tries >= 5 && retryex != null)
                throw retryex;
        }

        /// <summary>
        /// Resets the entry's original values to what is now stored and leaves its current values
        /// as they are, so the next save treats the stored row as the baseline.
        /// </summary>
        public void RefreshEntity(object o)
        {
            var entry = _context.Entry(o);
            var cuv = entry.GetDatabaseValues();
            entry.OriginalValues.SetValues(cuv);
        }

        /// <summary>
        /// Makes a single attempt with no retry or conflict handling, unlike SaveChanges;
        /// exceptions reach the awaiting caller.
        /// </summary>
        public async Task SaveChangesAsync()
        {
            await _context.SaveChangesAsync();
        }
        #region SQLServerCE update

        public string GetDbLocation()
        {
            return _context.DatabaseFullPath;
        }

        /// <summary>
        /// Empties the cumulative stats table of the database the context is connected to.
        /// </summary>
        public void DeleteCumulativeStats()
        {
            DeleteCumulativeStats(ConnectionString);
        }

        /// <summary>
        /// Runs one DELETE over its own connection, outside the context. Tracked CumulativeStats
        /// objects stay in memory, and failures, including a bad connection string, are only
        /// logged.
        /// </summary>
        public void DeleteCumulativeStats(string connectionString)
        {
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(connectionString);
                conn.Open();

                StringBuilder sb = new StringBuilder();

                sb.AppendLine("delete from cumulative_stats;");

                var insertCommand = conn.CreateCommand();
                insertCommand.CommandText = sb.ToString();
                insertCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                _logger.LogError($"Exception: {e.Message}");
            }
            finally
            {
                // conn is still null if the constructor threw, hence the null-conditional close.
                conn?.Close();
            }
        }

        /// <summary>
        /// Clears the data tables of the context's database with raw SQL, so objects already
        /// tracked by the context stay tracked as if their rows still existed.
        /// </summary>
        public void DeleteData()
        {
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(ConnectionString);
                conn.Open();
                StringBuilder sb;

                sb = new StringBuilder();
                var comm = conn.CreateCommand();
                // Each table is cleared by a separate command with no transaction. A failure stops
                // the sequence, leaving earlier tables empty and later ones untouched, and the
                // error is only logged.
                sb.AppendLine("delete from cumulative_stats;");
                var dcsCommand = conn.CreateCommand();
                dcsCommand.CommandText = sb.ToString();
                dcsCommand.ExecuteNonQuery();

                sb = new StringBuilder();
                sb.AppendLine("delete from playerrounds;");
                var drCommand = conn.CreateCommand();
                drCommand.CommandText = sb.ToString();
                drCommand.ExecuteNonQuery();

                sb = new StringBuilder();
                sb.AppendLine("delete from playergames;");
                var pgCommand = conn.CreateCommand();
                pgCommand.CommandText = sb.ToString();
                pgCommand.ExecuteNonQuery();

                sb = new StringBuilder();
                sb.AppendLine("delete from handhistories;");
                var hhCommand = conn.CreateCommand();
                hhCommand.CommandText = sb.ToString();
                hhCommand.ExecuteNonQuery();

                sb = new StringBuilder();
                sb.AppendLine("delete from games;");
                var gCcommand = conn.CreateCommand();
                gCcommand.CommandText = sb.ToString();
                gCcommand.ExecuteNonQuery();

                sb = new StringBuilder();
                sb.AppendLine("delete from levels;");
                var lCcommand = conn.CreateCommand();
                lCcommand.CommandText = sb.ToString();
                lCcommand.ExecuteNonQuery();

                sb = new StringBuilder();
                sb.AppendLine("delete from players;");
                var pCcommand = conn.CreateCommand();
                pCcommand.CommandText = sb.ToString();
                pCcommand.ExecuteNonQuery();

                sb = new StringBuilder();
                sb.AppendLine("delete from sites;");
                var sCcommand = conn.CreateCommand();
                sCcommand.CommandText = sb.ToString();
                sCcommand.ExecuteNonQuery();

                sb = new StringBuilder();
                sb.AppendLine("delete from buyin;");
                var bCcommand = conn.CreateCommand();
                bCcommand.CommandText = sb.ToString();
                bCcommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                _logger.LogError($"Exception: {e.Message}");
            }
            finally
            {
                conn?.Close();
            }
        }

        /// <summary>
        /// Clears only the players table at the given connection; as in the other delete methods,
        /// errors are logged and not thrown.
        /// </summary>
        public void DeletePlayers(string connectionString)
        {
            SqlCeConnection conn = null;
            try
            {
                conn = new SqlCeConnection(connectionString);
                conn.Open();

                StringBuilder sb = new StringBuilder();

                sb.AppendLine("delete from players;");

                var insertCommand = conn.CreateCommand();
                insertCommand.CommandText = sb.ToString();
                insertCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                _logger.LogError($"Exception: {e.Message}");
            }
            finally
            {
                conn?.Close();
            }
        }

        // provide a generic sql execution for this context, used for updating hero flag
        public ProcessingResults ExecuteNonQuerySQL(string sql, string connectionString)
        {
            // The SQL text runs exactly as given, inside a transaction. number_updates receives
            // the affected-row count, and any failure is logged and added to Exceptions rather
            // than thrown, so callers must check that list.
            SqlCeConnection conn = null;
            ProcessingResults results = new ProcessingResults();

            try
            {
                conn = new SqlCeConnection(connectionString);
                conn.Open();
                // Opening the connection and beginning the transaction sit in the outer try, so a
                // bad connection string lands in the outer catch, where no rollback is needed.
                SqlCeTransaction transaction = conn.BeginTransaction();

                try
                {
                    var comm = conn.CreateCommand();
                    comm.CommandText = sql;

                    comm.Transaction = transaction;
                    results.number_updates = comm.ExecuteNonQuery();
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    _logger.LogError($"Exception: {e.Message}");
                    results.Exceptions.Add(e);
                    // Rolls back so none of the statement's changes persist; number_updates stays
                    // 0.
                    transaction.Rollback();
                }
                finally
                {
                    conn.Close();
                }
            }
            catch (Exception e)
            {
                _logger.LogError($"Exception: {e.Message}");
                results.Exceptions.Add(e);
            }

            return results;
        }

        // provide a generic sql execution for this context
        public ProcessingResults ExecuteScalarSQL(string sql, string connectionString)
        {
            // Works like ExecuteNonQuerySQL, but the first column of the first result row is
            // stored in number_updates.
            SqlCeConnection conn = null;
            ProcessingResults results = new ProcessingResults();

            try
            {
                conn = new SqlCeConnection(connectionString);
                conn.Open();
                SqlCeTransaction transaction = conn.BeginTransaction();

                try
                {
                    var comm = conn.CreateCommand();
                    comm.CommandText = sql;

                    comm.Transaction = transaction;
                    // The (int) cast unboxes the scalar, so a result that is null or not a boxed
                    // int throws here. That failure is recorded and number_updates is left at 0.
                    results.number_updates = (int)comm.ExecuteScalar();
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    _logger.LogError($"Exception: {e.Message}");
                    results.Exceptions.Add(e);
                    transaction.Rollback();
                }
                finally
                {
                    // The transaction is disposed before the connection closes, after either
                    // commit or rollback.
                    transaction.Dispose();
                    conn.Close();
                }
            }
            catch (Exception e)
            {
                _logger.LogError($"Exception: {e.Message}");
                results.Exceptions.Add(e);
            }

            return results;
        }

        /// <summary>
        /// Inserts odds rows directly into the table, bypassing the context; the returned count is
        /// the list size only when every row went in.
        /// </summary>
        public ProcessingResults BulkLoad(List<OddsLookup> items, string connectionString)
        {
            SqlCeConnection conn = null;
            ProcessingResults results = new ProcessingResults();

            try
            {
                conn = new SqlCeConnection(connectionString);
                conn.Open();

                try
                {
                    StringBuilder sb = new StringBuilder();

                    var comm = conn.CreateCommand();
                    // TableDirect opens the oddslookup table itself, with no SQL, and the
                    // updatable result set lets rows be inserted straight into it.
                    comm.CommandType = System.Data.CommandType.TableDirect;
                    comm.CommandText = "oddslookup";

                    SqlCeResultSet rs = comm.ExecuteResultSet(ResultSetOptions.Scrollable | ResultSetOptions.Updatable);

                    foreach (OddsLookup oddsLookup in items)
                    {
                        var updatableRecord = rs.CreateRecord();
                        // Values are set by column position, so ordinals 0 to 4 must follow the
                        // table's column order: the key first, then the four doubles.
                        updatableRecord.SetString(0, oddsLookup.Key);
                        updatableRecord.SetDouble(1, oddsLookup.ex_wp_p1);
                        updatableRecord.SetDouble(2, oddsLookup.ex_eq_p1);
                        updatableRecord.SetDouble(3, oddsLookup.ex_wp_p2);
                        updatableRecord.SetDouble(4, oddsLookup.ex_eq_p2);

                        // Each Insert writes immediately and there is no transaction, so if a
                        // later item fails the earlier ones stay stored while number_updates
                        // remains 0.
                        rs.Insert(updatableRecord);
                    }

                    results.number_updates = items.Count;
                }
                catch (Exception e)
                {
                    _logger.LogError($"Exception: {e.Message}");
                    results.Exceptions.Add(e);
                }
                finally
                {
                    conn.Close();
                }
            }
            catch (Exception e)
            {
                _logger.LogError($"Exception: {e.Message}");
                results.Exceptions.Add(e);
            }

            return results;
        }

        public ProcessingResults ExecuteStoredProcedure(StoredProcedure sp, string connectionString)
        {
            // Always throws NotImplementedException, so no caller can run stored procedures
            // through this class.
            throw new NotImplementedException("SQL Server CE does not support stored procedures");
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal; for example
        /// it's becomes it''s. Null and empty strings come back unchanged.
        /// </summary>
        private string EscapeSingleQuote(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;


            return s.Replace("'", "''");
        }

        // deprecated in favour of ExecuteStoredProcedure
        public ProcessingResults UpsertRecords<T>(DbSet<T> entities, List<T> new_rows) where T : class, IDbObject
        {
            // The migrations AddOrUpdate matches rows on the entity key and reads the set to
            // choose between insert and update for each row. Changes still need SaveChanges, and
            // the returned results carry no counts.
            ProcessingResults results = new ProcessingResults();

            entities.AddOrUpdate(new_rows.ToArray()); // AddOrUpdate Method (DbSetMigrationsExtensions) https://msdn.microsoft.com/en-us/library/dn540175(v=vs.113).aspx
            return results;
        }

        // this could be use to call SP_UPSERT GENERIC SP
        private string GenerateUpsertCmd<T>(T x)
        {
            // Always throws NotImplementedException.
            throw new NotImplementedException("Upsert/merge command not supported by SQL Server CE");
        }

        /// <summary>
        /// Builds, without running it, an untracked query of player games for display. Each
        /// optional filter adds a Where clause, the rows are sorted newest game first, and an
        /// optional page is cut out. GetShowdownDisplayCount repeats the same filters, so its total
        /// matches the rows this query can return.
        /// </summary>
        public IQueryable<PlayerGame> GetShowdownDisplayQuery(FilterAndOptions filters, PagingInfo pagingInfo = null)
        {
            // initialise query
            var dbpq = PlayerGamesNoTracking;

            // apply filter options settings
            if (!filters.ShowAllGames)
            {
                // IsShowdown and Exclude filter only when ShowAllGames is false, here and in the
                // count query below.
                dbpq = dbpq.Where(s => s.IsShowdown);
                if (!filters.ShowExcluded)
                {
                    dbpq = dbpq.Where(s => s.Exclude == 0);
                }
            }

            // A null or empty filter string means that field is not filtered.
            if (!string.IsNullOrEmpty(filters.SelectedSiteKey))
            {
                dbpq = dbpq.Where(s => s.Player.SiteKey == filters.SelectedSiteKey);
            }

            // SelectedPlayerKeys must not be null. An empty list means all players, and Contains
            // becomes a SQL IN clause.
            if (filters.SelectedPlayerKeys.Count > 0)
            {
                dbpq = dbpq.Where(s => filters.SelectedPlayerKeys.Contains(s.PlayerKey));
            }

            if (!string.IsNullOrEmpty(filters.SelectedGameType))
            {
                dbpq = dbpq.Where(x => x.Game.GameType == filters.SelectedGameType);
            }

            if (!string.IsNullOrEmpty(filters.SelectedBuyInKey))
            {
                // The buy-in and level filters compare against Description, so SelectedBuyInKey
                // and SelectedLevelKey must hold description text.
                dbpq = dbpq.Where(x => x.Game.BuyIn.Description == filters.SelectedBuyInKey);
            }

            if (!string.IsNullOrEmpty(filters.SelectedLevelKey))
            {
                dbpq = dbpq.Where(x => x.Game.Level.Description == filters.SelectedLevelKey);
            }

            // Modes other than Per_Day and Per_Month add no date filter. With no Timestamp the
            // clause is true for every row, so all dates pass.
            if (filters.SelectedMode == "Per_Day")
            {
                dbpq = dbpq.Where(s => !filters.Timestamp.HasValue || s.Day == filters.Timestamp.Value);
            }
            else
            if (filters.SelectedMode == "Per_Month")
            {
                dbpq = dbpq.Where(s => !filters.Timestamp.HasValue || s.Month == filters.Timestamp.Value);
            }

            if (filters.exclude_more_flop_players_than_showdown)
            {
                // Applies only when excluded games are hidden and only showdowns are shown. It
                // keeps games where as many players reached showdown as saw the flop.
                if (!filters.ShowExcluded && !filters.ShowAllGames)
                {
                    dbpq = dbpq.Where(x => x.Game.NumberAtFlop == x.Game.NumberAtShowdown);
                }
            }

            // order by to help multi table tourney
            dbpq = dbpq.OrderByDescending(s => s.Game.TimestampDt);

            // Paging is skipped, and all matching rows are returned, when pagingInfo is null, the
            // page number is below 1 or the page size is not positive. Skip relies on the
            // OrderByDescending above, because LINQ to Entities rejects Skip on an unordered
            // query.
            if (pagingInfo != null && pagingInfo.CurrentPage >= 1 && pagingInfo.ItemsPerPage > 0)
            {
                // Pages are cut from the newest-first order: page 3 with 20 per page holds rows
                // 41-60.
                dbpq = dbpq.Skip((pagingInfo.CurrentPage - 1) * pagingInfo.ItemsPerPage).Take(pagingInfo.ItemsPerPage);
            }

            return dbpq;
        }

        /// <summary>
        /// Counts with the same filters as GetShowdownDisplayQuery but without ordering or paging.
        /// It starts from the tracking PlayerGames property, but Count returns only a number, so no
        /// entities are loaded or tracked.
        /// </summary>
        public int GetShowdownDisplayCount(FilterAndOptions filters)
        {
            var dbpq = PlayerGames;

            // apply filter options settings
            if (!filters.ShowAllGames)
            {
                dbpq = dbpq.Where(s => s.IsShowdown);
                if (!filters.ShowExcluded)
                {
                    dbpq = dbpq.Where(s => s.Exclude == 0);
                }
            }

            if (!string.IsNullOrEmpty(filters.SelectedSiteKey))
            {
                dbpq = dbpq.Where(s => s.Player.SiteKey == filters.SelectedSiteKey);
            }

            if (filters.SelectedPlayerKeys.Count > 0)
            {
                dbpq = dbpq.Where(s => filters.SelectedPlayerKeys.Contains(s.PlayerKey));
            }

            if (!string.IsNullOrEmpty(filters.SelectedGameType))
            {
                dbpq = dbpq.Where(x => x.Game.GameType == filters.SelectedGameType);
            }

            if (!string.IsNullOrEmpty(filters.SelectedBuyInKey))
            {
                dbpq = dbpq.Where(x => x.Game.BuyIn.Description == filters.SelectedBuyInKey);
            }

            if (!string.IsNullOrEmpty(filters.SelectedLevelKey))
            {
                dbpq = dbpq.Where(x => x.Game.Level.Description == filters.SelectedLevelKey);
            }

            if (filters.SelectedMode == "Per_Day")
            {
                dbpq = dbpq.Where(s => !filters.Timestamp.HasValue || s.Day == filters.Timestamp.Value);
            }
            else
            if (filters.SelectedMode == "Per_Month")
            {
                dbpq = dbpq.Where(s => !filters.Timestamp.HasValue || s.Month == filters.Timestamp.Value);
            }

            if (filters.exclude_more_flop_players_than_showdown)
            {
                if (!filters.ShowExcluded && !filters.ShowAllGames)
                {
                    dbpq = dbpq.Where(x => x.Game.NumberAtFlop == x.Game.NumberAtShowdown);
                }
            }

            return dbpq.Count();
        }

        /// <summary>
        /// Builds an untracked statistics query that filters on columns stored on PlayerGame
        /// itself, such as SiteKey, GameType, BuyInDescription and LevelDescription, instead of
        /// going through Game and Player. Unlike the display query it keeps non-showdown and
        /// excluded games and applies no date or paging limits.
        /// </summary>
        public IQueryable<PlayerGame> GetCalculateStatsQuery(FilterAndOptions filters, CumulativeStatsOptions csOptions)
        {
            // initialise query
            var dbpq = PlayerGamesNoTracking; // use the denormalized data

            if (!string.IsNullOrEmpty(filters.SelectedSiteKey))
            {
                dbpq = dbpq.Where(s => s.SiteKey == filters.SelectedSiteKey);
            }

            if (filters.SelectedPlayerKeys.Count > 0)
            {
                dbpq = dbpq.Where(s => filters.SelectedPlayerKeys.Contains(s.PlayerKey));
            }

            if (!string.IsNullOrEmpty(filters.SelectedGameType))
            {
                dbpq = dbpq.Where(x => x.GameType == filters.SelectedGameType);
            }

            if (!string.IsNullOrEmpty(filters.SelectedBuyInKey))
            {
                dbpq = dbpq.Where(x => x.BuyInDescription == filters.SelectedBuyInKey);
            }

            if (!string.IsNullOrEmpty(filters.SelectedLevelKey))
            {
                dbpq = dbpq.Where(x => x.LevelDescription == filters.SelectedLevelKey);
            }

            return dbpq;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Disposes the context and its connection; members that use the context cannot be used
        /// after this call.
        /// </summary>
        public void Dispose()
        {
            _context.Dispose();
        }
        #endregion
    }
}
