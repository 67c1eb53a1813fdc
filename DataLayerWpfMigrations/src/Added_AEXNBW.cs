/*
 * Migration adding two non-nullable single-precision columns, ANBW and AEXNBW, to
 * dbo.cumulative_stats, with Down removing both again.
 */
namespace DataLayerWpf.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Added_AEXNBW : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.cumulative_stats", "ANBW", c => c.Single(nullable: false));
            AddColumn("dbo.cumulative_stats", "AEXNBW", c => c.Single(nullable: false));
        }
        
        public override void Down()
        {
            // Drops run in the reverse of the order Up added the columns.
            DropColumn("dbo.cumulative_stats", "AEXNBW");
            DropColumn("dbo.cumulative_stats", "ANBW");
        }
    }
}
