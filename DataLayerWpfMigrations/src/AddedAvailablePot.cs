/*
 * Entity Framework migration that adds a single-precision AvailablePot column to dbo.playergames
 * in Up and drops it in Down.
 */
namespace DataLayerWpf.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddedAvailablePot : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.playergames", "AvailablePot", c => c.Single());
        }
        
        public override void Down()
        {
            DropColumn("dbo.playergames", "AvailablePot");
        }
    }
}
