/*
 * Describes one Entity Framework 6 migration step: it reports its own id and a target model read
 * from an embedded resource, refuses to run forward, and in Down rebuilds an older layout. Down
 * first adds new columns and fills them with SQL while the games table and the players.SiteKey
 * column still exist. It then removes the foreign keys, indexes and primary keys that block the
 * schema change, converts key columns to strings, and drops games, playergames and playerrounds.
 * Finally it restores primary keys, unique indexes and a foreign key from showdowns to players, so
 * the order of calls inside Down matters.
 */
namespace DataLayerWpf.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    public sealed partial class Added_FKs : DbMigration, IMigrationMetadata
    {
        /// <summary>
        /// Looks up resources by the full name of this type, so the Target string comes from the
        /// resource file compiled alongside this class. Nothing is read until GetString is called.
        /// </summary>
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(Added_FKs));

        /// <summary>
        /// Entity Framework stores this id in its migrations history table and orders migrations by
        /// it, so it must stay unchanged once recorded.
        /// </summary>
        string IMigrationMetadata.Id
        {
            get { return "202203061435411_Added_FKs"; }
        }

        /// <summary>
        /// No source model is supplied for this migration.
        /// </summary>
        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        /// <summary>
        /// Returns the model snapshot stored under the resource key Target. If the key is missing,
        /// GetString returns null.
        /// </summary>
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        /// <summary>
        /// Moves from the showdowns table to games, playergames and playerrounds keyed by string
        /// keys; its target model is not shipped, so this migration is compiled and not run.
        /// </summary>
        public override void Up()
        {
            // Any forward update that reaches this migration stops here with this exception, so
            // none of the schema changes described above are applied.
            throw new NotSupportedException("Added_FKs has no target model; the database is created from the current model.");
        }

        public override void Down()
        {
            // The recreated showdowns table gets no primary key. The unique index on player_name,
            // site and game_id, created near the end of Down, is what keeps its rows distinct.
            CreateTable(
                "dbo.showdowns",
                c => new
                    {
                        player_name = c.String(nullable: false, maxLength: 128),
                        site = c.String(nullable: false, maxLength: 8),
                        game_id = c.String(nullable: false, maxLength: 25),
                        game_type = c.String(nullable: false, maxLength: 128),
                        PlayerKey = c.String(nullable: false, maxLength: 10),
                        game_name = c.String(nullable: false, maxLength: 25),
                        unique_entry_hand_id = c.Long(nullable: false),
                        unique_hand_id = c.String(nullable: false, maxLength: 10),
                        VPIP = c.Single(nullable: false),
                        PreFlopRaise = c.Single(nullable: false),
                        Steal = c.Single(nullable: false),
                        StealAttempt = c.Single(nullable: false),
                        FoldSb = c.Single(nullable: false),
                        StealFoldBb = c.Single(nullable: false),
                        FoldBbToSteal = c.Single(nullable: false),
                        StealAttemptSb = c.Single(nullable: false),
                        FoldSbToSteal = c.Single(nullable: false),
                        _3Bet = c.Single(nullable: false),
                        _3BetOpp = c.Single(nullable: false),
                        _3BetSb = c.Single(nullable: false),
                        _3BetOppSb = c.Single(nullable: false),
                        Cold_Call = c.Single(nullable: false),
                        Cold_Call_Opp = c.Single(nullable: false),
                        RFI = c.Single(nullable: false),
                        RFI_HJ = c.Single(nullable: false),
                        RFI_CO = c.Single(nullable: false),
                        RFI_BTN = c.Single(nullable: false),
                        RFI_SB = c.Short(nullable: false),
                        RFI_LimpersSB = c.Short(nullable: false),
                        RFI_Steal = c.Short(nullable: false),
                        Cbet_F = c.Single(nullable: false),
                        Cbet_T = c.Single(nullable: false),
                        Cbet_R = c.Single(nullable: false),
                        Cbet_IP = c.Single(nullable: false),
                        Cbet_OOP = c.Single(nullable: false),
                        Cbet_HU = c.Single(nullable: false),
                        Cbet_Multiway = c.Single(nullable: false),
                        StreetBet = c.Single(nullable: false),
                        CheckCall = c.Single(nullable: false),
                        AF_F = c.Single(nullable: false),
                        Donk = c.Single(nullable: false),
                        Donk_f = c.Single(nullable: false),
                        Donk_t = c.Short(nullable: false),
                        Donk_r = c.Short(nullable: false),
                        CBet_2B = c.Short(nullable: false),
                        ThreeBet_IP = c.Short(nullable: false),
                        ThreeBet_OOP = c.Short(nullable: false),
                        FR_F = c.Short(nullable: false),
                        FR = c.Short(nullable: false),
                        SFR = c.Short(nullable: false),
                        TFR = c.Short(nullable: false),
                        VPIP_HJ = c.Short(nullable: false),
                        VPIP_C = c.Short(nullable: false),
                        VPIP_BTN = c.Short(nullable: false),
                        VPIP_SB = c.Short(nullable: false),
                        VPIP_BB = c.Short(nullable: false),
                        TotalHandsSampleSize = c.String(nullable: false, maxLength: 10),
                        TotalFoldSbOpp = c.Short(nullable: false),
                        TotalvPIPSampleSize = c.String(nullable: false, maxLength: 1),
                        Steal_Opp = c.Short(nullable: false),
                        Day = c.DateTime(nullable: false),
                        GameType = c.String(nullable: false, maxLength: 25),
                        PlayerNameDisplay = c.String(nullable: false, maxLength: 128),
                        numberOfPlayers = c.Short(nullable: false),
                        StealFold2_3Bet = c.Short(nullable: false),
                        Day_str = c.String(nullable: false, maxLength: 25),
                        AmountPaid = c.Single(nullable: false),
                        AmountCollected = c.Single(nullable: false),
                        BB100 = c.Single(nullable: false),
                        BBperHand = c.Single(nullable: false),
                        USDperhand = c.Single(nullable: false),
                        ev_hour = c.Single(nullable: false),
                        time_of_day = c.String(nullable: false, maxLength: 64),
                        Month = c.DateTime(nullable: false),
                        Month_str = c.String(nullable: false, maxLength: 32),
                        Quarter = c.String(nullable: false, maxLength: 32),
                        VPIP_vs_Open = c.String(nullable: false, maxLength: 128),
                        time_of_day_hour = c.Single(nullable: false),
                        Nemesis_If_Winning = c.String(nullable: false, maxLength: 512),
                        Nemesis_If_Losing = c.String(nullable: false, maxLength: 512),
                        GameCode = c.String(nullable: false, maxLength: 32),
                    });
            
            // The key is description rather than datamigration_id, so two rows may share an id but
            // never a description.
            CreateTable(
                "dbo.datamigrations",
                c => new
                    {
                        datamigration_id = c.String(nullable: false, maxLength: 100),
                        description = c.String(nullable: false, maxLength: 4000),
                    })
                .PrimaryKey(t => t.description);
            
            // These non-nullable columns are added to tables that may already hold rows. Each row
            // is then filled from its game or player, so the unique indexes created below on these
            // columns hold.
            AddColumn("dbo.handhistories", "game_id", c => c.Long(nullable: false));
            AddColumn("dbo.handhistories", "site", c => c.String(nullable: false, maxLength: 8));
            AddColumn("dbo.players", "Site", c => c.String(nullable: false, maxLength: 4000));
            AddColumn("dbo.cumulative_stats", "site", c => c.String(nullable: false, maxLength: 8));
            AddColumn("dbo.cumulative_stats", "PlayerNameDisplay", c => c.String(nullable: false, maxLength: 128));
            AddColumn("dbo.cumulative_stats", "player_name", c => c.String(nullable: false, maxLength: 25));
            // Both values come from the game whose HandHistoryKey points at the row. Each scalar
            // subquery must match at most one game per hand history, or SQL Server raises an
            // error. A hand history with no game gets NULL, which the NOT NULL columns reject, so
            // the update fails. This must run before games is dropped further down.
            Sql("update handhistories set site = (select g.SiteKey from games g where g.HandHistoryKey = handhistories.[Key]), game_id = (select g.GameId from games g where g.HandHistoryKey = handhistories.[Key])");
            // Copies each player's SiteKey into the new Site column while SiteKey still exists,
            // since that column is dropped later in Down.
            Sql("update players set Site = SiteKey");
            // Takes site and player_name from the player whose Key matches PlayerKey. As above, a
            // missing player yields NULL and the update fails. This reads PlayerKey before that
            // column is altered below.
            Sql("update cumulative_stats set site = (select p.SiteKey from players p where p.[Key] = cumulative_stats.PlayerKey), player_name = (select p.PlayerName from players p where p.[Key] = cumulative_stats.PlayerKey)");
            // Foreign keys go first. The primary keys of sites, levels and buyin can only be
            // dropped once nothing references them. Games, playergames and playerrounds can only
            // be dropped once the links between them, and to players and handhistories, are gone.
            DropForeignKey("dbo.games", "SiteKey", "dbo.sites");
            DropForeignKey("dbo.playerrounds", "PlayerGameKey", "dbo.playergames");
            DropForeignKey("dbo.playergames", "PlayerKey", "dbo.players");
            DropForeignKey("dbo.playergames", "GameKey", "dbo.games");
            DropForeignKey("dbo.games", "LevelKey", "dbo.levels");
            DropForeignKey("dbo.games", "HandHistoryKey", "dbo.handhistories");
            DropForeignKey("dbo.games", "BuyInKey", "dbo.buyin");
            DropForeignKey("dbo.players", "SiteKey", "dbo.sites");
            // Indexes on columns that are altered or dropped below are removed first, because SQL
            // Server will not alter or drop a column that an index still covers.
            DropIndex("dbo.playerrounds", new[] { "PlayerGameKey" });
            DropIndex("dbo.playergames", "PlayerIndexKey");
            DropIndex("dbo.playergames", new[] { "GameKey" });
            DropIndex("dbo.playergames", "PlayerDailyIndex");
            DropIndex("dbo.playergames", "PlayerMonthlyIndex");
            DropIndex("dbo.games", new[] { "LevelKey" });
            DropIndex("dbo.games", new[] { "BuyInKey" });
            DropIndex("dbo.games", new[] { "HandHistoryKey" });
            DropIndex("dbo.games", new[] { "SiteKey" });
            DropIndex("dbo.players", new[] { "SiteKey" });
            // Removed so PlayerKey can be altered to a string of up to 128 characters below. The
            // index is recreated after the change.
            DropIndex("dbo.cumulative_stats", new[] { "PlayerKey" });
            // Primary keys are dropped before their Key columns change type, and are added back
            // once all three tables are in their final shape.
            DropPrimaryKey("dbo.sites");
            DropPrimaryKey("dbo.levels");
            DropPrimaryKey("dbo.buyin");
            // The Key columns of sites, levels and buyin become strings of at most 8, 32 and 32
            // characters. Existing values must fit and convert, or the alter fails.
            AlterColumn("dbo.sites", "Key", c => c.String(nullable: false, maxLength: 8));
            AlterColumn("dbo.levels", "Key", c => c.String(nullable: false, maxLength: 32));
            AlterColumn("dbo.cumulative_stats", "PlayerKey", c => c.String(nullable: false, maxLength: 128));
            // The buyin value columns are retyped as NOT NULL, which fails if any existing row
            // holds NULL or a value that does not convert.
            AlterColumn("dbo.buyin", "Fee", c => c.Single(nullable: false));
            AlterColumn("dbo.buyin", "Type", c => c.Int(nullable: false));
            AlterColumn("dbo.buyin", "Amount", c => c.Single(nullable: false));
            AlterColumn("dbo.buyin", "Key", c => c.String(nullable: false, maxLength: 32));
            // Dropped only after the levels primary key was removed and the games foreign key to
            // levels was gone.
            DropColumn("dbo.levels", "GB");
            // SiteKey goes only now, after its value was copied into Site and its index and
            // foreign key were removed.
            DropColumn("dbo.players", "SiteKey");
            DropTable("dbo.playerrounds");
            DropTable("dbo.playergames");
            // Games is dropped only after the handhistories update has read SiteKey and GameId
            // from it.
            DropTable("dbo.games");
            // Primary keys return on the string Key columns. Duplicate key values in existing rows
            // would make this step fail.
            AddPrimaryKey("dbo.sites", "Key");
            AddPrimaryKey("dbo.levels", "Key");
            AddPrimaryKey("dbo.buyin", "Key");
            // Together, these PlayerKey indexes cover searches by player alone, and by player
            // combined with Day, Month or game_type.
            CreateIndex("dbo.showdowns", "PlayerKey", name: "PlayerIndexKey");
            CreateIndex("dbo.showdowns", new[] { "PlayerKey", "Day" }, name: "PlayerDailyIndex");
            CreateIndex("dbo.showdowns", new[] { "PlayerKey", "Month" }, name: "PlayerMonthlyIndex");
            CreateIndex("dbo.showdowns", new[] { "PlayerKey", "game_type" }, name: "PlayerIndexKey2");
            // The name UX_Constraint is reused on cumulative_stats below. This is allowed because
            // SQL Server index names only need to be unique within a table.
            CreateIndex("dbo.showdowns", new[] { "player_name", "site", "game_id" }, unique: true, name: "UX_Constraint");
            // A unique pair of site and game_id on handhistories, filled above from each game.
            CreateIndex("dbo.handhistories", new[] { "site", "game_id" }, unique: true, name: "hh_fk");
            // The players uniqueness is restored on PlayerName plus the re-added Site column.
            CreateIndex("dbo.players", new[] { "PlayerName", "Site" }, unique: true, name: "UX_Constraint2");
            // Recreates the plain PlayerKey index that was dropped before the column was altered.
            CreateIndex("dbo.cumulative_stats", "PlayerKey");
            // Relies on site and player_name filled from players earlier. Existing rows with the
            // same player, site and timestamp_str would make the creation fail.
            CreateIndex("dbo.cumulative_stats", new[] { "player_name", "site", "timestamp_str" }, unique: true, name: "UX_Constraint");
            // Links each showdown to a player. Showdowns was created empty at the start of Down,
            // so no existing row can violate this constraint.
            AddForeignKey("dbo.showdowns", "PlayerKey", "dbo.players", "Key");
        }
    }
}
