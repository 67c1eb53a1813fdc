/*
 * Entity Framework migration whose Up adds a single-precision AmtRake column to dbo.games and
 * whose Down drops it again.
 */
namespace DataLayerWpf.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddRakeToSchema : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.games", "AmtRake", c => c.Single());
        }
        
        public override void Down()
        {
            DropColumn("dbo.games", "AmtRake");
        }
    }
}
