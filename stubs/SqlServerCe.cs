// Stand-in for System.Data.SqlServerCe (SQL Server Compact), with only what EM.DataAccess calls.
// It hands the work on to SQLite through Microsoft.Data.Sqlite: the .sdf file named by
// "Data Source=" is a SQLite database file.
using System.Data.Common;
using System.IO;
using EM.DataAccess.Stubs;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : StubConnection
    {
        public SqlCeConnection(string connectionString) : base(new SqliteConnection(Unpooled(connectionString))) { }

        // SQL Server Compact opens the file anew for each connection; pooled SQLite connections would hold a deleted file.
        private static string Unpooled(string connectionString) => new SqliteConnectionStringBuilder(connectionString) { Pooling = false }.ToString();

        public new SqlCeCommand CreateCommand() => new SqlCeCommand { Connection = this };
        protected override DbCommand CreateDbCommand() => CreateCommand();
    }

    public sealed class SqlCeParameter : StubParameter
    {
        public SqlDbType SqlDbType { get; set; } = SqlDbType.NVarChar;
    }

    public sealed class SqlCeCommand : StubCommand<SqlCeParameter> { }

    public sealed class SqlCeEngine : IDisposable
    {
        public SqlCeEngine(string connectionString) { LocalConnectionString = connectionString; }

        public string LocalConnectionString { get; }

        /// <summary>Makes the database file; fails where it already exists.</summary>
        public void CreateDatabase()
        {
            string file = new SqliteConnectionStringBuilder(LocalConnectionString).DataSource;
            if (File.Exists(file)) throw new IOException("The database file already exists: " + file);
            Execute(null);
        }

        /// <summary>Compacts the database file.</summary>
        public void Shrink() => Execute("VACUUM");

        public void Dispose() { }

        private void Execute(string commandText)
        {
            using (var connection = new SqlCeConnection(LocalConnectionString))
            {
                connection.Open();
                if (commandText == null) return;
                SqlCeCommand command = connection.CreateCommand();
                command.CommandText = commandText;
                command.ExecuteNonQuery();
            }
        }
    }
}
