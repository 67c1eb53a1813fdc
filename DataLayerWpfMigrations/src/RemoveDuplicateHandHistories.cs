namespace DataLayerWpf.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class RemoveDuplicateHandHistories : DbMigration
    {
        public override void Up()
        {
            // Only hand histories with a null Source are removed, and only from games that have
            // more than one history, one of them with a Source that stays.
            Sql("delete from handhistories where [Key] in (select hh.[Key] from games g join handhistories hh on g.[Key]=hh.GameKey where g.[Key] in (select GameKey from handhistories group by GameKey having count(GameKey) > 1) and g.[Key] in (select GameKey from handhistories where Source is not null) and hh.Source is null)");
        }
        
        public override void Down()
        {
            
        }
    }
}
