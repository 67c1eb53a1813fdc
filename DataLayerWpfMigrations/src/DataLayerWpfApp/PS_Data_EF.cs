/*
 * Defines the Entity Framework code-first context for a single .sdf database file. It maps each
 * entity class to a table, key, column names, store types and relationships through the fluent
 * API. When the model is first built, OnModelCreating registers a migrations initializer, turns
 * off the cascade-delete conventions, and configures the entities one section at a time.
 * CreateDatabaseIfMissing sets the DataDirectory AppDomain value, records in GlobalConfiguration
 * whether the file already existed, and creates the file from the model if it did not.
 * DatabaseLocation and DatabaseFullPath read that same DataDirectory value, so that call must come
 * before either property is read.
 */
using CommonLibStandard;
using DataLayerWpf.Migrations;
using System;
using System.Data.Entity;
using System.IO;

namespace DataLayerWpfApp
{
    /// <summary>
    /// Context over the application's tables. The model is built by OnModelCreating, and every
    /// DbSet below is a query and save entry point into it.
    /// </summary>
    public class PS_Data_EF : DbContext
    {
        /// <summary>
        /// Base file name without an extension; DatabaseFullPath appends ".sdf" to give
        /// "PS_Data_EF.sdf". The constructor uses its own literal with the same text, so renaming
        /// this constant does not change which connection string is used.
        /// </summary>
        public const string DatabaseFileName = "PS_Data_EF";

        /// <summary>
        /// The "name=" form makes EF look up the named connection string in the application config.
        /// If that entry is absent, EF throws instead of creating a database by convention.
        /// </summary>
        public PS_Data_EF()  // ":base" has the actual database connection name
            : base("name=PS_Data_EF")
        {
            // Entities come back as plain instances rather than generated proxy subclasses, so EF
            // does not track changes through proxies.
            Configuration.ProxyCreationEnabled = false;
            Configuration.LazyLoadingEnabled = true;
        }

        // Note:
        // Considered adding a migration so that no database would need to be distributed initially,
        // if there was not one in the user's local AppDirectory. However, as there are no existing
        // users of this software, no migrations are required, and the initial database is
        // in the debug and release build folders. Build this solution and just copy the db from 
        // the build directory to the application deployment directory.
        //
        // http://msdn.microsoft.com/en-US/data/jj591621.aspx
        // Seeding the database: http://msdn.microsoft.com/en-US/data/jj591621#Seed
        // Migrating a database in production: http://www.codeproject.com/Articles/354104/Demystifying-Entity-Framework-Migrations
        // Folder locations for Web and Local: http://stackoverflow.com/questions/23728356/entity-framework-5-where-to-put-edmx-file-to-get-outside-vs2012-built-folder

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Migrations, program start section
            // Set the database initializer to use migrations instead of the built in SQL/CE EF initializer, instead
            // of CreateDatabaseIfNotExists using the DBContext
            Database.SetInitializer(new MigrateDatabaseToLatestVersion<PS_Data_EF, Configuration>()); // Need to block out to generate migration files

            //http://stackoverflow.com/questions/11995215/ef-code-first-error-may-cause-cycles-or-multiple-cascade-paths-specify-on
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.OneToManyCascadeDeleteConvention>(); // Prevents EF CE errors
            // With both conventions removed, no relationship cascades by default. Only a
            // relationship that calls WillCascadeOnDelete(true), as PlayerRound to PlayerGame does
            // below, deletes its dependents along with the principal.
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.ManyToManyCascadeDeleteConvention>(); // Prevents EF CE errors


            //http://msdn.microsoft.com/en-us/data/jj193542.aspx Working with Code first migrations project.

            //http://msdn.microsoft.com/en-US/library/jj591617.aspx

            //Useful stuff for dealing with indexes and so on: http://stackoverflow.com/questions/12130341/entity-framework-4-3-0-migrations-errors             


            //*******************************************************************************
            // 1. Migrations
            // http://msdn.microsoft.com/en-us/data/jj591617.aspx
            //*******************************************************************************

            modelBuilder.Entity<SchemaVersion>()
                .ToTable("schemaversion").HasKey(e => e.Key); //*** Added after first deployment



            ////*******************************************************************************
            //// 2. PlayerRound
            ////*******************************************************************************
            modelBuilder.Entity<PlayerRound>()
                .ToTable("playerrounds").HasKey(e => e.Key);

            // This is the only relationship in the model set to cascade. Deleting a PlayerGame row
            // removes its PlayerRound rows in the database, and PlayerGame.PlayerRounds is the
            // inverse collection.
            modelBuilder.Entity<PlayerRound>()
            .HasRequired(pr => pr.PlayerGame)
            .WithMany(pg => pg.PlayerRounds)
            .HasForeignKey(x => x.PlayerGameKey)
            .WillCascadeOnDelete(true); // This fails in SQL/CE otherwise due to multiple cascade path

            // String keys use nvarchar(128), so the foreign key columns that point at them can use
            // the identical store type.
            modelBuilder.Entity<PlayerRound>()
            .Property(pr => pr.Key)
            .HasColumnType("nvarchar").HasMaxLength(128);

            // This matches PlayerGame.Key, which is also nvarchar(128), so both sides of the
            // cascade relationship agree.
            modelBuilder.Entity<PlayerRound>()
            .Property(pr => pr.PlayerGameKey)
            .HasColumnType("nvarchar").HasMaxLength(128);



            ////*******************************************************************************
            //// 3. Game
            ////*******************************************************************************
            modelBuilder.Entity<Game>()
                .ToTable("games").HasKey(e => e.Key);

            // HasRequired makes LevelKey non-nullable. WithMany() with no argument means Level has
            // no collection of games, so the link is navigable only from Game.
            modelBuilder.Entity<Game>()
            .HasRequired(g => g.Level)
            .WithMany()
            .HasForeignKey(x => x.LevelKey)
            .WillCascadeOnDelete(false);

            // This follows the same pattern as Level: BuyInKey is required, with no inverse
            // collection and no cascade. A BuyIn row still used by a game cannot be deleted.
            modelBuilder.Entity<Game>()
            .HasRequired(g => g.BuyIn)
            .WithMany()
            .HasForeignKey(x => x.BuyInKey)
            .WillCascadeOnDelete(false);

            // SiteKey is required and has no cascade. Deleting a Site row that games still
            // reference is rejected by the foreign key constraint.
            modelBuilder.Entity<Game>()
            .HasRequired(g => g.Site)
            .WithMany()
            .HasForeignKey(x => x.SiteKey)
            .WillCascadeOnDelete(false);


            // Game.Key uses the same nvarchar(128) type as the GameKey columns in handhistories
            // and playergames.
            modelBuilder.Entity<Game>()
                .Property(e => e.Key).HasColumnType("nvarchar").HasMaxLength(128);

            // This matches Level.Key, which is configured with the same type in the Level section.
            modelBuilder.Entity<Game>()
            .Property(e => e.LevelKey).HasColumnType("nvarchar").HasMaxLength(128);

            // This matches Site.Key, configured in the Sites section.
            modelBuilder.Entity<Game>()
                .Property(e => e.SiteKey).HasColumnType("nvarchar").HasMaxLength(128);

            // This matches BuyIn.Key, configured in the BuyIn section.
            modelBuilder.Entity<Game>()
                .Property(e => e.BuyInKey).HasColumnType("nvarchar").HasMaxLength(128);

            //http://msdn.microsoft.com/en-us/data/jj591583.aspx  <- NotMapped non public properties not supported
            modelBuilder.Entity<Game>().Ignore(e => e.MainPot);

            // Ignored members get no column and are neither saved nor loaded. The HandHistories
            // collection is a different member; it is still mapped through the HandHistory
            // relationship below.
            modelBuilder.Entity<Game>().Ignore(e => e.HandHistory);


            //*******************************************************************************
            // 4. Handhistory
            //*******************************************************************************
            modelBuilder.Entity<HandHistory>()
             .ToTable("handhistories").HasKey(e => e.Key);

            // Each hand history needs a Game through GameKey, and Game.HandHistories is the
            // inverse. Because there is no cascade, the database rejects deleting a Game that
            // still has hand history rows until those rows are removed first.
            modelBuilder.Entity<HandHistory>()
             .HasRequired(x => x.Game)
             .WithMany(y => y.HandHistories)
             .HasForeignKey(x => x.GameKey)
             .WillCascadeOnDelete(false);

            // The property maps to the lower-case column "hh". Unlike the nvarchar columns in this
            // model, ntext with IsMaxLength sets no length cap.
            modelBuilder.Entity<HandHistory>()
                .Property(e => e.Hh)
                .HasColumnName("hh")
                .HasColumnType("ntext").IsMaxLength(); // Treats it as out-of-record data, allowing larger amounts of data to be stored

            // The stored file name is limited to 128 characters in the "filename" column.
            modelBuilder.Entity<HandHistory>()
                .Property(e => e.FileName)
                .HasColumnName("filename")
                .HasColumnType("nvarchar").HasMaxLength(128);

            // The hash is stored as text, up to 128 characters, in the "filehash" column.
            modelBuilder.Entity<HandHistory>()
                .Property(e => e.FileHash)
                .HasColumnName("filehash")
                .HasColumnType("nvarchar").HasMaxLength(128);

            // The HandHistory key uses the model-wide nvarchar(128) key type.
            modelBuilder.Entity<HandHistory>()
                .Property(e => e.Key)
                .HasColumnType("nvarchar").HasMaxLength(128);

            // Source keeps its property name as the column name, with a cap of 128 characters.
            modelBuilder.Entity<HandHistory>()
                .Property(e => e.Source)
                .HasColumnType("nvarchar").HasMaxLength(128);

            // This matches Game.Key so the required relationship above has one store type on both
            // ends.
            modelBuilder.Entity<HandHistory>()
                .Property(e => e.GameKey)
                .HasColumnType("nvarchar").HasMaxLength(128);


            //*******************************************************************************
            // 5. PlayerGame
            //*******************************************************************************
            modelBuilder.Entity<PlayerGame>()
                .ToTable("playergames").HasKey(e => e.Key);

            // Each PlayerGame needs a Player through PlayerKey. Player has no inverse collection,
            // and there is no cascade, so a Player row with games cannot be deleted directly.
            modelBuilder.Entity<PlayerGame>()
            .HasRequired(x => x.Player)
            .WithMany()
            .HasForeignKey(x => x.PlayerKey)
            .WillCascadeOnDelete(false);

            // Game.PlayerGames is the inverse collection, so a loaded Game exposes both its
            // PlayerGames and its HandHistories.
            modelBuilder.Entity<PlayerGame>()
             .HasRequired(x => x.Game)
             .WithMany(y => y.PlayerGames)
             .HasForeignKey(x => x.GameKey)
             .WillCascadeOnDelete(false);

            //http://stackoverflow.com/questions/12535904/multiple-index-unique-index-and-composite-key-fluent-api

            //http://msdn.microsoft.com/en-us/data/jj591583#Indexes  <- Has a composite complex type key example
            //http://stackoverflow.com/questions/10706440/ef5-named-indexes  <- example

            modelBuilder.Entity<PlayerGame>()
                .HasIndex(e => new { e.PlayerKey })
                .HasName("PlayerIndexKey");

            // The index leads with PlayerKey, so queries that filter by player and then by Day can
            // use it. The fixed index names are what migrations see for these indexes.
            modelBuilder.Entity<PlayerGame>()
                .HasIndex(e => new { e.PlayerKey, e.Day })
                .HasName("PlayerDailyIndex");

            // This is the same pattern keyed on Month, for per-player queries grouped by month.
            modelBuilder.Entity<PlayerGame>()
                .HasIndex(e => new { e.PlayerKey, e.Month })
                .HasName("PlayerMonthlyIndex");

            // From here on, HasColumnName overrides the property name. Any change to a name or
            // type alters the model that the migrations initializer compares against the existing
            // database.
            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.Bb)
                .HasColumnName("BB");

            // The remaining BB columns follow the same upper-case, underscore-suffixed naming as
            // this one.
            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.BbCw)
                .HasColumnName("BB_CW");

            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.BbF)
                .HasColumnName("BB_F");

            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.BbO)
                .HasColumnName("BB_O");

            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.BbOw)
                .HasColumnName("BB_OW");

            // Hole cards are stored as text with an 8-character cap.
            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.HoleCards)
                .HasColumnName("hole_cards")
                .HasColumnType("nvarchar").HasMaxLength(8);

            // The datetime store type is set explicitly rather than left to the provider default.
            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.LastModified)
                .HasColumnName("last_modified")
                .HasColumnType("datetime");

            // RIBHA and RIBHB keep upper-case column names, like the BB and SO groups.
            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.Ribha)
                .HasColumnName("RIBHA");

            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.Ribhb)
                .HasColumnName("RIBHB");

            // The SO group mirrors the BB group above, one column per suffix.
            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.So)
                .HasColumnName("SO");

            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.SoCw)
                .HasColumnName("SO_CW");

            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.SoF)
                .HasColumnName("SO_F");

            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.SoO)
                .HasColumnName("SO_O");

            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.SoOw)
                .HasColumnName("SO_OW");

            // A few columns, such as won, exclude and var, use lower-case names, unlike their
            // neighbours.
            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.Won)
                .HasColumnName("won");

            // The update reason has a 25-character cap in the "UpdateReason" column.
            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.UpdateReason)
                .HasColumnName("UpdateReason")
                .HasColumnType("nvarchar").HasMaxLength(25);

            // The flag is stored in the lower-case "exclude" column.
            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.Exclude)
                .HasColumnName("exclude");

            // There is no HasColumnName call, so the column keeps the property name ExcludeReason,
            // with a 64-character cap.
            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.ExcludeReason)
                .HasColumnType("nvarchar").HasMaxLength(64);

            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.Var)
                .HasColumnName("var");

            // SHS keeps its upper-case name as the column name.
            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.SHS)
                .HasColumnName("SHS");

            // The PlayerGame key type matches PlayerRound.PlayerGameKey, which references it.
            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.Key)
                .HasColumnType("nvarchar").HasMaxLength(128);

            // This matches Player.Key, configured in the Player section.
            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.PlayerKey).HasColumnType("nvarchar").HasMaxLength(128);

            // IsOptional makes the TotalBuyIn column nullable.
            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.TotalBuyIn).IsOptional();

            // This matches Game.Key for the required Game relationship above.
            modelBuilder.Entity<PlayerGame>()
                .Property(e => e.GameKey)
                .HasColumnType("nvarchar").HasMaxLength(128);


            //*******************************************************************************
            // 6. CumulativeStats
            //*******************************************************************************
            modelBuilder.Entity<CumulativeStats>()
                .ToTable("cumulative_stats").HasKey(e => e.Key);

            // This links each stats row to a Player through PlayerKey, with no inverse collection
            // on Player and no cascade on delete.
            modelBuilder.Entity<CumulativeStats>()
            .HasRequired(x => x.Player)
            .WithMany()
            .HasForeignKey(x => x.PlayerKey)
            .WillCascadeOnDelete(false);

            // The CumulativeStats key uses the shared nvarchar(128) key type.
            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.Key)
                .HasColumnType("nvarchar").HasMaxLength(128);

            // Type maps to the lower-case "type" column.
            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.Type)
                .HasColumnName("type");

            // The timestamp is kept twice: as text in timestamp_str, capped at 25 characters, and
            // as a datetime in the "timestamp" column mapped further down.
            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.TimestampStr)
                .HasColumnName("timestamp_str")
                .HasColumnType("nvarchar").HasMaxLength(25);

            // Most columns in this section are the property name in lower case.
            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.NS)
                .HasColumnName("ns");

            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.AEXWP)
                .HasColumnName("aexwp");

            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.NW)
                .HasColumnName("nw");

            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.NAS)
                .HasColumnName("nas");

            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.EXNW)
                .HasColumnName("exnw");

            // The LF columns run lf1 through lf4 plus a plain lf, each mapped separately.
            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.LF1)
                .HasColumnName("lf1");

            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.SD)
                .HasColumnName("sd");

            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.NSD)
                .HasColumnName("nsd");

            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.PC)
                .HasColumnName("pc");

            // The NBB and NSO groups each have an "_o" variant column alongside the base one.
            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.NBB)
                .HasColumnName("nbb");

            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.NBB_O)
                .HasColumnName("nbb_o");

            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.BBP)
                .HasColumnName("bbp");

            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.WBBP)
                .HasColumnName("wbbp");

            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.NSO)
                .HasColumnName("nso");

            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.NSO_O)
                .HasColumnName("nso_o");

            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.SOP)
                .HasColumnName("sop");

            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.WSOP)
                .HasColumnName("wsop");

            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.LF2)
                .HasColumnName("lf2");

            // Mixed-case property names such as abb_cw, and upper-case ones such as ABB_F, all map
            // to lower-case columns.
            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.abb_cw)
                .HasColumnName("abb_cw");

            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.abb_ow)
                .HasColumnName("abb_ow");

            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.ABB_F)
                .HasColumnName("abb_f");

            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.aso_cw)
                .HasColumnName("aso_cw");

            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.aso_ow)
                .HasColumnName("aso_ow");

            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.ASO_F)
                .HasColumnName("aso_f");

            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.LF3)
                .HasColumnName("lf3");

            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.LF)
                .HasColumnName("lf");

            // NRIBHB, just below, maps to "nribb" rather than "nribhb", so any query written
            // against column names must use nribb.
            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.NRIBHA)
                .HasColumnName("nribha");

            //http://stackoverflow.com/questions/20716235/code-first-limit-of-store-name-<= 42
            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.NRIBHB)
                .HasColumnName("nribb");

            // This is the last LF column; lf3 and lf are mapped just above.
            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.LF4)
                .HasColumnName("lf4");

            // ASHS keeps its upper-case name as the column name, matching SHS in playergames.
            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.ASHS)
                .HasColumnName("ASHS");

            // TimestampDt, not a property called Timestamp, is the one stored in the column named
            // "timestamp".
            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.TimestampDt)
                .HasColumnName("timestamp")
                .HasColumnType("datetime");

            // Both playergames and cumulative_stats use a last_modified datetime column.
            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.LastModified)
                .HasColumnName("last_modified")
                .HasColumnType("datetime");

            // The upload count is stored in the "number_uploads" column.
            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.NumberUploads)
                .HasColumnName("number_uploads");

            // PlayerKey uses the nvarchar(128) type of Player.Key, which it references.
            modelBuilder.Entity<CumulativeStats>()
                .Property(e => e.PlayerKey).HasColumnType("nvarchar").HasMaxLength(128).IsOptional();

            //http://stackoverflow.com/questions/15531807/entity-framework-ignore-property/20225898#20225898
            modelBuilder.Entity<CumulativeStats>()
                .Ignore(e => e.Timestamp_sort);


            ////*******************************************************************************
            //// 8. Player
            ////*******************************************************************************
            //http://stackoverflow.com/questions/12535904/multiple-index-unique-index-and-composite-key-fluent-api

            modelBuilder.Entity<Player>()
                .ToTable("players").HasKey(e => e.Key);

            // Each player belongs to a Site through SiteKey, with no cascade. A Site that still
            // has players or games cannot be deleted.
            modelBuilder.Entity<Player>()
                .HasRequired(l => l.Site)
                .WithMany()
                .HasForeignKey(x => x.SiteKey)
                .WillCascadeOnDelete(false);

            // The Player key uses the shared nvarchar(128) key type.
            modelBuilder.Entity<Player>()
                .Property(e => e.Key)
                .HasColumnType("nvarchar").HasMaxLength(128);

            // The display name is capped at 128 characters.
            modelBuilder.Entity<Player>()
                .Property(e => e.PlayerNameDisplay).HasColumnType("nvarchar").HasMaxLength(128);
            //http://msdn.microsoft.com/en-us/library/system.data.entity.entitytypeconfiguration(v=vs.113).aspx#Y572

            modelBuilder.Entity<Player>()
                .Property(e => e.SiteKey).HasColumnType("nvarchar").HasMaxLength(128);



            ////*******************************************************************************
            //// 9. Sites
            ////*******************************************************************************
            modelBuilder.Entity<Site>()
            .ToTable("sites").HasKey(e => e.Key);

            // The abbreviation is capped at 8 characters.
            modelBuilder.Entity<Site>()
                .Property(e => e.Abbreviation).HasColumnType("nvarchar").HasMaxLength(8);

            // The site name also has an 8-character cap, so longer names do not fit the column.
            modelBuilder.Entity<Site>()
                .Property(e => e.Name).HasColumnType("nvarchar").HasMaxLength(8);

            // This matches Player.SiteKey and Game.SiteKey, both nvarchar(128).
            modelBuilder.Entity<Site>()
                .Property(e => e.Key).HasColumnType("nvarchar").HasMaxLength(128);



            ////*******************************************************************************
            //// 10. Level
            ////*******************************************************************************
            modelBuilder.Entity<Level>()
                .ToTable("levels").HasKey(e => e.Key);

            // Level descriptions are capped at 32 characters.
            modelBuilder.Entity<Level>()
                .Property(e => e.Description).HasColumnType("nvarchar").HasMaxLength(32);

            // This matches Game.LevelKey.
            modelBuilder.Entity<Level>()
                .Property(e => e.Key).HasColumnType("nvarchar").HasMaxLength(128);



            ////*******************************************************************************
            //// 11. BuyIn
            ////*******************************************************************************
            modelBuilder.Entity<BuyIn>()
                .ToTable("buyin").HasKey(e => e.Key);

            // BuyIn descriptions are capped at 32 characters, the same as Level.
            modelBuilder.Entity<BuyIn>()
                .Property(e => e.Description).HasColumnType("nvarchar").HasMaxLength(32);

            // This matches Game.BuyInKey.
            modelBuilder.Entity<BuyIn>()
                .Property(e => e.Key).HasColumnType("nvarchar").HasMaxLength(128);

             
            ////*******************************************************************************
            //// 12. Oddslookup
            ////*******************************************************************************
            
            modelBuilder.Entity<OddsLookup>()
                .ToTable("oddslookup").HasKey(e => e.Key);

            // These Property calls add no settings, so the four columns keep EF's conventions and
            // use their property names as column names.
            modelBuilder.Entity<OddsLookup>()
                .Property(e => e.ex_wp_p1);

            modelBuilder.Entity<OddsLookup>()
                .Property(e => e.ex_eq_p1);

            modelBuilder.Entity<OddsLookup>()
                .Property(e => e.ex_wp_p2);

            modelBuilder.Entity<OddsLookup>()
                .Property(e => e.ex_eq_p2);
        }

        /// <summary>
        /// DbSet property names do not set table names, since ToTable does that. Handhistories
        /// still reads the handhistories table.
        /// </summary>
        public virtual DbSet<HandHistory> Handhistories { get; set; }
        public virtual DbSet<PlayerGame> PlayerGames { get; set; }
        public virtual DbSet<CumulativeStats> CumulativeStats { get; set; }
        public virtual DbSet<Player> Players { get; set; }
        public virtual DbSet<Game> Games { get; set; }
        public virtual DbSet<Site> Sites { get; set; }
        public virtual DbSet<Level> Levels { get; set; }
        public virtual DbSet<BuyIn> BuyIns { get; set; }
        /// <summary>
        /// PlayerRound rows can be queried here directly or reached through
        /// PlayerGame.PlayerRounds.
        /// </summary>
        public virtual DbSet<PlayerRound> PlayerRounds { get; set; }
        /// <summary>
        /// The schemaversion table is exposed like the other entity sets.
        /// </summary>
        public virtual DbSet<SchemaVersion> SchemaVersions { get; set; }
        public virtual DbSet<OddsLookup> OddsLookups { get; set; }

        /// <summary>
        /// Points DataDirectory at the given folder and creates the database there from the
        /// current model when its file is missing. GlobalConfiguration.DatabaseExists tells whether
        /// the file was there before.
        /// </summary>
        public static void CreateDatabaseIfMissing(string dataDirectory)
        {
            // CreateDirectory also creates any missing parent folders and does nothing if the
            // folder already exists, so the database file has somewhere to be written.
            Directory.CreateDirectory(dataDirectory);
            // A connection string that uses the |DataDirectory| placeholder resolves against this
            // value. It must be set before the context below opens a connection, and before
            // DatabaseLocation is read.
            AppDomain.CurrentDomain.SetData("DataDirectory", dataDirectory);
            // The context is created to resolve the file path and, when needed, to create the
            // database. It is disposed at the end of the block.
            using (var context = new PS_Data_EF())
            {
                // The existence check runs before any creation and is stored globally. On a first
                // run it records false and the file is then created; on later runs it records true
                // and nothing is created.
                GlobalConfiguration.DatabaseExists = File.Exists(context.DatabaseFullPath);
                if (!GlobalConfiguration.DatabaseExists)
                {
                    // Create builds the schema from the current model. It runs only when the file
                    // is absent, which avoids calling it on an existing database.
                    context.Database.Create();
                }
            }
        }

        /// <summary>
        /// This is the folder holding the database, as last set through DataDirectory.
        /// </summary>
        public string DatabaseLocation
        {
            get
            {
                // GetData returns null if DataDirectory was never set, and ToString would then
                // throw, so CreateDatabaseIfMissing or another setter must run first.
                return AppDomain.CurrentDomain.GetData("DataDirectory").ToString();
            }
        }

        public string DatabaseFullPath
        {
            get
            {
                // With the constant above, this gives "PS_Data_EF.sdf".
                var fileName = DatabaseFileName + ".sdf";
                // For example, a DataDirectory of C:\AppData gives C:\AppData\PS_Data_EF.sdf. This
                // is the path CreateDatabaseIfMissing checks for existence.
                return Path.Combine(DatabaseLocation, fileName);
            }
        }

    }
}
