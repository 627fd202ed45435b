// Stand-in: the shared base of the three stand-in providers (SqlClient, OracleClient, SqlServerCe).
// Each stand-in class keeps what the library sets on it and hands the real work on to another
// ADO.NET provider's connection: Npgsql (PostgreSQL) or Microsoft.Data.Sqlite (SQLite files).
// Filling, updating and command building stay System.Data.Common's own logic.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace EM.DataAccess.Stubs
{
    /// <summary>
    /// Dispose is not overridden here, so disposing a stub connection does not close Inner, whereas
    /// SqlConnection closes itself on Dispose.
    /// </summary>
    public abstract class StubConnection : DbConnection
    {
        internal readonly DbConnection Inner;

        protected StubConnection(DbConnection inner) { Inner = inner; }

        public override string ConnectionString { get => Inner.ConnectionString; set => Inner.ConnectionString = value; }
        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void Open() => Inner.Open();
        public override void Close() => Inner.Close();
        public override DataTable GetSchema(string collectionName) => Inner.GetSchema(collectionName);
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => new StubTransaction(this, Inner.BeginTransaction(isolationLevel));
    }

    /// <summary>
    /// Dispose is not overridden, so disposing this stub neither rolls back nor disposes the inner
    /// transaction, unlike SqlTransaction, which rolls back an uncommitted transaction when
    /// disposed.
    /// </summary>
    public class StubTransaction : DbTransaction
    {
        internal readonly DbTransaction Inner;
        private readonly DbConnection _connection;

        internal StubTransaction(DbConnection connection, DbTransaction inner) { _connection = connection; Inner = inner; }

        protected override DbConnection DbConnection => _connection;
        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        public override void Commit() => Inner.Commit();
        public override void Rollback() => Inner.Rollback();
    }

    public class StubParameter : DbParameter
    {
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = string.Empty;
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = string.Empty;
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }
        public override void ResetDbType() => DbType = DbType.String;
    }

    public class StubParameterCollection<TParameter> : DbParameterCollection where TParameter : StubParameter, new()
    {
        private readonly List<DbParameter> _items = new List<DbParameter>();

        public TParameter Add(TParameter parameter) { _items.Add(parameter); return parameter; }
        public TParameter AddWithValue(string parameterName, object value) => Add(new TParameter { ParameterName = parameterName, Value = value });

        public override int Count => _items.Count;
        public override object SyncRoot => _items;
        public override int Add(object value) { _items.Add((DbParameter)value); return _items.Count - 1; }
        public override void AddRange(Array values) { foreach (object value in values) Add(value); }
        public override void Clear() => _items.Clear();
        public override bool Contains(object value) => _items.Contains((DbParameter)value);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => _items.GetEnumerator();
        public override int IndexOf(object value) => _items.IndexOf((DbParameter)value);
        public override int IndexOf(string parameterName) => _items.FindIndex(p => p.ParameterName == parameterName);
        public override void Insert(int index, object value) => _items.Insert(index, (DbParameter)value);
        public override void Remove(object value) => _items.Remove((DbParameter)value);
        public override void RemoveAt(int index) => _items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => _items.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => _items[index];
        protected override DbParameter GetParameter(string parameterName) => _items[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => _items[index] = value;
        protected override void SetParameter(string parameterName, DbParameter value) => _items[IndexOf(parameterName)] = value;
    }

    /// <summary>
    /// A command that is run anew on the inner provider at each execution, so a reader it gave
    /// earlier may still be open.
    /// </summary>
    public abstract class StubCommand<TParameter> : DbCommand where TParameter : StubParameter, new()
    {
        private readonly StubParameterCollection<TParameter> _parameters = new StubParameterCollection<TParameter>();

        public override string CommandText { get; set; } = string.Empty;
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; } = UpdateRowSource.Both;
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection => _parameters;
        public new StubParameterCollection<TParameter> Parameters => _parameters;

        /// <summary>
        /// Cancel and Prepare do nothing in this stub, whereas SqlCommand.Cancel tries to stop a
        /// running command and SqlCommand.Prepare prepares the command on the server.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new TParameter();

        public override int ExecuteNonQuery() => Run(command => command.ExecuteNonQuery());
        public override object ExecuteScalar() => Run(command => command.ExecuteScalar());
        // KeyInfo: SQL Server tells with every result which columns can be written; Npgsql only with KeyInfo.
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => Run(command => command.ExecuteReader(behavior | CommandBehavior.KeyInfo));

        internal IEnumerable<DbParameter> Inputs =>
            _parameters.Cast<DbParameter>().Where(p => p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput);

        /// <summary>The SQL that the inner provider runs for this command.</summary>
        protected virtual string InnerText() => CommandText;

        /// <summary>The exception that this provider throws for an error of the inner provider.</summary>
        protected virtual Exception Error(DbException error) => error;

        private T Run<T>(Func<DbCommand, T> execute)
        {
            DbCommand command = ((StubConnection)Connection).Inner.CreateCommand();
            command.CommandTimeout = CommandTimeout;
            command.Transaction = (Transaction as StubTransaction)?.Inner;
            // Only input and input-output parameters are passed on, with just their name and
            // value, so output and return-value parameters never receive a value here, unlike
            // SqlCommand, which fills them after execution.
            foreach (DbParameter parameter in Inputs)
            {
                DbParameter inner = command.CreateParameter();
                inner.ParameterName = parameter.ParameterName;
                inner.Value = parameter.Value ?? DBNull.Value;
                command.Parameters.Add(inner);
            }
            try
            {
                command.CommandText = InnerText();
                return execute(command);
            }
            catch (DbException error)
            {
                throw Error(error);
            }
        }
    }

    /// <summary>
    /// Builds insert, update and delete commands through DbCommandBuilder, with parameters named
    /// behind the provider's prefix. The library sets each command itself, so no handler for the
    /// adapter's RowUpdating event is needed.
    /// </summary>
    public abstract class StubCommandBuilder : DbCommandBuilder
    {
        private readonly string _prefix;

        protected StubCommandBuilder(string prefix) { _prefix = prefix; }

        /// <summary>
        /// This body is empty, so generated parameters get no provider type, size or precision,
        /// whereas SqlCommandBuilder sets these on each parameter from the column schema.
        /// </summary>
        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, StatementType statementType, bool whereClause) { }
        protected override string GetParameterName(int parameterOrdinal) => _prefix + "p" + parameterOrdinal;
        protected override string GetParameterName(string parameterName) => _prefix + parameterName;
        protected override string GetParameterPlaceholder(int parameterOrdinal) => GetParameterName(parameterOrdinal);
        protected override void SetRowUpdatingHandler(DbDataAdapter adapter) { }
    }
}
