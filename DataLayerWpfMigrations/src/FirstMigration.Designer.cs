namespace DataLayerWpf.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    public sealed partial class FirstMigration : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(FirstMigration));

        string IMigrationMetadata.Id
        {
            get { return "202203061435410_FirstMigration"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            // The target model is read from the "Target" entry of this class's resources.
            get { return Resources.GetString("Target"); }
        }

        public override void Down()
        {
            // Rollback runs only while PS_Data_EF.sdf is absent from the DataDirectory folder, so
            // with the file present nothing is dropped. DataDirectory must be set, or ToString
            // throws.
            if (!System.IO.File.Exists(System.IO.Path.Combine(AppDomain.CurrentDomain.GetData("DataDirectory").ToString(), "PS_Data_EF.sdf")))
            {
                // Foreign keys are dropped first so the tables can then go in any order, such as
                // players before cumulative_stats, which references it.
                DropForeignKey("dbo.showdowns", "PlayerKey", "dbo.players");
                DropForeignKey("dbo.cumulative_stats", "PlayerKey", "dbo.players");
                DropIndex("dbo.showdowns", "PlayerIndexKey");
                DropIndex("dbo.showdowns", "PlayerDailyIndex");
                DropIndex("dbo.showdowns", "PlayerMonthlyIndex");
                DropIndex("dbo.showdowns", "PlayerIndexKey2");
                DropIndex("dbo.showdowns", "UX_Constraint");
                DropIndex("dbo.handhistories", "hh_fk");
                DropIndex("dbo.players", "UX_Constraint2");
                DropIndex("dbo.cumulative_stats", new[] { "PlayerKey" });
                DropIndex("dbo.cumulative_stats", "UX_Constraint");
                DropTable("dbo.sites");
                DropTable("dbo.showdowns");
                DropTable("dbo.schemaversion");
                DropTable("dbo.levels");
                DropTable("dbo.handhistories");
                DropTable("dbo.datamigrations");
                DropTable("dbo.players");
                DropTable("dbo.cumulative_stats");
                DropTable("dbo.buyin");
            }
        }
    }
}
