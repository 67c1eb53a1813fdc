// Stand-in for SQL Server Compact 4.0 (System.Data.SqlServerCe), which is not served and whose
// engine runs on Windows only. The ADO.NET types the repository calls hand the work on to SQLite
// through Microsoft.Data.Sqlite; the .sdf path of the connection string is the SQLite file.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    [Flags]
    public enum ResultSetOptions
    {
        None = 0,
        Updatable = 1,
        Scrollable = 2,
        Sensitive = 4,
        Insensitive = 8
    }

    public sealed class SqlCeProviderFactory : DbProviderFactory
    {
        public static readonly SqlCeProviderFactory Instance = new SqlCeProviderFactory();

        public override DbConnection CreateConnection() => new SqlCeConnection();
        public override DbCommand CreateCommand() => new SqlCeCommand();
        public override DbParameter CreateParameter() => new SqliteParameter();
        public override DbConnectionStringBuilder CreateConnectionStringBuilder() => new DbConnectionStringBuilder();
    }

    public sealed class SqlCeConnection : DbConnection
    {
        private string _connectionString = string.Empty;

        internal SqliteConnection Inner { get; } = new SqliteConnection();

#if NETFRAMEWORK
        static SqlCeConnection()
        {
            SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
        }
#endif

        public SqlCeConnection()
        {
            Inner.StateChange += (sender, e) => OnStateChange(e);
        }

        public SqlCeConnection(string connectionString) : this()
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Keeps the Compact connection string as given; SQLite opens its Data Source, with
        /// |DataDirectory| taken from the AppDomain.
        /// </summary>
        public override string ConnectionString
        {
            get => _connectionString;
            set
            {
                _connectionString = value ?? string.Empty;
                Inner.ConnectionString = new SqliteConnectionStringBuilder { DataSource = FilePath(_connectionString) }.ToString();
            }
        }

        /// <summary>
        /// The database file a Compact connection string names.
        /// </summary>
        public static string FilePath(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            if (!builder.TryGetValue("Data Source", out object source))
                return string.Empty;
            string path = source.ToString();
            string dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory")?.ToString() ?? string.Empty;
            path = path.Replace("|DataDirectory|", dataDirectory + Path.DirectorySeparatorChar);
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace(new string(Path.DirectorySeparatorChar, 2), Path.DirectorySeparatorChar.ToString());
        }

        public override string Database => Inner.Database;
        public override string DataSource => FilePath(_connectionString);
        public override string ServerVersion => "4.0";
        public override ConnectionState State => Inner.State;
        protected override DbProviderFactory DbProviderFactory => SqlCeProviderFactory.Instance;

        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void Close() => Inner.Close();
        public override void Open() => Inner.Open();

        public new SqlCeTransaction BeginTransaction() => (SqlCeTransaction)BeginDbTransaction(IsolationLevel.Unspecified);

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new SqlCeTransaction(this, Inner.BeginTransaction(isolationLevel == IsolationLevel.Unspecified ? IsolationLevel.Serializable : isolationLevel));
        }

        public new SqlCeCommand CreateCommand() => new SqlCeCommand { Connection = this };
        protected override DbCommand CreateDbCommand() => CreateCommand();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection _connection;

        internal SqliteTransaction Inner { get; }

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        protected override DbConnection DbConnection => _connection;
        public override void Commit() => Inner.Commit();
        public override void Rollback() => Inner.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeCommand : DbCommand
    {
        private SqlCeConnection _connection;
        private SqlCeTransaction _transaction;
        private CommandType _commandType = CommandType.Text;

        internal SqliteCommand Inner { get; } = new SqliteCommand();

        public override string CommandText { get => Inner.CommandText; set => Inner.CommandText = value; }
        public override int CommandTimeout { get => Inner.CommandTimeout; set => Inner.CommandTimeout = value; }

        /// <summary>
        /// Text, or TableDirect with the table name as CommandText for ExecuteResultSet.
        /// </summary>
        public override CommandType CommandType { get => _commandType; set => _commandType = value; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get => Inner.UpdatedRowSource; set => Inner.UpdatedRowSource = value; }

        protected override DbConnection DbConnection
        {
            get => _connection;
            set
            {
                _connection = (SqlCeConnection)value;
                Inner.Connection = _connection?.Inner;
            }
        }

        protected override DbParameterCollection DbParameterCollection => Inner.Parameters;

        protected override DbTransaction DbTransaction
        {
            get => _transaction;
            set
            {
                _transaction = (SqlCeTransaction)value;
                Inner.Transaction = _transaction?.Inner;
            }
        }

        public override void Cancel() => Inner.Cancel();
        public override int ExecuteNonQuery() => Inner.ExecuteNonQuery();

        /// <summary>
        /// SQL Server Compact returns COUNT and int columns as Int32; SQLite's integers come back
        /// as Int64 and are narrowed when they fit.
        /// </summary>
        public override object ExecuteScalar()
        {
            object value = Inner.ExecuteScalar();
            if (value is long l && l >= int.MinValue && l <= int.MaxValue)
                return (int)l;
            return value;
        }

        public override void Prepare() => Inner.Prepare();
        protected override DbParameter CreateDbParameter() => Inner.CreateParameter();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Inner.ExecuteReader(behavior);

        /// <summary>
        /// Opens the table named by CommandText for inserts.
        /// </summary>
        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
        {
            return new SqlCeResultSet(this, CommandText);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// An updatable view of one table: records made by CreateRecord are inserted with Insert,
    /// their values set by column ordinal.
    /// </summary>
    public sealed class SqlCeResultSet : IDisposable
    {
        private readonly SqlCeCommand _command;
        private readonly string _table;
        private readonly List<string> _columns = new List<string>();

        internal SqlCeResultSet(SqlCeCommand command, string table)
        {
            _command = command;
            _table = table;
            using (var pragma = command.Connection.CreateCommand())
            {
                pragma.CommandText = "PRAGMA table_info([" + table.Replace("]", "]]") + "])";
                using (var reader = pragma.ExecuteReader())
                {
                    while (reader.Read())
                        _columns.Add(reader.GetString(1));
                }
            }
        }

        public SqlCeUpdatableRecord CreateRecord() => new SqlCeUpdatableRecord(_columns.Count);

        public void Insert(SqlCeUpdatableRecord record)
        {
            using (var insert = _command.Connection.CreateCommand())
            {
                insert.Transaction = _command.Transaction;
                insert.CommandText = "INSERT INTO [" + _table + "] (" + string.Join(", ", _columns.Select(c => "[" + c + "]")) + ") VALUES (" + string.Join(", ", _columns.Select((c, i) => "@p" + i)) + ")";
                for (int i = 0; i < _columns.Count; i++)
                {
                    var parameter = insert.CreateParameter();
                    parameter.ParameterName = "@p" + i;
                    parameter.Value = record.Values[i] ?? DBNull.Value;
                    insert.Parameters.Add(parameter);
                }
                insert.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
        }
    }

    public sealed class SqlCeUpdatableRecord
    {
        internal object[] Values { get; }

        internal SqlCeUpdatableRecord(int fieldCount)
        {
            Values = new object[fieldCount];
        }

        public void SetString(int ordinal, string value) => Values[ordinal] = value;
        public void SetDouble(int ordinal, double value) => Values[ordinal] = value;
    }
}
