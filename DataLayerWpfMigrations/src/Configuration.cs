/*
 * Sets up code-first migrations for PS_Data_EF that run only through explicit migration classes;
 * Seed adds no data.
 */
namespace DataLayerWpf.Migrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;
    using global::DataLayerWpfApp;

    public sealed class Configuration : DbMigrationsConfiguration<DataLayerWpfApp.PS_Data_EF>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
            // Migration history rows are filtered by this key, so changing it makes existing
            // databases appear unmigrated.
            ContextKey = "PokerShowdown_WPF.PS_Data_SQLServerCompactContext";
        }

        protected override void Seed(DataLayerWpfApp.PS_Data_EF context)
        {
        }
    }
}
