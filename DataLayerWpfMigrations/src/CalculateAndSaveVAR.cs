/*
 * Fills VAR with the square of sd in every cumulative_stats row; downgrading changes nothing.
 */
namespace DataLayerWpf.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class CalculateAndSaveVAR : DbMigration
    {
        public override void Up()
        {
            Sql("update cumulative_stats set VAR=POWER(sd,2)");
        }
        
        public override void Down()
        {

        }
    }
}
