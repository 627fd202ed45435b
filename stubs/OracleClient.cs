// Stand-in for System.Data.OracleClient (Oracle), with only what EM.DataAccess calls.
// It hands the work on to PostgreSQL through Npgsql: the connection string is Npgsql's,
// text commands take :name placeholders, and a stored procedure is a PostgreSQL function.
using System;
using System.Data.Common;
using EM.DataAccess.Stubs;
using Npgsql;

namespace System.Data.OracleClient
{
    public sealed class OracleConnection : StubConnection
    {
        public OracleConnection(string connectionString) : base(new NpgsqlConnection(connectionString)) { }

        public new OracleCommand CreateCommand() => new OracleCommand { Connection = this };
        protected override DbCommand CreateDbCommand() => CreateCommand();
    }

    public sealed class OracleParameter : StubParameter
    {
        public OracleParameter() { }
        public OracleParameter(string parameterName, object value) { ParameterName = parameterName; Value = value; }
    }

    public sealed class OracleCommand : StubCommand<OracleParameter>
    {
        protected override string InnerText() => Postgres.Text(this, Inputs);
        protected override Exception Error(DbException error) => new OracleException(error.Message, error);
    }

    public sealed class OracleDataAdapter : DbDataAdapter
    {
        public OracleDataAdapter() { }
        public OracleDataAdapter(OracleCommand selectCommand) { SelectCommand = selectCommand; }
    }

    public sealed class OracleCommandBuilder : StubCommandBuilder
    {
        public OracleCommandBuilder(OracleDataAdapter adapter) : base(":") { DataAdapter = adapter; }

        /// <summary>Fills the command's parameters from its function: each input argument under its own name, no return value.</summary>
        public static void DeriveParameters(OracleCommand command)
        {
            // Unlike System.Data.OracleClient, which also sets type and direction and includes
            // output arguments, this gives only input names.
            command.Parameters.Clear();
            foreach (string argument in Postgres.Arguments(command))
                command.Parameters.Add(new OracleParameter { ParameterName = argument });
        }
    }

    public sealed class OracleException : DbException
    {
        internal OracleException(string message, Exception innerException) : base(message, innerException) { }
    }
}
