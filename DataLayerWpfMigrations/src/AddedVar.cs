/*
 * Adds a nullable single-precision VAR column to cumulative_stats on upgrade, and drops it with
 * its values on downgrade.
 */
namespace DataLayerWpf.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddedVar : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.cumulative_stats", "VAR", c => c.Single());
        }
        
        public override void Down()
        {
            DropColumn("dbo.cumulative_stats", "VAR");
        }
    }
}
