namespace DataLayerWpf.Migrations {
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    public sealed partial class FirstMigration : DbMigration, IMigrationMetadata {
    }
}
