/*
 * Runs SQL Server commands through Get, GetScalar, GetReader and Set and their Transaction
 * counterparts. Callers pass a command type, command text and either a list of SqlParameter
 * objects or bare values. Public methods forward to private Execute and Fill helpers. Each helper
 * opens a connection, builds a command through GetCommand and runs it, and outside a transaction
 * closes the connection again. Bare values are bound by position, either to a stored procedure's
 * derived parameters or to the @names found in the command text. All calls on one instance share
 * one connection field and one transaction field: once a transaction begins, every later command
 * joins it until CommitTransaction or RollbackTransaction clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Configuration;
using System.Text.RegularExpressions;
using EM.DataAccess.Enums;

namespace EM.DataAccess.SqlDataAccess
{
    public class SqlDataAccess
    {
        /// <summary>
        /// Used for every new SqlConnection; it is set only by the constructors, since the property
        /// exposes just a getter.
        /// </summary>
        private string _connectionString = string.Empty;
        /// <summary>
        /// Current connection, set by OpenSqlConnection and nulled by CloseSqlConnection. Between
        /// non-transactional calls it is null, except after a live-reader call, which leaves it
        /// open under the reader.
        /// </summary>
        private SqlConnection _sqlConnection;
        /// <summary>
        /// Pending local transaction, or null. While it is set, OpenSqlConnection and
        /// CloseSqlConnection return at once, and GetCommand and GetSelectCommand attach it to each
        /// command, so one connection stays open across calls.
        /// </summary>
        private SqlTransaction _transaction;
        /// <summary>
        /// Command timeout in seconds, copied into each command's CommandTimeout when the command
        /// is built; 30 is also the SqlCommand default.
        /// </summary>
        private int _timeOut = 30;

        /// <summary>
        /// Uses the given connection string with the 30-second timeout.
        /// </summary>
        public SqlDataAccess(string dataSource)
        {
            _connectionString = dataSource;
        }

        /// <summary>
        /// A timeout of 0 makes SqlClient wait on each command without a limit.
        /// </summary>
        public SqlDataAccess(string dataSource, int timeOut)
        {
            _connectionString = dataSource;
            _timeOut = timeOut;
        }
        
        /// <summary>
        /// Reads the connection string named SqlDefault from application configuration; if that
        /// entry is absent the indexer returns null and this line throws NullReferenceException.
        /// </summary>
        public SqlDataAccess()
        {
            _connectionString = ConfigurationManager.ConnectionStrings["SqlDefault"].ConnectionString;
        }
        #region properties
        /// <summary>
        /// Set timeout for query or stored procedure
        /// </summary>
        public int Timeout
        {
            get 
            {
                return _timeOut;
            }
            // A new value only affects commands built afterwards, since each GetCommand and
            // GetSelectCommand call reads it.
            set
            {
                _timeOut = value;
            }
        }
        /// <summary>
        /// Get connection string configured on Web.config
        /// </summary>
        public string ConnectionString
        {
            get { return _connectionString; }
        }
        /// <summary>
        /// Get Connection for Sql
        /// </summary>
        public SqlConnection SqlConnection
        {
            // Null before the first call and after each call that closes its connection; inside a
            // transaction it is the transaction's connection.
            get { return _sqlConnection; }
        }
        #endregion
        /// <summary>
        /// Leaves _sqlConnection open for the next command. Inside a transaction it returns at
        /// once, so every command shares the transaction's connection. Otherwise any connection
        /// still open, such as one left under a reader returned earlier, is closed before a new one
        /// is opened, which also ends that reader.
        /// </summary>
        private void OpenSqlConnection()
        {
            if (_transaction != null) return;
            if (_sqlConnection != null)
                if (_sqlConnection.State != ConnectionState.Closed)
                {
                    _sqlConnection.Close();
                    _sqlConnection = null;
                }

            _sqlConnection = new SqlConnection(_connectionString);
            _sqlConnection.Open();
        }
        /// <summary>
        /// Closes and drops the current connection, but does nothing while a transaction is
        /// pending. CommitTransaction and RollbackTransaction clear _transaction before calling it,
        /// so that their call here actually closes the connection.
        /// </summary>
        private void CloseSqlConnection()
        {
            if (_transaction != null) return;
            if (_sqlConnection != null)
                if (_sqlConnection.State != ConnectionState.Closed)
                {
                    _sqlConnection.Close();
                    _sqlConnection = null;
                }
        }

        /// <summary>
        /// OpenSqlConnection runs while _transaction is still null, so it does not return early and
        /// a fresh open connection exists for BeginTransaction. Every caller checks _transaction
        /// first, so a second transaction is never started on one instance.
        /// </summary>
        private void BeginSqlTransaction()
        {
             OpenSqlConnection();
             _transaction = _sqlConnection.BeginTransaction();
        }

        private void SetCommandParameterT(ref SqlCommand command, params object[] parameterValues)
        {
           if ((parameterValues == null) || (parameterValues.Length <= 0)) return;
           string[] parameterNames = ParseParameters(command);

           for (int index = 0; index < parameterValues.Length; index++)
               command.Parameters.AddWithValue(parameterNames[index],parameterValues[index]);

        }
        private void SetCommandParameter(ref SqlCommand command, params object[] parameterValues)
        {
            if ((parameterValues == null) || (parameterValues.Length <= 0)) return;

            SqlCommandBuilder.DeriveParameters(command);
            command.Parameters.RemoveAt(0);

            for (int index = 0; index < parameterValues.Length; index++)
                command.Parameters[index].Value = parameterValues[index];           
        }
        /// <summary>
        /// Adds the caller's own SqlParameter objects in list order, so names, types and directions
        /// come from the caller. A null or empty list adds none. A SqlParameter can sit in only one
        /// parameter collection at a time, so the same objects cannot be bound to a second command
        /// while the first still holds them.
        /// </summary>
        private void SetCommandParameter(ref SqlCommand command, List<SqlParameter> parameterValues)
        {
            if ((parameterValues == null) || (parameterValues.Count <= 0)) return;
            
            foreach (SqlParameter parameter in parameterValues)
               command.Parameters.Add(parameter);
        }        
        /// <summary>
        /// Prepares a stored procedure for SqlDataAdapter.Update. After the parameters are derived
        /// and the return value is dropped, each parameter reads the row column that shares its
        /// name, so the DataTable's column names must match the procedure's parameter names.
        /// </summary>
        private void SetCommandParameter(ref SqlCommand command)
        {
            SqlCommandBuilder.DeriveParameters(command);
            command.Parameters.RemoveAt(0);
            foreach (SqlParameter param in command.Parameters)
            {
                // Substring drops the first character, the @ that derived names start with:
                // @OrderId becomes OrderId.
                param.SourceColumn = param.ParameterName.Substring(1, param.ParameterName.Length - 1);
            }
        }
        /// <summary>
        /// Builds the command on the current connection, so OpenSqlConnection or
        /// BeginSqlTransaction must have run first; SqlConnection is null otherwise.
        /// </summary>
        private SqlCommand GetCommand(CommandType commandType, string commandText, List<SqlParameter> parameterValues)
        {
            SqlCommand command =  SqlConnection.CreateCommand();
            command.CommandType = commandType;
            command.CommandText = commandText;
            command.CommandTimeout = _timeOut;
            // SqlClient refuses to run a command on a connection with a pending local transaction
            // unless the command carries that transaction.
            if(null != _transaction)
                command.Transaction = _transaction;
            this.SetCommandParameter(ref command, parameterValues);
            return command;
        }

        private SqlCommand GetCommand(CommandType commandType, string commandText, params object[] parameterValues)
        {
            SqlCommand command = SqlConnection.CreateCommand();
            command.CommandType = commandType;
            command.CommandText = commandText;
            command.CommandTimeout = _timeOut;
            if (null != _transaction)
                command.Transaction = _transaction;
            if (commandType == CommandType.StoredProcedure)
                this.SetCommandParameter(ref command, parameterValues);
            else
                this.SetCommandParameterT(ref command, parameterValues);
            return command;
        }

        /// <summary>
        /// Binds parameters to DataTable columns instead of values, for the ExecuteDataAdapter
        /// methods that run one procedure per changed row.
        /// </summary>
        private SqlCommand GetCommand(string storedProcName)
        {
            SqlCommand command = SqlConnection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = storedProcName;
            command.CommandTimeout = _timeOut;
            if (null != _transaction)
                command.Transaction = _transaction;
            this.SetCommandParameter(ref command);           
            return command;
        }

        /// <summary>
        /// Builds a SELECT of every column in the DataSet's first table, for SqlCommandBuilder to
        /// read schema from. Example: a table Orders with columns Id and Total gives SELECT Id,
        /// Total FROM Orders. The command gets no connection here; the caller assigns one. A
        /// DataSet with no tables throws at Tables[0].
        /// </summary>
        private SqlCommand GetSelectCommand(DataSet ds)
        {
            try
            {
                StringBuilder commText = new StringBuilder(4000);
                commText.Append("SELECT ");
                string tableName = ds.Tables[0].TableName;
                int count = ds.Tables[tableName].Columns.Count;
                DataColumnCollection columns = ds.Tables[tableName].Columns;
                // Stays false only for the first column, so separators go between names and never
                // before the first.
                bool first = false;

                for (int i = 0; i <= (count - 1); i++)
                {
                    if (first)
                    {
                        commText.Append(", ");
                    }
                    first = true;
                    commText.Append(columns[i].ColumnName);
                }
                commText.Append(" FROM ").Append(tableName);
                SqlCommand command = new SqlCommand();
                command.CommandType = CommandType.Text;
                command.CommandText = commText.ToString();
                command.CommandTimeout = _timeOut;
                if (null != _transaction)
                    command.Transaction = _transaction;
                return command;
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Opens a connection or reuses the transaction's, runs the command and returns the first
        /// column of the first row, or null when there are no rows. The finally step closes the
        /// connection unless a transaction is pending.
        /// </summary>
        private object ExecuteScalar(CommandType commandType, string commandText, List<SqlParameter> parameterValues)
        {
            try
            {
                OpenSqlConnection();
                SqlCommand command = GetCommand(commandType, commandText, parameterValues);
                return command.ExecuteScalar();
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
            finally
            {
                CloseSqlConnection();
            }
        }

        /// <summary>
        /// Returns the row count from SqlCommand.ExecuteNonQuery, which is -1 for statements that
        /// report no affected rows.
        /// </summary>
        private int ExecuteNonQuery(CommandType commandType, string commandText, List<SqlParameter> parameterValues)
        {
            try
            {
                OpenSqlConnection();
                SqlCommand command = GetCommand(commandType, commandText, parameterValues);
                return command.ExecuteNonQuery();
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
            finally
            {
                CloseSqlConnection();
            }
        }

        /// <summary>
        /// Fill adds one table per result set, so a command that returns none leaves a DataSet with
        /// no tables, which Get turns into null.
        /// </summary>
        private DataSet FillDataSet(CommandType commandType, string commandText, List<SqlParameter> parameterValues)
        {
            try
            {
                OpenSqlConnection();
                SqlCommand command = GetCommand(commandType, commandText, parameterValues);
                SqlDataAdapter dataAdapter = new SqlDataAdapter(command);
                DataSet ds = new DataSet();

                dataAdapter.Fill(ds);

                return ds;
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
            finally
            {
                CloseSqlConnection();
            }
        }
  
        /// <summary>
        /// Reads the whole result into the caller's dataTable through DataTable.Load, then returns
        /// the reader. The finally step closes the connection before the caller gets the reader, so
        /// rows are to be taken from dataTable. A null dataTable fills a local table that is never
        /// returned, since the parameter is passed by value.
        /// </summary>
        private IDataReader ExecuteDataReader(CommandType commandType, string commandText, DataTable dataTable, List<SqlParameter> parameterValues)
        {
            try
            {
                OpenSqlConnection();
                SqlCommand command = GetCommand(commandType, commandText, parameterValues);
                IDataReader dataReader = command.ExecuteReader();

                if (dataTable == null)
                    dataTable = new DataTable();

                    dataTable.Load(dataReader);

                return dataReader;
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
            finally
            {
                CloseSqlConnection();
            }
        }
        /// <summary>
        /// Returns a live reader, so there is no finally step: closing here would cut the reader
        /// off. Outside a transaction, CommandBehavior.CloseConnection makes closing the reader
        /// also close the connection. Inside one, Default keeps the connection for the
        /// transaction's later commands.
        /// </summary>
        private IDataReader ExecuteDataReader(CommandType commandType, string commandText, List<SqlParameter> parameterValues)
        {
            try
            {
                OpenSqlConnection();
                SqlCommand command = GetCommand(commandType, commandText, parameterValues);
                IDataReader dataReader = command.ExecuteReader(_transaction == null ? CommandBehavior.CloseConnection : CommandBehavior.Default);

                return dataReader;
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
        }
      
        /// <summary>
        /// Bare-value form of the list ExecuteScalar; GetCommand binds the values by position as
        /// described there.
        /// </summary>
        private object ExecuteScalar(CommandType commandType, string commandText, params object[] parameterValues)
        {
            try
            {
                OpenSqlConnection();
                SqlCommand command = GetCommand(commandType, commandText, parameterValues);
                return command.ExecuteScalar();
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
            finally
            {
                CloseSqlConnection();
            }
        }

        /// <summary>
        /// Bare-value form of ExecuteNonQuery, with the same open, run and close sequence.
        /// </summary>
        private int ExecuteNonQuery(CommandType commandType, string commandText, params object[] parameterValues)
        {
            try
            {
                OpenSqlConnection();
                SqlCommand command = GetCommand(commandType, commandText, parameterValues);
                return command.ExecuteNonQuery();
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
            finally
            {
                CloseSqlConnection();
            }
        }

        /// <summary>
        /// Bare-value form of FillDataSet; Get turns a DataSet with no tables into null.
        /// </summary>
        private DataSet FillDataSet(CommandType commandType, string commandText, params object[] parameterValues)
        {
            try
            {
                OpenSqlConnection();
                SqlCommand command = GetCommand(commandType, commandText, parameterValues);
                SqlDataAdapter dataAdapter = new SqlDataAdapter(command);
                DataSet ds = new DataSet();

                dataAdapter.Fill(ds);

                return ds;
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
            finally
            {
                CloseSqlConnection();
            }
        }

        /// <summary>
        /// Same reading into dataTable as the list overload, with values bound by position.
        /// </summary>
        private IDataReader ExecuteDataReader(CommandType commandType, string commandText, DataTable dataTable, params object[] parameterValues)
        {
            try
            {
                OpenSqlConnection();
                SqlCommand command = GetCommand(commandType, commandText, parameterValues);
                IDataReader dataReader = command.ExecuteReader();

                if (dataTable == null)
                    dataTable = new DataTable();

                dataTable.Load(dataReader);

                return dataReader;
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
            finally
            {
                CloseSqlConnection();
            }
        }
        /// <summary>
        /// The caller owns the returned reader; outside a transaction, closing it is what releases
        /// the connection.
        /// </summary>
        private IDataReader ExecuteDataReader(CommandType commandType, string commandText, params object[] parameterValues)
        {
            try
            {
                OpenSqlConnection();
                SqlCommand command = GetCommand(commandType, commandText, parameterValues);
                IDataReader dataReader = command.ExecuteReader(_transaction == null ? CommandBehavior.CloseConnection : CommandBehavior.Default);

                return dataReader;
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
           
        }

        /// <summary>
        /// Runs SqlDataAdapter.Update over dt with one stored procedure bound to columns. Only the
        /// command for commandEnum is set, so dt should hold only rows in the matching state; with
        /// Insert, for example, a modified or deleted row makes Update throw. Select sets no
        /// command, so Update returns 0 for an unchanged table and throws otherwise.
        /// </summary>
        private int ExecuteDataAdapter(CommandEnum commandEnum, DataTable dt, string storedProcName)
        {
            try
            {
                OpenSqlConnection();
                SqlCommand command = GetCommand(storedProcName);
                SqlDataAdapter dataAdapter = new SqlDataAdapter();
                switch (commandEnum) {
                    case CommandEnum.Insert:
                        dataAdapter.InsertCommand = command;
                        break;
                    case CommandEnum.Delete:
                        dataAdapter.DeleteCommand = command;
                        break;
                     case CommandEnum.Update:
                        dataAdapter.UpdateCommand = command;
                        break;
                }
                // Update returns the number of rows it processed; unchanged rows are skipped.
                return dataAdapter.Update(dt);
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
            finally
            {
                CloseSqlConnection();
            }
        }
         /// <summary>
         /// Writes back every added, modified and deleted row of the DataSet's first table.
         /// SqlCommandBuilder reads the table's schema through the generated SELECT to produce
         /// INSERT, UPDATE and DELETE. The database table needs a primary or unique key, or
         /// building the update and delete commands throws.
         /// </summary>
         private int ExecuteDataAdapter(DataSet ds)
        {
            try
            {
                OpenSqlConnection();
                SqlCommand command = GetSelectCommand(ds);                       
                SqlDataAdapter dataAdapter = new SqlDataAdapter();
                dataAdapter.SelectCommand = command;
                // GetSelectCommand leaves the SELECT without a connection, and the builder needs
                // one to read the schema.
                dataAdapter.SelectCommand.Connection = SqlConnection;

                SqlCommandBuilder commandBuilder = new SqlCommandBuilder(dataAdapter);
                // Call the GetUpdateCommand method to generate the Update command.
                dataAdapter.UpdateCommand = commandBuilder.GetUpdateCommand(true); 
                // Passing true makes the generated parameters take column names instead of
                // positional names.
                dataAdapter.InsertCommand = commandBuilder.GetInsertCommand(true); 
                dataAdapter.DeleteCommand = commandBuilder.GetDeleteCommand(true); 
                // The source table name matches the name the SELECT was built from, so the default
                // table mapping finds the DataSet table.
                return dataAdapter.Update(ds, ds.Tables[0].TableName);
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
            finally
            {
                CloseSqlConnection();
            }
        }
        
        /// <summary>
        /// Starts a transaction on first use if none is pending, then runs inside it. There is no
        /// finally step, so the connection and transaction stay open after the call returns or
        /// throws; the caller ends them with CommitTransaction or RollbackTransaction.
        /// </summary>
        private object ExecuteScalarTransaction(CommandType commandType, string commandText, List<SqlParameter> parameterValues)
        {
            try
            {
                if(_transaction == null)
                    BeginSqlTransaction();

                SqlCommand command = GetCommand(commandType, commandText, parameterValues);

                return command.ExecuteScalar();
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
        }

        /// <summary>
        /// Like ExecuteScalarTransaction, it leaves the transaction pending, so the row count
        /// covers work that is not yet committed.
        /// </summary>
        private int ExecuteNonQueryTransaction(CommandType commandType, string commandText, List<SqlParameter> parameterValues)
        {
            try
            {
                if (_transaction == null)
                    BeginSqlTransaction();

                SqlCommand command = GetCommand(commandType, commandText, parameterValues);

                return command.ExecuteNonQuery();
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
        }

        /// <summary>
        /// Loads rows into dataTable inside the transaction, and the connection stays open. A null
        /// dataTable behaves as in ExecuteDataReader.
        /// </summary>
        private IDataReader ExecuteDataReaderTransaction(CommandType commandType, string commandText, DataTable dataTable, List<SqlParameter> parameterValues)
        {
            try
            {
                if (_transaction == null)
                    BeginSqlTransaction();

                SqlCommand command = GetCommand(commandType, commandText, parameterValues);
                IDataReader dataReader = command.ExecuteReader();

                if (dataTable == null)
                    dataTable = new DataTable();

                dataTable.Load(dataReader);

                return dataReader;
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
        }
        /// <summary>
        /// Uses default reader behavior, so closing the reader leaves the transaction's connection
        /// open. The reader must be closed before the next command on this connection, since
        /// SqlClient allows one open reader per connection unless the connection string enables
        /// multiple active result sets.
        /// </summary>
        private IDataReader ExecuteDataReaderTransaction(CommandType commandType, string commandText, List<SqlParameter> parameterValues)
        {
            try
            {
                if (_transaction == null)
                    BeginSqlTransaction();

                SqlCommand command = GetCommand(commandType, commandText, parameterValues);
                IDataReader dataReader = command.ExecuteReader();

                return dataReader;
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
        }

        /// <summary>
        /// Fills a DataSet inside the pending or newly started transaction; GetTransaction turns a
        /// result with no tables into null.
        /// </summary>
        private DataSet FillDataSetTransaction(CommandType commandType, string commandText, List<SqlParameter> parameterValues)
        {
            try
            {
                if (_transaction == null)
                    BeginSqlTransaction();
                
                SqlCommand command = GetCommand(commandType, commandText, parameterValues);
                SqlDataAdapter dataAdapter = new SqlDataAdapter(command);
                DataSet ds = new DataSet();

                dataAdapter.Fill(ds);

                return ds;
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
        }
        
        /// <summary>
        /// Bare-value form of ExecuteScalarTransaction; the transaction stays pending after it
        /// returns.
        /// </summary>
        private object ExecuteScalarTransaction(CommandType commandType, string commandText, params object[] parameterValues)
        {
            try
            {
                if (_transaction == null)
                    BeginSqlTransaction();

                SqlCommand command = GetCommand(commandType, commandText, parameterValues);

                return command.ExecuteScalar();
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
        }

        /// <summary>
        /// Bare-value form of ExecuteNonQueryTransaction.
        /// </summary>
        private int ExecuteNonQueryTransaction(CommandType commandType, string commandText, params object[] parameterValues)
        {
            try
            {
                if (_transaction == null)
                    BeginSqlTransaction();

                SqlCommand command = GetCommand(commandType, commandText, parameterValues);

                return command.ExecuteNonQuery();
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
        }

        /// <summary>
        /// Bare-value form of the transactional load into dataTable.
        /// </summary>
        private IDataReader ExecuteDataReaderTransaction(CommandType commandType, string commandText, DataTable dataTable, params object[] parameterValues)
        {
            try
            {
                if (_transaction == null)
                    BeginSqlTransaction();

                SqlCommand command = GetCommand(commandType, commandText, parameterValues);
                IDataReader dataReader = command.ExecuteReader();

                if (dataTable == null)
                    dataTable = new DataTable();

                dataTable.Load(dataReader);

                return dataReader;
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
        }
        /// <summary>
        /// Bare-value form of the transactional live reader; the same one-open-reader rule applies.
        /// </summary>
        private IDataReader ExecuteDataReaderTransaction(CommandType commandType, string commandText, params object[] parameterValues)
        {
            try
            {
                if (_transaction == null)
                    BeginSqlTransaction();

                SqlCommand command = GetCommand(commandType, commandText, parameterValues);
                IDataReader dataReader = command.ExecuteReader();

                return dataReader;
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
        }

        /// <summary>
        /// Bare-value form of FillDataSetTransaction.
        /// </summary>
        private DataSet FillDataSetTransaction(CommandType commandType, string commandText, params object[] parameterValues)
        {
            try
            {
                if (_transaction == null)
                    BeginSqlTransaction();
                
                SqlCommand command = GetCommand(commandType, commandText, parameterValues);
                SqlDataAdapter dataAdapter = new SqlDataAdapter(command);
                DataSet ds = new DataSet();

                dataAdapter.Fill(ds);

                return ds;
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
        }

        /// <summary>
        /// Transactional form of ExecuteDataAdapter. GetCommand runs after BeginSqlTransaction, so
        /// the procedure command carries the transaction both for deriving parameters and for each
        /// row's call.
        /// </summary>
        private int ExecuteDataAdapterTransaction(CommandEnum commandEnum, DataTable dt, string storedProcName)
        {
            try
            {
                if (_transaction == null)
                    BeginSqlTransaction();

                SqlCommand command = GetCommand(storedProcName);
                SqlDataAdapter dataAdapter = new SqlDataAdapter();
                switch (commandEnum)
                {
                    case CommandEnum.Insert:
                        dataAdapter.InsertCommand = command;
                        break;
                    case CommandEnum.Delete:
                        dataAdapter.DeleteCommand = command;
                        break;
                    case CommandEnum.Update:
                        dataAdapter.UpdateCommand = command;
                        break;
                }
                return dataAdapter.Update(dt);


            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
        }
        /// <summary>
        /// Transactional form of ExecuteDataAdapter(DataSet). GetSelectCommand attaches the pending
        /// transaction to the SELECT the builder reads schema through.
        /// </summary>
        private int ExecuteDataAdapterTransaction(DataSet ds)
        {
            try
            {
                if (_transaction == null)
                    BeginSqlTransaction();

                SqlCommand command = GetSelectCommand(ds);
                SqlDataAdapter dataAdapter = new SqlDataAdapter();
                dataAdapter.SelectCommand = command;
                dataAdapter.SelectCommand.Connection = SqlConnection;

                SqlCommandBuilder commandBuilder =new SqlCommandBuilder(dataAdapter);
                // Call the GetUpdateCommand method to generate the Update command.
                dataAdapter.UpdateCommand = commandBuilder.GetUpdateCommand(true);
                dataAdapter.InsertCommand = commandBuilder.GetInsertCommand(true);
                dataAdapter.DeleteCommand = commandBuilder.GetDeleteCommand(true);
                return dataAdapter.Update(ds,ds.Tables[0].TableName);
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (Exception genericEx)
            {
                throw genericEx;
            }
        }

        /// <summary>
        /// Converts a scalar result to T with fixed fallbacks. Null input gives default(T) for
        /// every T. DBNull gives 0 for int and double, false for bool, 1900-01-01 for DateTime and
        /// an empty string for string, because DBNull.ToString() is empty; any other T keeps
        /// default(T). Example: GetObject&lt;bool&gt;("ON") lowers to "on" and returns true.
        /// </summary>
        private T GetObject<T>(object obj)
        {
            object returnValue = default(T);
            try
            {
                if (obj != null)
                {
                    if (typeof(T) == typeof(string))
                    {
                        returnValue = obj.ToString();
                    }
                    else if (typeof(T) == typeof(Int32))
                    {
                        returnValue = obj is DBNull ? 0 : Convert.ToInt32(obj);
                    }
                    else if (typeof(T) == typeof(double))
                    {
                        returnValue = obj is DBNull ? 0d : Convert.ToDouble(obj);
                    }
                    else if (typeof(T) == typeof(bool))
                    {
                        // Only on, true and 1, in any letter case, count as true; every other
                        // text, including yes, gives false.
                        if (obj.ToString().ToLower() == "on" || obj.ToString().ToLower() == "true" || obj.ToString().ToLower() == "1")
                            returnValue = true;
                        else
                            returnValue = false;
                    }
                    else if (typeof(T) == typeof(DateTime))
                    {
                        // Empty text, which includes DBNull, maps to 1900-01-01 instead of
                        // reaching Convert.ToDateTime, which throws FormatException on an empty
                        // string.
                        returnValue = obj.ToString() == "" ? new DateTime(1900, 1, 1)  : Convert.ToDateTime(obj);
                    }
                    else if (!(obj is DBNull))
                    {
                        // Convert.ChangeType cannot target Nullable<T>, so nullable types convert
                        // to their underlying type. Example: T of int? with 5L converts to int 5,
                        // which then unboxes to int? at the return.
                        returnValue = Convert.ChangeType(obj, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
                    }
                }
            }                                    
            catch (Exception genericEx)
            {
                throw genericEx;
            }
            return (T)returnValue;
        }

        /// <summary>
        /// Joins values into comma-separated quoted literals, with an N prefix for strings.
        /// Example: ("abc", 5) gives N'abc','5'. GetType is called on each element, so elements
        /// must not be null.
        /// </summary>
        private string ParseParameters(object[] parameters)
        {
            string parsedParameter = string.Empty;
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].GetType() == typeof(string))
                {
                    parsedParameter += (i== 0 ? string.Empty : ",") + "N'" + parameters[i] + "'";
                }
                else
                {
                    parsedParameter += (i == 0 ? string.Empty : ",") + "'" + parameters[i] + "'";
                }
            }
            return parsedParameter;
        }
        private string[] ParseParameters(SqlCommand command)
        {
            string[] parameterNames = Regex.Replace(command.CommandText, "'[^']*'", " ").Split('@');
            parameterNames = parameterNames.Where(( w, i) => i != 0).ToArray();
            for (int i = 0; i < parameterNames.Length; i++)
            {
                // The pattern takes letters, digits and underscores up to the first other
                // character, so both @id) and @id, give id.
                parameterNames[i] = Regex.Match(parameterNames[i], @"^\w*").Value;
            }
            // Distinct keeps first-appearance order, which is the order SetCommandParameterT
            // matches values in.
            parameterNames = parameterNames.Distinct().ToArray();
            return parameterNames;
        }

        #region Transactions
        /// <summary>
        /// Execute a stored procedure using a scalar value object
        /// </summary>
        /// <param name="storedProcName">stored Procedure Name</param>
        /// <param name="parameterValues">The parameters that the stored procedure needs</param>
        /// <returns></returns>
        public object GetScalar(CommandType commandType, string commandText, List<SqlParameter> parameterValues)
        {
            // Works for any command type, not only stored procedures; outside a transaction the
            // connection is opened and closed within the call.
            return this.ExecuteScalar(commandType, commandText, parameterValues);
        }

        /// <summary>
        /// A missing row (null) and a NULL value (DBNull) both come back through GetObject, so for
        /// T of int either one becomes 0.
        /// </summary>
        public T GetScalar<T>(CommandType commandType, string commandText, List<SqlParameter> parameterValues)
        {
            object value =  this.ExecuteScalar(commandType, commandText, parameterValues);
            return this.GetObject<T>(value);
        }
        /// <summary>
        /// Execute a stored procedure using a DataSet object
        /// </summary>
        /// <param name="storedProcName">stored Procedure Name</param>
        /// <param name="parameterValues">The parameters that the stored procedure needs</param>
        /// <returns></returns>
        public DataSet Get(CommandType commandType, string commandText, List<SqlParameter> parameterValues)
        {
            // A command that returns no result set yields a DataSet without tables, and the caller
            // gets null instead of an empty DataSet.
            DataSet ds = this.FillDataSet(commandType, commandText, parameterValues);
            if (ds != null && ds.Tables.Count == 0){
                ds =  null;}
            return ds;
        }
        /// <summary>
        /// Execute a stored procedure using a DataReader object
        /// </summary>
        /// <param name="storedProcName">stored Procedure Name</param>
        /// <param name="parameterValues">The parameters that the stored procedure needs</param>
        /// <returns></returns>
        public IDataReader GetReader(CommandType commandType, string commandText, List<SqlParameter> parameterValues)
        {
            // The caller owns the returned reader and must close it; when no transaction is
            // pending, closing it also closes the connection.
            return this.ExecuteDataReader(commandType, commandText, parameterValues);
        }
        /// <summary>
        /// Execute a stored procedure using a DataReader object and also fill a DataTable object
        /// </summary>
        /// <param name="storedProcName">stored Procedure Name</param>
        /// <param name="dataTable">Instantiated DataTable object that will be filled</param>
        /// <param name="parameterValues">The parameters that the stored procedure needs</param>
        /// <returns></returns>
        public IDataReader Get(CommandType commandType,  string commandText, DataTable dataTable, List<SqlParameter> parameterValues)
        {
            return this.ExecuteDataReader(commandType, commandText, dataTable, parameterValues);
        }

        /// <summary>
        /// Update the DB, Insert, Delete, Update
        /// </summary>
        /// <param name="storedProcName">Stored Proc Name</param>
        /// <param name="parameterValues">Array of values for the parameters used</param>
        /// <returns>int</returns>
        public int Set(CommandType commandType, string commandText, List<SqlParameter> parameterValues)
        {
            // Returns the count from ExecuteNonQuery; inside a pending transaction the change is
            // not committed by this call.
            return this.ExecuteNonQuery(commandType, commandText, parameterValues);
        }

        /// <summary>
        /// Execute a stored procedure using a scalar value object
        /// </summary>
        /// <param name="storedProcName">stored Procedure Name</param>
        /// <param name="parameterValues">The parameters that the stored procedure needs</param>
        /// <returns></returns>
        public object GetScalar(CommandType commandType, string commandText, params object[] parameterValues)
        {
            return this.ExecuteScalar(commandType, commandText,  parameterValues);
        }

        public T GetScalar<T>(CommandType commandType, string commandText, params object[] parameterValues )
        {
            // Same GetObject conversion as the list overload, with values bound by position.
            object value =  this.ExecuteScalar(commandType, commandText,  parameterValues);
            return this.GetObject<T>(value);
        }

        /// <summary>
        /// Execute a stored procedure using a DataSet object
        /// </summary>
        /// <param name="storedProcName">stored Procedure Name</param>
        /// <param name="parameterValues">The parameters that the stored procedure needs</param>
        /// <returns></returns>
        public DataSet Get(CommandType commandType, string commandText, params object[] parameterValues)
        {
            // Same null-for-no-tables rule as the list overload.
            DataSet ds = this.FillDataSet(commandType,commandText, parameterValues);
            if (ds != null && ds.Tables.Count == 0)
            {
                ds = null;
            }
            return ds;
        }
        /// <summary>
        /// Execute a stored procedure using a DataReader object and also fill a DataTable object
        /// </summary>
        /// <param name="storedProcName">stored Procedure Name</param>
        /// <param name="dataTable">Instantiated DataTable object that will be filled</param>
        /// <param name="parameterValues">The parameters that the stored procedure needs</param>
        /// <returns></returns>
        public IDataReader Get(CommandType commandType, string commandText, DataTable dataTable, params object[] parameterValues)
        {
            // The rows arrive in dataTable; the returned reader's connection has been closed by
            // the time this returns.
            return this.ExecuteDataReader(commandType, commandText,dataTable, parameterValues);
        }
        /// <summary>
        /// Execute a stored procedure using a DataReader object
        /// </summary>
        /// <param name="storedProcName">stored Procedure Name</param>
        /// <param name="parameterValues">The parameters that the stored procedure needs</param>
        /// <returns></returns>
        public IDataReader GetReader(CommandType commandType, string commandText, params object[] parameterValues)
        {
            // Values are bound by position, and the same reader ownership rule as the list
            // overload applies.
            return this.ExecuteDataReader(commandType, commandText, parameterValues);
        }
        /// <summary>
        /// Update the DB, Insert, Delete, Update
        /// </summary>
        /// <param name="storedProcName">Stored Proc Name</param>
        /// <param name="parameterValues">Array of values for the parameters used</param>
        /// <returns>int</returns>
        public int Set(CommandType commandType, string commandText, params object[] parameterValues)
        {
            // With a stored procedure, values must follow the procedure's declared parameter
            // order; with text, they follow the first-appearance order of the @names.
            return this.ExecuteNonQuery(commandType, commandText,parameterValues);
        }
        /// <summary>
        /// Update the DB, Insert, Delete, Update using sql text, with DataTable, and binding
        /// </summary>
        /// <param name="storedProcName">Stored Proc Name</param>
        /// <param name="parameterValues">Array of values for the parameters used</param>
        /// <returns>int</returns>
        public int Set(CommandEnum commandEnum, DataTable dt, string storedProcName)
        {
            // commandEnum chooses which adapter command the procedure fills, so dt should hold
            // only rows in the matching state.
            return this.ExecuteDataAdapter(commandEnum, dt, storedProcName);
        }
        /// <summary>
        /// Saves the first table's changes with SQL generated from its columns.
        /// </summary>
        public int Set(DataSet ds)
        {
            return this.ExecuteDataAdapter(ds);
        }

        /// <summary>
        /// Execute a stored procedure using a scalar value object and transaction
        /// </summary>
        /// <param name="storedProcName">stored Procedure Name</param>
        /// <param name="parameterValues">The parameters that the stored procedure needs</param>
        /// <returns></returns>
        public object GetScalarTransaction(CommandType commandType, string commandText, List<SqlParameter> parameterValues)
        {
            // Starts a transaction if none is pending; it stays open after this returns.
            return this.ExecuteScalarTransaction(commandType, commandText, parameterValues);
        }

        public T GetScalarTransaction<T>(CommandType commandType, string commandText, List<SqlParameter> parameterValues)
        {
            object value = this.ExecuteScalarTransaction(commandType, commandText, parameterValues);
            // Converted by GetObject, so for T of int a missing row and a NULL value both become
            // 0.
            return this.GetObject<T>(value);
        }

        /// <summary>
        /// Execute a stored procedure using a DataReader object
        /// </summary>
        /// <param name="storedProcName">stored Procedure Name</param>
        /// <param name="parameterValues">The parameters that the stored procedure needs</param>
        /// <returns></returns>
        public IDataReader GetReaderTransaction(CommandType commandType, string commandText, List<SqlParameter> parameterValues)
        {
            // The transaction's connection stays open, so this reader must be closed before the
            // next transactional command.
            return this.ExecuteDataReaderTransaction(commandType,commandText, parameterValues);
        }

        /// <summary>
        /// Execute a stored procedure using a DataReader object and also fill a DataTable object
        /// </summary>
        /// <param name="storedProcName">stored Procedure Name</param>
        /// <param name="dataTable">Instantiated DataTable object that will be filled</param>
        /// <param name="parameterValues">The parameters that the stored procedure needs</param>
        /// <returns></returns>
        public IDataReader GetTransaction(CommandType commandType, string commandText, DataTable dataTable, List<SqlParameter> parameterValues)
        {
            // Fills dataTable inside the transaction and leaves the connection open.
            return this.ExecuteDataReaderTransaction(commandType,commandText, dataTable, parameterValues);
        }

        /// <summary>
        /// Update the DB, Insert, Delete, Update
        /// </summary>
        /// <param name="storedProcName">Stored Proc Name</param>
        /// <param name="parameterValues">Array of values for the parameters used</param>
        /// <returns>int</returns>
        public int SetTransaction(CommandType commandType, string commandText, List<SqlParameter> parameterValues)
        {
            // The change stays uncommitted until CommitTransaction.
            return this.ExecuteNonQueryTransaction(commandType, commandText, parameterValues);
        }
        /// <summary>
        /// Execute a stored procedure using a scalar value object
        /// </summary>
        /// <param name="storedProcName">stored Procedure Name</param>
        /// <param name="parameterValues">The parameters that the stored procedure needs</param>
        /// <returns></returns>
        public object GetScalarTransaction(CommandType commandType, string commandText, params object[] parameterValues)
        {
            return this.ExecuteScalarTransaction(commandType, commandText, parameterValues);
        }

        public T GetScalarTransaction<T>(CommandType commandType, string commandText, params object[] parameterValues)
        {
            object value = this.ExecuteScalarTransaction(commandType, commandText, parameterValues);
            return this.GetObject<T>(value);
        }

        /// <summary>
        /// Execute a stored procedure using a DataSet object
        /// </summary>
        /// <param name="storedProcName">stored Procedure Name</param>
        /// <param name="parameterValues">The parameters that the stored procedure needs</param>
        /// <returns></returns>
        public DataSet GetTransaction(CommandType commandType, string commandText, params object[] parameterValues)
        {
            // Same null-for-no-tables rule as Get, inside the transaction.
            DataSet ds = this.FillDataSetTransaction(commandType, commandText, parameterValues);
            if (ds != null && ds.Tables.Count == 0)
            {
                ds = null;
            }
            return ds;
        }
        /// <summary>
        /// Execute a stored procedure using a DataReader object and also fill a DataTable object
        /// </summary>
        /// <param name="storedProcName">stored Procedure Name</param>
        /// <param name="dataTable">Instantiated DataTable object that will be filled</param>
        /// <param name="parameterValues">The parameters that the stored procedure needs</param>
        /// <returns></returns>
        public IDataReader GetTransaction(CommandType commandType, string commandText, DataTable dataTable, params object[] parameterValues)
        {
            return this.ExecuteDataReaderTransaction(commandType, commandText, dataTable, parameterValues);
        }
        /// <summary>
        /// Execute a stored procedure using a DataReader object
        /// </summary>
        /// <param name="storedProcName">stored Procedure Name</param>
        /// <param name="parameterValues">The parameters that the stored procedure needs</param>
        /// <returns></returns>
        public IDataReader GetReaderTransaction(CommandType commandType, string commandText, params object[] parameterValues)
        {
            return this.ExecuteDataReaderTransaction(commandType, commandText, parameterValues);
        }
        /// <summary>
        /// Update the DB, Insert, Delete, Update
        /// </summary>
        /// <param name="storedProcName">Stored Proc Name</param>
        /// <param name="parameterValues">Array of values for the parameters used</param>
        /// <returns>int</returns>
        public int SetTransaction(CommandType commandType, string commandText, params object[] parameterValues)
        {
            return this.ExecuteNonQueryTransaction(commandType, commandText, parameterValues);
        }

        /// <summary>
        /// Update the DB, Insert, Delete, Update using DataTable, and binding
        /// </summary>
        /// <param name="storedProcName">Stored Proc Name</param>
        /// <param name="parameterValues">Array of values for the parameters used</param>
        /// <returns>int</returns>
        public int SetTransaction(CommandEnum commandEnum, DataTable dt, string storedProcName)
        {
            // Same row-state rule as Set with a CommandEnum, inside the transaction.
            return this.ExecuteDataAdapterTransaction(commandEnum, dt, storedProcName);
        }
        /// <summary>
        /// Update the DB, Insert, Delete, Update using DataTable, and binding
        /// </summary>
        /// <param name="storedProcName">Stored Proc Name</param>
        /// <param name="parameterValues">Array of values for the parameters used</param>
        /// <returns>int</returns>
        public int SetTransaction(DataSet ds)
        {
            // Saves the first table's changes inside the transaction.
            return this.ExecuteDataAdapterTransaction(ds);
        }

        /// <summary>
        /// Starts one transaction for this instance. A call while one is pending does nothing, so
        /// transactions do not nest, and one Commit or Rollback ends all the work since the first
        /// Begin.
        /// </summary>
        public void BeginTransaction()
        {
            if (_transaction == null)
                this.BeginSqlTransaction();
        }
        /// <summary>
        /// Commits and releases the connection; with no pending transaction the call does nothing.
        /// </summary>
        public void CommitTransaction()
        {
            try
            {
                if (_transaction != null)
                {
                    _transaction.Commit();
                    // Cleared before CloseSqlConnection, because that method does nothing while a
                    // transaction is set.
                    _transaction = null;
                    CloseSqlConnection();
                }
            }
            catch (Exception ex)
            {
                // If Commit throws, the transaction is rolled back, cleared and its connection
                // closed before the exception is rethrown.
                if (_transaction != null)
                {
                    _transaction.Rollback();
                    _transaction = null;
                }
                CloseSqlConnection();
                throw ex;
            }
        }
        /// <summary>
        /// Rolls back any pending transaction and closes the connection. With no transaction it
        /// still closes a connection left open, such as one under a reader from GetReader, which
        /// ends that reader.
        /// </summary>
        public void RollbackTransaction()
        {
            try
            {
                if (_transaction != null)
                {
                    _transaction.Rollback();
                    _transaction = null;
                }
                CloseSqlConnection();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
