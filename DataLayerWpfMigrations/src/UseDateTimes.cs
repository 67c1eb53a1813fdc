/*
 * Turns games.Month and games.Day into required datetimes computed from TimestampDt, and makes
 * TimestampDt and the playergames Month and Day columns required. The playergames indexes over
 * those columns are dropped before the changes and rebuilt after them.
 */
namespace DataLayerWpf.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class UseDateTimes : DbMigration
    {
        public override void Up()
        {
            DropIndex("dbo.playergames", "PlayerMonthlyIndex");
            DropIndex("dbo.playergames", "PlayerDailyIndex");
            // These columns stay nullable while the updates below fill them, and become required
            // once no nulls remain.
            AlterColumn("dbo.games", "TimestampDt", c => c.DateTime(nullable: true));
            AlterColumn("dbo.games", "Month", c => c.DateTime(nullable: true));
            AlterColumn("dbo.games", "Day", c => c.DateTime(nullable: true));
            // A null TimestampDt takes the earliest SQL datetime, the fallback Game.PostProcess uses.
            Sql("update games set TimestampDt = '1753-01-01' where TimestampDt is null");
            // Counts whole months from day zero and adds them back, so a timestamp on the 16th at
            // 18:28 becomes the 1st of that month at midnight.
            Sql("update games set Month = DATEADD(month, DATEDIFF(month, 0, TimestampDt), 0)");
            // Same method in whole days, which keeps the date and drops the time of day.
            Sql("update games set Day = DATEADD(dd, 0, DATEDIFF(dd, 0, TimestampDt))");
            AlterColumn("dbo.games", "TimestampDt", c => c.DateTime(nullable: false));
            AlterColumn("dbo.games", "Month", c => c.DateTime(nullable: false));
            AlterColumn("dbo.games", "Day", c => c.DateTime(nullable: false));
            AlterColumn("dbo.playergames", "Month", c => c.DateTime(nullable: false));
            AlterColumn("dbo.playergames", "Day", c => c.DateTime(nullable: false));
            CreateIndex("dbo.playergames", new[] { "PlayerKey", "Month" }, name: "PlayerMonthlyIndex");
            CreateIndex("dbo.playergames", new[] { "PlayerKey", "Day" }, name: "PlayerDailyIndex");
        }
        
        /// <summary>
        /// Reverses the types, with Month and Day back to strings, between the same index drop and
        /// rebuild.
        /// </summary>
        public override void Down()
        {
            DropIndex("dbo.playergames", "PlayerDailyIndex");
            DropIndex("dbo.playergames", "PlayerMonthlyIndex");
            AlterColumn("dbo.playergames", "Day", c => c.String(maxLength: 32));
            AlterColumn("dbo.playergames", "Month", c => c.String(maxLength: 32));
            AlterColumn("dbo.games", "Day", c => c.String(maxLength: 4000));
            AlterColumn("dbo.games", "Month", c => c.String(maxLength: 4000));
            AlterColumn("dbo.games", "TimestampDt", c => c.DateTime());
            CreateIndex("dbo.playergames", new[] { "PlayerKey", "Day" }, name: "PlayerDailyIndex");
            CreateIndex("dbo.playergames", new[] { "PlayerKey", "Month" }, name: "PlayerMonthlyIndex");
        }
    }
}
