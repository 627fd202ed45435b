// Stand-in for System.Data.SqlClient (SQL Server), with only what EM.DataAccess calls.
// It hands the work on to PostgreSQL through Npgsql: the connection string is Npgsql's,
// text commands take @name placeholders, and a stored procedure is a PostgreSQL function.
using System;
using System.Data;
using System.Data.Common;
using EM.DataAccess.Stubs;
using Npgsql;

namespace System.Data.SqlClient
{
    public sealed class SqlConnection : StubConnection
    {
        public SqlConnection(string connectionString) : base(new NpgsqlConnection(connectionString)) { }

        public new SqlCommand CreateCommand() => new SqlCommand { Connection = this };
        protected override DbCommand CreateDbCommand() => CreateCommand();
        public new SqlTransaction BeginTransaction() => new SqlTransaction(this, Inner.BeginTransaction());
    }

    public sealed class SqlTransaction : StubTransaction
    {
        internal SqlTransaction(SqlConnection connection, DbTransaction inner) : base(connection, inner) { }
    }

    public sealed class SqlParameter : StubParameter
    {
        public SqlParameter() { }
        public SqlParameter(string parameterName, object value) { ParameterName = parameterName; Value = value; }
    }

    public sealed class SqlCommand : StubCommand<SqlParameter>
    {
        protected override string InnerText() => Postgres.Text(this, Inputs);
        protected override Exception Error(DbException error) => new SqlException(error.Message, error);
    }

    public sealed class SqlDataAdapter : DbDataAdapter
    {
        public SqlDataAdapter() { }
        public SqlDataAdapter(SqlCommand selectCommand) { SelectCommand = selectCommand; }
    }

    public sealed class SqlCommandBuilder : StubCommandBuilder
    {
        public SqlCommandBuilder(SqlDataAdapter adapter) : base("@") { DataAdapter = adapter; }

        /// <summary>Fills the command's parameters from its function: the return value first, then "@" + each input argument.</summary>
        public static void DeriveParameters(SqlCommand command)
        {
            command.Parameters.Clear();
            command.Parameters.Add(new SqlParameter { ParameterName = "@RETURN_VALUE", Direction = ParameterDirection.ReturnValue });
            foreach (string argument in Postgres.Arguments(command))
                command.Parameters.Add(new SqlParameter { ParameterName = "@" + argument });
        }
    }

    public sealed class SqlException : DbException
    {
        internal SqlException(string message, Exception innerException) : base(message, innerException) { }
    }
}
