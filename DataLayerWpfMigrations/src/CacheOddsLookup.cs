/*
 * Creates the oddslookup table, keyed by a string of up to 4000 characters, and drops it on
 * downgrade.
 */
namespace DataLayerWpf.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class CacheOddsLookup : DbMigration
    {
        public override void Up()
        {
            // Every odds column is non-nullable, so each row must supply all four doubles along
            // with its key.
            CreateTable(
                "dbo.oddslookup",
                c => new
                    {
                        Key = c.String(nullable: false, maxLength: 4000),
                        XMinusOneOdds = c.Double(nullable: false),
                        OneMinusXOdds = c.Double(nullable: false),
                        FOdds = c.Double(nullable: false),
                        COddsPercentage = c.Double(nullable: false),
                    })
                .PrimaryKey(t => t.Key);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.oddslookup");
        }
    }
}
