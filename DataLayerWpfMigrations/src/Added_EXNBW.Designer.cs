namespace DataLayerWpf.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class Added_EXNBW : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Added_EXNBW));
        
        string IMigrationMetadata.Id
        {
            get { return "202209041537475_Added_EXNBW"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
