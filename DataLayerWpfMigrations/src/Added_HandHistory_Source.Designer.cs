namespace DataLayerWpf.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class Added_HandHistory_Source : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Added_HandHistory_Source));
        
        string IMigrationMetadata.Id
        {
            get { return "202302121722307_Added_HandHistory_Source"; }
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
