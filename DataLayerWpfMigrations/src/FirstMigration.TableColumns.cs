/*
 * Builds each table's column definitions for FirstMigration, one method per table. Each method
 * takes Entity Framework's ColumnBuilder and returns the matching positional set from the Columns
 * part, with one builder call per slot in slot order. The builder calls only describe columns as
 * ColumnModel objects and do not touch a database. In every set the first column is a non-nullable
 * string.
 */
namespace DataLayerWpf.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Builders;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Data.Entity.Migrations.Model;
    
    public sealed partial class FirstMigration : DbMigration, IMigrationMetadata
    {
        private sealed partial class TableColumns
        {
            /// <summary>
            /// Positional arguments follow ColumnBuilder's order of nullable, then maxLength. So
            /// c.String(false, 128) is a non-nullable string of at most 128 characters, while
            /// c.String(maxLength: 25) sets only the length and leaves nullability unset. In this
            /// set, slots 1, 2, 8, 9, 10, 19, 20, 23, 24, 39, 40 and 41 are declared non-nullable,
            /// and slot 42 is a DateTime with nullability unset.
            /// </summary>
            internal CumulativeStatsColumnSet<ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel> CumulativeStatsColumns(ColumnBuilder c)
            {
                return new CumulativeStatsColumnSet<ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel>(
                    c.String(false, 128),
                    c.Int(false),
                    c.String(maxLength: 25),
                    c.String(maxLength: 128),
                    c.String(maxLength: 128),
                    c.String(maxLength: 8),
                    c.String(maxLength: 25),
                    c.Int(false),
                    c.Int(false),
                    c.Int(false),
                    c.Single(),
                    c.Single(),
                    c.Int(),
                    c.Single(),
                    c.Single(),
                    c.Single(),
                    c.Single(),
                    c.Single(),
                    c.Single(false),
                    c.Single(false),
                    c.Single(),
                    c.Single(),
                    c.Single(false),
                    c.Single(false),
                    c.Single(),
                    c.Single(),
                    c.Single(),
                    c.Single(),
                    c.Single(),
                    c.Single(),
                    c.Single(),
                    c.Single(),
                    c.Single(),
                    c.Single(),
                    c.Single(),
                    c.Int(),
                    c.Int(),
                    c.Single(),
                    c.Single(false),
                    c.DateTime(false),
                    c.Int(false),
                    c.DateTime());
            }
            
            /// <summary>
            /// The first column is the only non-nullable one; the two 4000-character strings sit in
            /// slots 2 and 3.
            /// </summary>
            internal PlayersColumnSet<ColumnModel,ColumnModel,ColumnModel,ColumnModel> PlayersColumns(ColumnBuilder c)
            {
                return new PlayersColumnSet<ColumnModel,ColumnModel,ColumnModel,ColumnModel>(
                    c.String(false, 128),
                    c.String(maxLength: 4000),
                    c.String(maxLength: 4000),
                    c.String(maxLength: 128));
            }
            
            /// <summary>
            /// A non-nullable string of up to 100 characters, then a string of up to 4000.
            /// </summary>
            internal DataMigrationsColumnSet<ColumnModel,ColumnModel> DataMigrationsColumns(ColumnBuilder c)
            {
                return new DataMigrationsColumnSet<ColumnModel,ColumnModel>(
                    c.String(false, 100),
                    c.String(maxLength: 4000));
            }
            
            /// <summary>
            /// c.String() with no arguments gives slot 2 no length limit, and slot 4 is the table's
            /// only Long column.
            /// </summary>
            internal HandHistoriesColumnSet<ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel> HandHistoriesColumns(ColumnBuilder c)
            {
                return new HandHistoriesColumnSet<ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel>(
                    c.String(false, 128),
                    c.String(),
                    c.String(maxLength: 8),
                    c.Long(),
                    c.String(maxLength: 128),
                    c.String(maxLength: 128));
            }
            
            /// <summary>
            /// Slots 2 to 4 are Single columns declared non-nullable, so every row must carry all
            /// three numbers.
            /// </summary>
            internal LevelsColumnSet<ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel> LevelsColumns(ColumnBuilder c)
            {
                return new LevelsColumnSet<ColumnModel,ColumnModel,ColumnModel,ColumnModel,ColumnModel>(
                    c.String(false, 32),
                    c.Single(false),
                    c.Single(false),
                    c.Single(false),
                    c.String(maxLength: 32));
            }
            
            /// <summary>
            /// Both columns allow up to 4000 characters; only the first is non-nullable.
            /// </summary>
            internal SchemaVersionColumnSet<ColumnModel,ColumnModel> SchemaVersionColumns(ColumnBuilder c)
            {
                return new SchemaVersionColumnSet<ColumnModel,ColumnModel>(
                    c.String(false, 4000),
                    c.String(maxLength: 4000));
            }
        }
    }
}
