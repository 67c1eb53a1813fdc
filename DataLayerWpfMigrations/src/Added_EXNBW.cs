/*
 * Migration adding non-nullable single-precision NBW and EXNBW columns to dbo.playergames and an
 * EXNBW column to dbo.playerrounds; Down drops all three.
 */
namespace DataLayerWpf.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Added_EXNBW : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.playergames", "NBW", c => c.Single(nullable: false));
            AddColumn("dbo.playergames", "EXNBW", c => c.Single(nullable: false));
            AddColumn("dbo.playerrounds", "EXNBW", c => c.Single(nullable: false));
        }
        
        public override void Down()
        {
            // Drops mirror Up in reverse, starting with the playerrounds column that was added
            // last.
            DropColumn("dbo.playerrounds", "EXNBW");
            DropColumn("dbo.playergames", "EXNBW");
            DropColumn("dbo.playergames", "NBW");
        }
    }
}
