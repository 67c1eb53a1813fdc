/*
 * Migration that reverses the link between games and hand histories: Up replaces
 * games.HandHistoryKey with a required handhistories.GameKey and adds a Source column, and Down
 * restores the old link. Each direction copies key values with SQL before dropping the old column.
 */
namespace DataLayerWpf.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Added_HandHistory_Source : DbMigration
    {
        public override void Up()
        {
            DropForeignKey("dbo.games", "HandHistoryKey", "dbo.handhistories");
            DropIndex("dbo.games", new[] { "HandHistoryKey" });
            AddColumn("dbo.handhistories", "Source", c => c.String(maxLength: 128));
            // GameKey starts nullable so existing rows can take it; the SQL below fills it, and a
            // history that no game points to stays null and makes the not-null change fail.
            AddColumn("dbo.handhistories", "GameKey", c => c.String(nullable: true, maxLength: 128));
            // Copies the Key of the game that links to each history through the old column.
            Sql("update handhistories set GameKey = (select g.[Key] from games g where g.HandHistoryKey = handhistories.[Key])");
            // Only after the copy can GameKey become required and get its index and foreign key.
            AlterColumn("dbo.handhistories", "GameKey", c => c.String(nullable: false, maxLength: 128));
            CreateIndex("dbo.handhistories", "GameKey");
            AddForeignKey("dbo.handhistories", "GameKey", "dbo.games", "Key");
            DropColumn("dbo.games", "HandHistoryKey");
        }

        public override void Down()
        {
            AddColumn("dbo.games", "HandHistoryKey", c => c.String(nullable: false, maxLength: 128));
            // Each game links back to its history before GameKey is dropped.
            Sql("update games set HandHistoryKey = (select min(hh.[Key]) from handhistories hh where hh.GameKey = games.[Key])");
            DropForeignKey("dbo.handhistories", "GameKey", "dbo.games");
            DropIndex("dbo.handhistories", new[] { "GameKey" });
            DropColumn("dbo.handhistories", "GameKey");
            DropColumn("dbo.handhistories", "Source");
            CreateIndex("dbo.games", "HandHistoryKey");
            AddForeignKey("dbo.games", "HandHistoryKey", "dbo.handhistories", "Key");
        }
    }
}
