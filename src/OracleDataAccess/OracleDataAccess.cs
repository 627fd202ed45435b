/*
 * Wraps System.Data.OracleClient to run text commands and stored procedures, and to write DataSet
 * and DataTable changes back through data adapters. Each public method forwards to a private
 * Execute or Fill routine. That routine opens a fresh connection into the shared _oracleConnection
 * field, builds a command through a GetCommand overload, runs it, and in most cases closes the
 * connection in a finally block. Parameters arrive either as ready OracleParameter lists or as
 * bare values. Bare values are bound by names parsed from the SQL text, or, for stored procedures,
 * by position after the procedure's parameters are derived from the server. Because every
 * operation reuses and replaces that one connection field, operations on one instance must not
 * overlap, and a returned reader keeps the connection until the caller closes it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.OracleClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using EM.DataAccess.Enums;

namespace EM.DataAccess.OracleDataAccess
{
    /// <summary>
    /// Oracle数据库访问类
    /// </summary>
    public class OracleDataAccess
    {
        #region 变量
        /// <summary>
        /// Oracle数据库连接对象，使用前请先执行OpenOracleConnection()方法
        /// </summary>
        private OracleConnection _oracleConnection;

        /// <summary>
        /// 连接字符串
        /// </summary>
        private string _connectionString = string.Empty;
        /// <summary>
        /// Command timeout in seconds, copied into each command as it is built; it is 30 unless
        /// Timeout is set before the call.
        /// </summary>
        private int _timeOut = 30;
        #endregion

        #region 公用属性
        /// <summary>
        /// 你的自身指定数据访问的类
        /// </summary>
        /// <param name="dataSource">Data Source...........</param>
        public OracleDataAccess(string dataSource)
        {
            // The argument is used verbatim as the full Oracle connection string and is handed
            // straight to each new OracleConnection.
            _connectionString = dataSource;
        }

        /// <summary>
        /// 数据访问方法，使用配置文件中ConnectionStrings的Default
        /// </summary>
        public OracleDataAccess()
        {
            // Reads the connection string named Default from the application configuration; if
            // that entry is absent the indexer returns null and this line throws
            // NullReferenceException.
            _connectionString = ConfigurationManager.ConnectionStrings["Default"].ConnectionString;
        }

        /// <summary>
        /// 语句执行超时时间,默认30,若不设置请在调用函数之前加上
        /// </summary>
        public int Timeout
        {
            get { return _timeOut; }
            // Takes effect only for commands built after it is set, because GetCommand and
            // GetSelectCommand copy the value when they create a command.
            set { _timeOut = value; }
        }

        /// <summary>
        /// Oracle连接字符串
        /// </summary>
        public string ConnectionString
        {
            get { return _connectionString; }
        }

        /// <summary>
        /// OracleConnection
        /// </summary>
        public OracleConnection OracleConnection
        {
            // Exposes the shared connection field, which is null until the first operation and is
            // replaced when each operation opens.
            get { return _oracleConnection; }
        }
        #endregion

        #region 内部方法
        #region 打开Database连接
        /// <summary>
        /// 打开Database连接
        /// </summary>
        private void OpenOracleConnection()
        {
            // A connection that is not closed is closed and dropped, so each operation starts on a
            // new connection; a reader returned earlier by this instance loses its connection at
            // this point.
            if (_oracleConnection != null && _oracleConnection.State != ConnectionState.Closed)
            {
                _oracleConnection.Close();
                _oracleConnection = null;
            }
            _oracleConnection = new OracleConnection(_connectionString);
            _oracleConnection.Open();
        }
        #endregion

        #region 关闭Database连接
        /// <summary>
        /// 关闭Database连接
        /// </summary>
        private void CloseOracleConnection()
        {
            // Checking the state first means a second call, or a call after a failed open, does
            // nothing.
            if (_oracleConnection != null && _oracleConnection.State != ConnectionState.Closed)
            {
                _oracleConnection.Close();
                _oracleConnection = null;
            }
        }
        #endregion

        #region		设置查询参数	SetCommandParameterT		当输入多个参数时，用该方法SetCommandParameterT(ref oracleCommand,参数1，参数2，参数3，参数4)
        /// <summary>
        /// 设置查询参数
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameterValues"></param>
        private void SetCommandParameterT(ref OracleCommand command, params object[] parameterValues)
        {
            // With no values nothing is bound, and the command runs as written.
            if (parameterValues == null || parameterValues.Length <= 0) return;
            else
            {
                // Names come from the :name placeholders in order of first appearance, and values
                // are matched to them by position; a name used twice in the SQL takes one value.
                string[] parameterNames = ParseParameters(command);
                for (int i = 0; i < parameterValues.Length; i++)
                {
                    // The parsed names carry no leading colon.
                    command.Parameters.AddWithValue(parameterNames[i], parameterValues[i]);
                }
            }
        }
        #endregion

        #region 设置参数
        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameterValues"></param>
        private void SetCommandParameter(ref OracleCommand command, params object[] parameterValues)
        {
            if (parameterValues == null || parameterValues.Length <= 0) return;
            else
            {
                // DeriveParameters asks the server for the procedure's parameter list, so the
                // connection must already be open. Values are then assigned by index in the
                // procedure's declared order, so the caller must pass them in that order and pass
                // no more than the procedure has.
                OracleCommandBuilder.DeriveParameters(command);
                for (int i = 0; i < parameterValues.Length; i++)
                {
                    command.Parameters[i].Value = parameterValues[i];
                }
            }
        }
        #endregion

        #region 设置参数
        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="command"></param>
        /// <param name="parameterValues"></param>
        private void SetCommandParameter(ref OracleCommand command, List<OracleParameter> parameterValues)
        {
            // A null or empty list adds nothing.
            if (parameterValues == null || parameterValues.Count <= 0) return;
            else
            {
                foreach (OracleParameter op in parameterValues)
                {
                    // The caller's parameter objects are added as they are, not copied, so any
                    // output values land in the caller's objects.
                    command.Parameters.Add(op);
                }
            }
        }
        #endregion

        #region 设置参数
        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="command"></param>
        private void SetCommandParameter(ref OracleCommand command)
        {
            // Derives the procedure's parameters from the server, which needs the open connection,
            // so OpenOracleConnection must run first.
            OracleCommandBuilder.DeriveParameters(command);
            foreach (OracleParameter op in command.Parameters)
            {
                // SourceColumn becomes the parameter name minus its first two characters, so a
                // parameter P_NAME reads the DataTable column NAME when an adapter runs the
                // command. A name shorter than two characters makes Substring throw.
                op.SourceColumn = op.ParameterName.Substring(2, op.ParameterName.Length - 2);
            }
        }
        #endregion

        #region 设置查询指令
        /// <summary>
        /// 设置查询指令
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        private OracleCommand GetCommand(CommandType commandType, string commandText, List<OracleParameter> parameterValues)
        {
            // Creates the command on the connection opened by the caller; if OpenOracleConnection
            // has not run, OracleConnection is null and this throws.
            OracleCommand command = OracleConnection.CreateCommand();
            command.CommandType = commandType;
            command.CommandText = commandText;
            command.CommandTimeout = _timeOut;
            SetCommandParameter(ref command, parameterValues);

            return command;
        }
        #endregion

        #region 设置语句
        /// <summary>
        /// 设置语句
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        private OracleCommand GetCommand(CommandType commandType, string commandText, params object[] parameterValues)
        {
            OracleCommand command = OracleConnection.CreateCommand();
            command.CommandType = commandType;
            command.CommandText = commandText;
            command.CommandTimeout = _timeOut;

            // Stored procedures bind values by position after their parameters are derived; every
            // other command type binds them to the :name placeholders found in the text.
            if (commandType == CommandType.StoredProcedure)
                SetCommandParameter(ref command, parameterValues);
            else
                SetCommandParameterT(ref command, parameterValues);

            return command;
        }
        #endregion

        #region GetCommand

        /// <summary>
        /// 取得执行过程或语句
        /// </summary>
        /// <param name="storedProcName"></param>
        /// <returns></returns>
        private OracleCommand GetCommand(string storedProcName)
        {
            // Used for data-adapter updates: no values are bound here, because the adapter fills
            // each parameter from the row column named in its SourceColumn.
            OracleCommand command = OracleConnection.CreateCommand();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = storedProcName;
            command.CommandTimeout = _timeOut;
            SetCommandParameter(ref command);
            return command;
        }

        #endregion

        #region 取得DataSet的Select指令
        /// <summary>
        /// 取得DataSet的Select指令
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        private OracleCommand GetSelectCommand(DataSet ds)
        {
            try
            {
                // Builds SELECT col1, col2 FROM table from the first table's name and columns; for
                // a table EMP with columns ID and NAME the text is SELECT ID, NAME FROM EMP.
                StringBuilder commText = new StringBuilder(4000);

                commText.Append("SELECT ");
                string tableName = ds.Tables[0].TableName;   //所有资料放在同一个Table
                int colCount = ds.Tables[tableName].Columns.Count;
                DataColumnCollection cols = ds.Tables[tableName].Columns;

                // FirstTime turns true after the first column, so a comma comes before every
                // column except the first.
                bool FirstTime = false;
                for (int i = 0; i <= colCount - 1; i++)
                {

                    if (FirstTime)
                    {
                        commText.Append(", ");
                    }
                    FirstTime = true;
                    commText.Append(cols[i].ColumnName);
                }

                commText.Append(" FROM ").Append(tableName);

                // The command is given no connection here; ExecuteDataAdapter attaches one before
                // passing it to the command builder.
                OracleCommand comm = new OracleCommand();
                comm.CommandType = System.Data.CommandType.Text;
                comm.CommandText = commText.ToString();
                comm.CommandTimeout = _timeOut;
                return comm;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
        #endregion

        #region 私有功能
        #region 执行无反回DataSet的Sql语句
        /// <summary>
        /// 执行无反回DataSet的Sql语句
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        private object ExecuteScalar(CommandType commandType, string commandText, List<OracleParameter> parameterValues)
        {
            try
            {
                // The open must come before GetCommand, which creates the command on that
                // connection and may query the server to derive parameters.
                OpenOracleConnection();
                OracleCommand command = GetCommand(commandType, commandText, parameterValues);
                // ExecuteScalar returns the first column of the first row, or null when there are
                // no rows.
                return command.ExecuteScalar();
            }
            catch (OracleException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Closes the connection whether the command succeeded or threw.
                CloseOracleConnection();
            }
        }
        #endregion

        #region 执行Oracle数据库的操作
        /// <summary>
        /// 执行Oracle数据库的操作
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        private int ExecuteNonQuery(CommandType commandType, string commandText, List<OracleParameter> parameterValues)
        {
            try
            {
                OpenOracleConnection();
                OracleCommand command = GetCommand(commandType, commandText, parameterValues);
                // Returns the number of rows affected as reported by the provider.
                return command.ExecuteNonQuery();
            }
            catch (OracleException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseOracleConnection();
            }
        }
        #endregion

        #region 传回DataSet
        /// <summary>
        /// 传回DataSet
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        private DataSet FillDataSet(CommandType commandType, string commandText, List<OracleParameter> parameterValues)
        {
            try
            {
                OpenOracleConnection();
                OracleCommand command = GetCommand(commandType, commandText, parameterValues);
                // The adapter fills one DataTable per result set, named Table, Table1 and so on,
                // and leaves an already open connection open, so the finally block still closes
                // it.
                OracleDataAdapter da = new OracleDataAdapter(command);
                DataSet ds = new DataSet();
                da.Fill(ds);
                return ds;
            }
            catch (OracleException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseOracleConnection();
            }
        }
        #endregion

        #region 产生IDataReader
        /// <summary>
        /// 产生IDataReader
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="dataTable"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        private IDataReader ExecuteDataReader(CommandType commandType, string commandText, DataTable dataTable, List<OracleParameter> parameterValues)
        {
            try
            {
                OpenOracleConnection();
                OracleCommand command = GetCommand(commandType, commandText, parameterValues);
                // The rows are loaded into dataTable before the finally block closes the
                // connection. The caller sees them only through a table it passed in, because a
                // table created here for a null argument is not returned. The returned reader has
                // already been read through by Load.
                IDataReader reader = command.ExecuteReader();
                if (dataTable == null) dataTable = new DataTable();
                dataTable.Load(reader);
                return reader;
            }
            catch (OracleException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseOracleConnection();
            }
        }
        #endregion

        #region 产生IDataReader
        /// <summary>
        /// 产生IDataReader
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        private IDataReader ExecuteDataReader(CommandType commandType, string commandText, List<OracleParameter> parameterValues)
        {
            try
            {
                OpenOracleConnection();
                OracleCommand command = GetCommand(commandType, commandText, parameterValues);
                // CommandBehavior.CloseConnection ties the connection to the reader, and there is
                // no finally block, so the connection stays open until the caller closes or
                // disposes the returned reader.
                IDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                return reader;
            }
            catch (OracleException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region 执行无反回DataSet的Sql语句
        /// <summary>
        /// 执行无反回DataSet的Sql语句
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        private object ExecuteScalar(CommandType commandType, string commandText, params object[] parameterValues)
        {
            try
            {
                OpenOracleConnection();
                // Same flow as the list overload; GetCommand decides whether bare values bind by
                // name or by position.
                OracleCommand command = GetCommand(commandType, commandText, parameterValues);
                return command.ExecuteScalar();
            }
            catch (OracleException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseOracleConnection();
            }
        }
        #endregion

        #region 执行Oracle数据库的操作
        /// <summary>
        /// 执行Oracle数据库的操作
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        private int ExecuteNonQuery(CommandType commandType, string commandText, params object[] parameterValues)
        {
            try
            {
                OpenOracleConnection();
                OracleCommand command = GetCommand(commandType, commandText, parameterValues);
                return command.ExecuteNonQuery();
            }
            catch (OracleException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseOracleConnection();
            }
        }
        #endregion

        #region 传回DataSet
        /// <summary>
        /// 传回DataSet
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        private DataSet FillDataSet(CommandType commandType, string commandText, params object[] parameterValues)
        {
            try
            {
                OpenOracleConnection();
                // Bare values bind as GetCommand chooses, and the adapter then fills one table per
                // result set.
                OracleCommand command = GetCommand(commandType, commandText, parameterValues);
                OracleDataAdapter da = new OracleDataAdapter(command);
                DataSet ds = new DataSet();
                da.Fill(ds);
                return ds;
            }
            catch (OracleException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseOracleConnection();
            }
        }
        #endregion

        #region 产生IDataReader
        /// <summary>
        /// 产生IDataReader
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="dataTable"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        private IDataReader ExecuteDataReader(CommandType commandType, string commandText, DataTable dataTable, params object[] parameterValues)
        {
            try
            {
                OpenOracleConnection();
                OracleCommand command = GetCommand(commandType, commandText, parameterValues);
                IDataReader reader = command.ExecuteReader();
                if (dataTable == null) dataTable = new DataTable();
                dataTable.Load(reader);

                return reader;
            }
            catch (OracleException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseOracleConnection();
            }
        }
        #endregion

        #region 产生IDataReader
        /// <summary>
        /// 产生IDataReader
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        private IDataReader ExecuteDataReader(CommandType commandType, string commandText, params object[] parameterValues)
        {
            try
            {
                OpenOracleConnection();
                OracleCommand command = GetCommand(commandType, commandText, parameterValues);
                // As in the list overload, the caller closes the reader to release the connection.
                IDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                return reader;
            }
            catch (OracleException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region 执行DataAdapter
        /// <summary>
        /// 执行DataAdapter
        /// </summary>
        /// <param name="commandEnum">指令</param>
        /// <param name="dt">要更新的DataTable</param>
        /// <param name="storedProcName">存储过程名称</param>
        /// <returns></returns>
        private int ExecuteDataAdapter(CommandEnum commandEnum, DataTable dt, string storedProcName)
        {
            try
            {
                // The connection must be open before GetCommand(storedProcName) derives the
                // procedure's parameters and maps them to row columns.
                OpenOracleConnection();

                OracleCommand command = GetCommand(storedProcName);
                OracleDataAdapter da = new OracleDataAdapter();

                // Only the chosen command is set, so Update succeeds only for rows whose RowState
                // matches it. With CommandEnum.Insert, a Modified row needs the unset
                // UpdateCommand, and Update throws InvalidOperationException. A value other than
                // these three leaves every command unset.
                switch (commandEnum)
                {
                    case CommandEnum.Insert: da.InsertCommand = command; break;
                    case CommandEnum.Delete: da.DeleteCommand = command; break;
                    case CommandEnum.Update: da.UpdateCommand = command; break;
                }
                // Update runs the command once per changed row, filling its parameters from the
                // row by SourceColumn, and returns the number of rows affected.
                return da.Update(dt);
            }
            catch (OracleException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Closes through the property without clearing the field; the next
                // OpenOracleConnection replaces the closed connection.
                if (OracleConnection != null)
                    OracleConnection.Close();
            }
        }
        #endregion

        #region 执行DataSet的Update
        /// <summary>
        /// 执行DataSet的Update
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        private int ExecuteDataAdapter(DataSet ds)
        {
            try
            {
                OpenOracleConnection();
                // The SELECT over the first table's columns lets OracleCommandBuilder read the
                // schema and generate matching UPDATE, INSERT and DELETE statements. For that, the
                // table name must be a real database table, and UPDATE and DELETE need a primary
                // key or unique column among the selected columns.
                OracleCommand comm = GetSelectCommand(ds);
                OracleDataAdapter da = new OracleDataAdapter();
                da.SelectCommand = comm;
                da.SelectCommand.Connection = OracleConnection;
                OracleCommandBuilder cb = new OracleCommandBuilder(da);
                // Passing true names the generated parameters after their columns rather than by
                // position.
                da.UpdateCommand = cb.GetUpdateCommand(true);
                da.InsertCommand = cb.GetInsertCommand(true);
                da.DeleteCommand = cb.GetDeleteCommand(true);
                // Only changes in the first table are written; any other tables in the DataSet are
                // left alone.
                return da.Update(ds, ds.Tables[0].TableName);

            }
            catch (OracleException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CloseOracleConnection();
            }
        }
        #endregion

        #region 取得object中的值
        /// <summary>
        /// 取得object中的值
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private T GetObject<T>(object obj)
        {
            // Starts as default(T), so a null input returns null for reference types and the zero
            // value for value types.
            object returnValue = default(T);
            try
            {
                if (obj != null)
                {
                    if (typeof(T) == typeof(string))   // string
                    {
                        // DBNull prints as an empty string, so a database null becomes an empty
                        // string here.
                        returnValue = obj.ToString();
                    }
                    else if (typeof(T) == typeof(int))   // int
                    {
                        // DBNull maps to 0; other values go through Convert, so a decimal 42 and a
                        // string "42" both give 42.
                        returnValue = obj is DBNull ? 0 : Convert.ToInt32(obj);
                    }
                    else if (typeof(T) == typeof(double))  // double
                    {
                        returnValue = obj is DBNull ? 0d : Convert.ToDouble(obj);
                    }
                    else if (typeof(T) == typeof(bool))  // bool
                    {
                        // Only on, true and 1, in any letter case, give true; everything else,
                        // including DBNull, gives false.
                        if (obj.ToString().ToLower() == "on"
                            || obj.ToString().ToLower() == "true"
                            || obj.ToString().ToLower() == "1")
                            returnValue = true;
                        else
                            returnValue = false;
                    }
                    else if (typeof(T) == typeof(DateTime))    // DateTime
                    {
                        // DBNull prints as an empty string, so it falls back to the DateTime built
                        // here instead of reaching Convert and throwing.
                        returnValue = obj.ToString() == "" ? new DateTime(1900, 1, 1) : Convert.ToDateTime(obj);
                    }
                    else if (!(obj is DBNull))
                    {
                        // For Nullable<U> the value converts to U and the box then casts to T; for
                        // example, T int? with a decimal 5 gives 5. DBNull is left as default(T),
                        // which is null for nullable and reference types.
                        returnValue = Convert.ChangeType(obj, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // The unboxing cast needs the stored value to be exactly T, or for a nullable T its
            // underlying type.
            return (T)returnValue;
        }
        #endregion

        #region 转换参数
        /// <summary>
        /// 转换参数
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private string ParseParameters(object[] parameters)
        {
            string parsedParameter = string.Empty;
            // Joins the values into a comma list of quoted literals, with strings marked N'...';
            // the values "ab" and 3 give N'ab','3'.
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].GetType() == typeof(string))
                {
                    parsedParameter = parsedParameter + (i == 0 ? string.Empty : ",") + "N'" + parameters[i].ToString() + "'";
                }
                else
                {
                    parsedParameter = parsedParameter + (i == 0 ? string.Empty : ",") + "'" + parameters[i].ToString() + "'";
                }
            }
            return parsedParameter;
        }
        #endregion

        /// <summary>
        /// 转换参数
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private string[] ParseParameters(OracleCommand command)
        {
            // Quoted literals are blanked first so that a colon inside text, as in ':x', is not
            // taken for a placeholder; the text is then split on every colon.
            string[] parameterNames = Regex.Replace(command.CommandText, "'[^']*'", " ").Split(':');

            // Drops the piece before the first colon, which holds no name.
            parameterNames = parameterNames.Where((w, i) => i != 0).ToArray();

            for (int i = 0; i < parameterNames.Length; i++)
            {
                // Keeps the word characters right after each colon; a colon followed by anything
                // else, such as := in PL/SQL, yields an empty name.
                parameterNames[i] = Regex.Match(parameterNames[i], @"^\w*").Value;
            }

            // Trace for WHERE a = :id AND b = ':x' AND c = :id: the literal is blanked, two pieces
            // remain after the first, both begin with id, and Distinct leaves the single name id.
            parameterNames = parameterNames.Distinct().ToArray();
            return parameterNames;
        }
        #endregion
        #region 外部可调用方法
        #region 返回第一个记录

        /// <summary>
        /// 返回数据的第一个记录
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        public object GetScalar(CommandType commandType, string commandText, List<OracleParameter> parameterValues)
        {
            // The scalar comes back raw, so it may be null or DBNull.
            return ExecuteScalar(commandType, commandText, parameterValues);
        }

        /// <summary>
        /// 返回数据的第一个记录
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        public T GetScalar<T>(CommandType commandType, string commandText, List<OracleParameter> parameterValues)
        {
            // GetObject maps the raw scalar to T, turning DBNull into a fallback such as 0 for int
            // or false for bool.
            object obj = ExecuteScalar(commandType, commandText, parameterValues);
            return GetObject<T>(obj);
        }


        #endregion
        #region 返回DataSet
        /// <summary>
        /// 返回DataSet
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        public DataSet Get(CommandType commandType, string commandText, List<OracleParameter> parameterValues)
        {
            // A command with no result set, such as an UPDATE, fills no tables, and the caller
            // then gets null instead of an empty DataSet.
            DataSet ds = FillDataSet(commandType, commandText, parameterValues);
            if (ds != null && ds.Tables.Count == 0)
            {
                ds = null;
            }
            return ds;
        }
        #endregion
        #region 返回IDataReader
        /// <summary>
        /// 返回IDataReader
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        public IDataReader GetReader(CommandType commandType, string commandText, List<OracleParameter> parameterValues)
        {
            // The caller must close the returned reader to release the connection.
            return ExecuteDataReader(commandType, commandText, parameterValues);
        }

        /// <summary>
        /// 返回IDataReader
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        public IDataReader Get(CommandType commandType, string commandText, DataTable dataTable, List<OracleParameter> parameterValues)
        {
            // The rows reach the caller through dataTable, and the connection is already closed
            // when this returns.
            return ExecuteDataReader(commandType, commandText, dataTable, parameterValues);
        }
        #endregion
        #region 对数据库进行操作
        /// <summary>
        /// 执行Oracle数据库的操作
        /// </summary>
        /// <param name="commandType">指令类别</param>
        /// <param name="commandText">指令内文</param>
        /// <param name="parameterValues">参数</param>
        /// <returns>整数</returns>
        public int Set(CommandType commandType, string commandText, List<OracleParameter> parameterValues)
        {
            // Returns the affected row count; the given parameters are added to the command
            // unchanged.
            return ExecuteNonQuery(commandType, commandText, parameterValues);
        }
        #endregion

        #region 返回第一个记录

        /// <summary>
        /// 返回数据的第一个记录
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        public object GetScalar(CommandType commandType, string commandText, params object[] parameterValues)
        {
            return ExecuteScalar(commandType, commandText, parameterValues);
        }

        /// <summary>
        /// 返回数据的第一个记录
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        public T GetScalar<T>(CommandType commandType, string commandText, params object[] parameterValues)
        {
            // Bare values are bound first, then the raw scalar is converted by GetObject.
            object obj = ExecuteScalar(commandType, commandText, parameterValues);
            return GetObject<T>(obj);
        }


        #endregion
        #region 返回DataSet
        /// <summary>
        /// 返回DataSet
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        public DataSet Get(CommandType commandType, string commandText, params object[] parameterValues)
        {
            // Null is returned when no tables are filled, as in the list overload.
            DataSet ds = FillDataSet(commandType, commandText, parameterValues);
            if (ds != null && ds.Tables.Count == 0)
            {
                ds = null;
            }
            return ds;
        }
        #endregion
        #region 返回IDataReader
        /// <summary>
        /// 返回IDataReader
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        public IDataReader Get(CommandType commandType, string commandText, DataTable dataTable, params object[] parameterValues)
        {
            return ExecuteDataReader(commandType, commandText, dataTable, parameterValues);
        }

        /// <summary>
        /// 返回IDataReader
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <param name="parameterValues"></param>
        /// <returns></returns>
        public IDataReader GetReader(CommandType commandType, string commandText, params object[] parameterValues)
        {
            return ExecuteDataReader(commandType, commandText, parameterValues);
        }
        #endregion
        #region 对数据库进行操作
        /// <summary>
        /// 执行Oracle数据库的操作
        /// </summary>
        /// <param name="commandType"></param>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public int Set(CommandType commandType, string commandText, params object[] parameterValues)
        {
            // Bare values bind to :name placeholders for text commands and by declared position
            // for stored procedures.
            return ExecuteNonQuery(commandType, commandText, parameterValues);
        }
        #endregion
        #region DataAdapter
        #region 对某个Table进行单个记录更新
        /// <summary>
        /// 对某个Table进行单个记录更新
        /// </summary>
        /// <param name="commandEnum">Command指令</param>
        /// <param name="dt">DataTable包含要更新的字段</param>
        /// <param name="storedProcName">存储过程</param>
        /// <returns>更新的笔数</returns>
        public int Set(CommandEnum commandEnum, DataTable dt, string storedProcName)
        {
            // Every changed row in dt must be in the state that matches commandEnum, and each
            // column name must equal a procedure parameter name minus its two-character prefix.
            return ExecuteDataAdapter(commandEnum, dt, storedProcName);
        }
        #endregion

        #region 对数据库进行更新
        /// <summary>
        /// 对数据库进行更新
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        public int Set(DataSet ds)
        {
            // Returns the number of rows written from the first table of ds.
            return ExecuteDataAdapter(ds);
        }
        #endregion
        #endregion
        #endregion
    }
}
