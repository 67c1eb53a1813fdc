/*
 * Defines an Entity Framework 6 code-first migration that builds the schema for clock records and
 * the data derived from them. Up first creates five tables: dbo.ClocksCachedUpToDate,
 * dbo.ClockBalances, dbo.ConsolidatedClocksCachedUpToDate, dbo.Clocks and dbo.ClockPeriods. Each
 * is keyed by a string HNSOPCID, and Up then adds and reshapes columns on several of them. Rows
 * are linked only by value through string columns ending in HNSOPCID and through secondary
 * indexes, since no foreign key constraint is declared. The migrations runner calls Up when moving
 * forward and Down when rolling back.
 */
namespace DataLayerWpf.Migrations.Clocks
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class Added_FKs : DbMigration
    {
        /// <summary>
        /// Operations are queued and run in the order written, so each AddColumn and AlterColumn
        /// below must come after the CreateTable for its table, because the table would not yet
        /// exist before it.
        /// </summary>
        public override void Up()
        {
            // AuditID here is an identity column that the database fills, yet it is not the key,
            // so it gets its own index, as does BalanceHNSOPCID for lookups by balance.
            // SystemDateTime uses datetime2, which covers the full DateTime range, unlike the
            // default mapping used for the same column in dbo.Clocks.
            CreateTable(
                "dbo.ClocksCachedUpToDate",
                c => new
                    {
                        HNSOPCID = c.String(nullable: false, maxLength: 128),
                        AuditID = c.Int(nullable: false, identity: true),
                        UTCStampStart = c.Single(nullable: false),
                        UTCStampFinish = c.Single(nullable: false),
                        CreatedTimestamp = c.Single(nullable: false),
                        UpdatedTimestamp = c.Single(nullable: false),
                        UTCStampCache = c.Single(nullable: false),
                        MachineTag = c.String(maxLength: 32),
                        ProgramName = c.String(maxLength: 32),
                        LoginMachineTag = c.String(maxLength: 32),
                        LoginProgramName = c.String(maxLength: 32),
                        MachineTimestamp = c.Single(nullable: false),
                        SystemDateTime = c.DateTime(nullable: false, storeType: "datetime2"),
                        Description_Latin = c.String(maxLength: 4000),
                        Comment_Latin = c.String(maxLength: 4000),
                        Description_Local = c.String(maxLength: 4000),
                        Comment_Local = c.String(maxLength: 4000),
                        TryCounter = c.Int(nullable: false),
                        FailCounter = c.Int(nullable: false),
                        BalanceHNSOPCID = c.String(nullable: false, maxLength: 128),
                    })
                .PrimaryKey(t => t.HNSOPCID)
                .Index(t => t.AuditID)
                .Index(t => t.BalanceHNSOPCID);
            
            // Unlike in the two cache tables, AuditID here is a nullable int without identity, so
            // the application must supply it or leave it null, though it is still indexed. Every
            // time and money figure is a non-nullable Single, so an absent value has to be written
            // as a number such as zero.
            CreateTable(
                "dbo.ClockBalances",
                c => new
                    {
                        HNSOPCID = c.String(nullable: false, maxLength: 128),
                        AuditID = c.Int(),
                        UTCStampStart = c.Single(nullable: false),
                        UTCStampFinish = c.Single(nullable: false),
                        CreatedTimestamp = c.Single(nullable: false),
                        UpdatedTimestamp = c.Single(nullable: false),
                        TotalModulesBilled = c.Single(nullable: false),
                        HoursBilled = c.Single(nullable: false),
                        HourlyCost = c.Single(nullable: false),
                        TotalHourPurchase = c.Single(nullable: false),
                        HourlyIncome = c.Single(nullable: false),
                        TotalHourIncome = c.Single(nullable: false),
                        HourlyRevenue = c.Single(nullable: false),
                        TotalHourRevenue = c.Single(nullable: false),
                        TimelyDebitBalance = c.Single(nullable: false),
                        HoursBurnt = c.Single(nullable: false),
                    })
                .PrimaryKey(t => t.HNSOPCID)
                .Index(t => t.AuditID);
            
            // This table has the same column layout, key and indexes as dbo.ClocksCachedUpToDate.
            // A change to one definition is not carried over to the other, so both must be kept in
            // step by hand.
            CreateTable(
                "dbo.ConsolidatedClocksCachedUpToDate",
                c => new
                    {
                        HNSOPCID = c.String(nullable: false, maxLength: 128),
                        AuditID = c.Int(nullable: false, identity: true),
                        UTCStampStart = c.Single(nullable: false),
                        UTCStampFinish = c.Single(nullable: false),
                        CreatedTimestamp = c.Single(nullable: false),
                        UpdatedTimestamp = c.Single(nullable: false),
                        UTCStampCache = c.Single(nullable: false),
                        MachineTag = c.String(maxLength: 32),
                        ProgramName = c.String(maxLength: 32),
                        LoginMachineTag = c.String(maxLength: 32),
                        LoginProgramName = c.String(maxLength: 32),
                        MachineTimestamp = c.Single(nullable: false),
                        SystemDateTime = c.DateTime(nullable: false, storeType: "datetime2"),
                        Description_Latin = c.String(maxLength: 4000),
                        Comment_Latin = c.String(maxLength: 4000),
                        Description_Local = c.String(maxLength: 4000),
                        Comment_Local = c.String(maxLength: 4000),
                        TryCounter = c.Int(nullable: false),
                        FailCounter = c.Int(nullable: false),
                        BalanceHNSOPCID = c.String(nullable: false, maxLength: 128),
                    })
                .PrimaryKey(t => t.HNSOPCID)
                .Index(t => t.AuditID)
                .Index(t => t.BalanceHNSOPCID);
            
            // The main clock table gets no secondary index, so lookups by UserHNSOPCID,
            // BalanceHNSOPCID or AuditID cannot use one. Timestamps are Single values with a
            // 24-bit significand, so large values lose precision: a value near 1.7e9, for example,
            // can only be stored in steps of 128. UTCStampCache is the only nullable number in
            // this table.
            CreateTable(
                "dbo.Clocks",
                c => new
                    {
                        HNSOPCID = c.String(nullable: false, maxLength: 128),
                        MachineTag = c.String(maxLength: 32),
                        ProgramName = c.String(maxLength: 32),
                        UTCStampStart = c.Single(nullable: false),
                        UTCStampFinish = c.Single(nullable: false),
                        CreatedTimestamp = c.Single(nullable: false),
                        UpdatedTimestamp = c.Single(nullable: false),
                        UTCStampClockIn = c.Single(nullable: false),
                        UTCStampClockOut = c.Single(nullable: false),
                        MachineTimestamp = c.Single(nullable: false),
                        HoursWorked = c.Single(nullable: false),
                        HoursBilled = c.Single(nullable: false),
                        HourlyCost = c.Single(nullable: false),
                        HourlyIncome = c.Single(nullable: false),
                        HourlyRevenue = c.Single(nullable: false),
                        WeekNumber = c.Short(nullable: false),
                        WeekDay = c.Short(nullable: false),
                        BreakMinutes = c.Single(nullable: false),
                        OvertimeHours = c.Single(nullable: false),
                        ShiftCode = c.String(maxLength: 8),
                        SystemDateTime = c.DateTime(nullable: false),
                        ClockType = c.String(maxLength: 25),
                        TimeZoneOffset = c.Single(nullable: false),
                        Status = c.Short(nullable: false),
                        UserName = c.String(maxLength: 64),
                        UserHNSOPCID = c.String(nullable: false, maxLength: 128),
                        Description_Latin = c.String(maxLength: 4000),
                        Comment_Latin = c.String(maxLength: 4000),
                        Description_Local = c.String(maxLength: 4000),
                        Comment_Local = c.String(maxLength: 4000),
                        TryCounter = c.Int(nullable: false),
                        FailCounter = c.Int(nullable: false),
                        UTCStampCache = c.Single(),
                        IsConsolidated = c.Boolean(nullable: false),
                        BalanceHNSOPCID = c.String(nullable: false, maxLength: 128),
                        AuditID = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.HNSOPCID);
            
            // ClockHNSOPCID refers to a clock only by value, and no index or constraint is created
            // for it. Year and Month are plain ints with no range check.
            CreateTable(
                "dbo.ClockPeriods",
                c => new
                    {
                        HNSOPCID = c.String(nullable: false, maxLength: 128),
                        ClockHNSOPCID = c.String(nullable: false, maxLength: 128),
                        AuditID = c.Int(nullable: false),
                        Year = c.Int(nullable: false),
                        Month = c.Int(nullable: false),
                        UTCStampStart = c.Single(nullable: false),
                        UTCStampFinish = c.Single(nullable: false),
                        CreatedTimestamp = c.Single(nullable: false),
                        UpdatedTimestamp = c.Single(nullable: false),
                        HoursBilled = c.Single(nullable: false),
                        HoursBurnt = c.Single(nullable: false),
                        TryCounter = c.Int(nullable: false),
                        FailCounter = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.HNSOPCID);
            
            // This column adds the clock link to balances. Like every key-style column in this
            // migration, it is a non-nullable string of at most 128 characters, the same width as
            // the HNSOPCID keys.
            AddColumn("dbo.ClockBalances", "ClockHNSOPCID", c => c.String(nullable: false, maxLength: 128));
            // This restates HoursBurnt with the same non-nullable Single definition it was created
            // with above, so the column keeps its shape.
            AlterColumn("dbo.ClockBalances", "HoursBurnt", c => c.Single(nullable: false));
            AddColumn("dbo.ClocksCachedUpToDate", "ClockHNSOPCID", c => c.String(nullable: false, maxLength: 128));
            // UTCStampCache becomes nullable, because c.Single() passes no nullable flag, which
            // matches dbo.Clocks, where the column was created nullable.
            AlterColumn("dbo.ClocksCachedUpToDate", "UTCStampCache", c => c.Single());
            // Comment_Local is restated with the same 4000-character limit it was created with.
            AlterColumn("dbo.ClocksCachedUpToDate", "Comment_Local", c => c.String(maxLength: 4000));
            // The consolidated cache gets the same nullable UTCStampCache and clock link column as
            // the plain cache, so the two tables keep identical layouts.
            AlterColumn("dbo.ConsolidatedClocksCachedUpToDate", "UTCStampCache", c => c.Single());
            AddColumn("dbo.ConsolidatedClocksCachedUpToDate", "ClockHNSOPCID", c => c.String(nullable: false, maxLength: 128));
            // Balances and clocks each gain a ClockPeriodHNSOPCID column, again a non-nullable
            // string with no index or constraint.
            AddColumn("dbo.ClockBalances", "ClockPeriodHNSOPCID", c => c.String(nullable: false, maxLength: 128));
            AddColumn("dbo.Clocks", "ClockPeriodHNSOPCID", c => c.String(nullable: false, maxLength: 128));
        }
        
        /// <summary>
        /// Down performs no operations, so rolling back past this migration leaves the five tables
        /// and the added columns in the database.
        /// </summary>
        public override void Down()
        {
        }
    }
}
