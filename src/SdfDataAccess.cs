/*
 * Creates, version-stamps, fills and reads SQL Server Compact database files through static
 * methods that share one connection per thread. Each data method stores a new SqlCeConnection in
 * the thread-static field, opens it, runs its commands, and then closes and disposes it through
 * CloseMobileConnection in a finally block. Rows go in through INSERT commands built from each
 * DataRow, and come out through SELECT commands built from each DataTable's columns. Table and
 * column names in the DataTables must therefore match the database. Failures are rethrown as plain
 * Exception messages that carry the failing command text and the connection string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Text;
using System.Xml;

namespace EM.DataAccess
{
    public class SdfDataAccess
    {
        #region 私有方法
       
        #region 变量
        /// <summary>
        /// ThreadStatic gives each thread its own connection, which starts null on every thread, so
        /// calls on different threads do not share it.
        /// </summary>
        [ThreadStatic]
        private static SqlCeConnection sqlCeConn;
        #endregion

        #region 创建SDF数据库
        /// <summary>
        /// 创建SDF数据库
        /// </summary>
        /// <param name="connectionStrings"></param>
        /// <param name="GenerateCreate_TableScript"></param>
        public static void CreateSDF(string connectionStrings, List<string> GenerateCreate_TableScript)
        {
            // The engine creates the database file named by the connection string.
            SqlCeEngine engine = new SqlCeEngine(connectionStrings);
            try
            {
                engine.CreateDatabase();


                // This AppDomain flag lets SQL Server Compact run inside an ASP.NET host, which it
                // otherwise refuses.
                AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
                // LocalConnectionString is the engine's own connection string, so the scripts run
                // against the file just created.
                sqlCeConn = new SqlCeConnection(engine.LocalConnectionString);
                sqlCeConn.Open();


                //cmd初始化
                SqlCeCommand comm = sqlCeConn.CreateCommand();
                comm.CommandType = CommandType.Text;

                //执行所有的建表脚本
                foreach (string commandText in GenerateCreate_TableScript)
                {
                    // Scripts run in list order on one reused command, so a table referenced by a
                    // later script must be created by an earlier one; the first failure stops the
                    // rest.
                    comm.CommandText = commandText;
                    try
                    {
                        comm.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // The inner message is wrapped with the failing script text, and the outer
                        // catch wraps it again with the connection string.
                        throw new Exception("CommandText: " + comm.CommandText + " - error: " + ex.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                throw new Exception("CreateSDF failed : " + ", ConnectionStrings: " + connectionStrings + ", Error message: " + ex.Message);
            }
            finally
            {
                // The connection is closed before Shrink compacts the file, and the engine is
                // disposed last; all three run even when a script failed.
                CloseMobileConnection();
                engine.Shrink();
                engine.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// 生成版本信息记录用于对比源
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="oldExtension"></param>
        /// <param name="versionDate"></param>
        public static void CreateSDFVersionIdentifier(string fileName, string oldExtension, DateTime versionDate)
        {
            // An existing file is kept under fileName plus oldExtension, replacing any earlier
            // copy, so at most one previous version remains to compare against.
            if (File.Exists(fileName))
            {
                //创建一个过时的拷贝
                if (File.Exists(fileName + oldExtension)) File.Delete(fileName + oldExtension);
                File.Move(fileName, fileName + oldExtension);
            }

            //生成一个新的版本
            XmlDocument xmlDoc = new XmlDocument();
            // The writer produces only the declaration and an empty sdfinfo root, because Close
            // ends the open element; the file is then reloaded so the version child can be added.
            XmlTextWriter writer = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);

            writer.Formatting = System.Xml.Formatting.Indented;
            writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");

            writer.WriteStartElement("sdfinfo");
            writer.Close();
            xmlDoc.Load(fileName);

            XmlNode root = xmlDoc.DocumentElement;
            XmlElement el = xmlDoc.CreateElement("version");
            // The stamp runs from year to second as fourteen digits, so comparing two stamps as
            // strings orders them by time.
            el.SetAttribute("current", versionDate.ToString("yyyyMMddHHmmss"));

            root.AppendChild(el);

            xmlDoc.Save(fileName);
        }

        #region 用DataTable的数据来填充SDF
        /// <summary>
        /// 用DataTable的数据来填充SDF
        /// </summary>
        /// <param name="connectionStrings"></param>
        /// <param name="tables"></param>
        public static void FillOperationalSDFData(string connectionStrings, params DataTable[] tables)
        {
            // Rows are inserted table by table in argument order, so a table whose rows reference
            // another must come after it.
            sqlCeConn = new SqlCeConnection(connectionStrings);
            try
            {
                sqlCeConn.Open();
                SqlCeCommand comm = sqlCeConn.CreateCommand();
                for (int i = 0; i < tables.Length; i++)
                {
                    foreach (DataRow row in tables[i].Rows)
                    {
                        // A new command is built for every row, replacing comm, because each row's
                        // null columns change the SQL text.
                        BuildCeInsertCommand(row, ref comm);
                        try
                        {
                            comm.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("CommandText: " + comm.CommandText + " - error: " + ex.Message);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                throw new Exception("FillOperationalSDFData failed : " + ", ConnectionStrings: " + connectionStrings + ", Error message: " + ex.Message);
            }
            finally
            {
                CloseMobileConnection();
            }
        }
        #endregion

        #region 将SDF数据转换为DataTable
        /// <summary>
        /// 将SDF数据转换为DataTable
        /// </summary>
        /// <param name="connectionStrings"></param>
        /// <param name="tables"></param>
        public static void ReadSDFData(string connectionStrings, params DataTable[] tables)
        {
            // Each DataTable must already have its TableName and columns set, because they define
            // the SELECT, and Load adds the returned rows to that table.
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            sqlCeConn = new SqlCeConnection(connectionStrings);
            try
            {
                sqlCeConn.Open();
                SqlCeCommand comm = sqlCeConn.CreateCommand();
                for (int i = 0; i < tables.Length; i++)
                {
                    BuildCeSelectCommand(tables[i], ref comm);
                    try
                    {
                        tables[i].Load(comm.ExecuteReader());
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Table " + tables[i].TableName + " load failed. CommandText: " + comm.CommandText + " - error: " + ex.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                throw new Exception("ReadSDFData failed : " + ", ConnectionStrings: " + connectionStrings + ", Error message: " + ex.Message);
            }
            finally
            {
                CloseMobileConnection();
            }
        }
        #endregion

        #region 关闭SDF Connection
        /// <summary>
        /// 关闭SDF Connection
        /// </summary>
        private static void CloseMobileConnection()
        {
            // Does nothing when the field is null; otherwise it closes an open connection,
            // disposes it and clears the field, so the next method starts with a new one.
            if (sqlCeConn != null)
            {
                if (sqlCeConn.State == ConnectionState.Open)
                {
                    sqlCeConn.Close();

                }

                sqlCeConn.Dispose();
                sqlCeConn = null;
            }
        }
        #endregion

        #region 生成Insert
        /// <summary>
        /// Build a command for inserting a new data row.
        /// 创建插入指令。
        /// </summary>
        /// <param name="row"></param>
        /// <param name="comm"></param>
        private static void BuildCeInsertCommand(DataRow row, ref SqlCeCommand comm)
        {
            // The ref parameter swaps the caller's command for a newly built one bound to this
            // thread's connection.
            comm = CreateCeInsertCommand(row);
            comm.Connection = sqlCeConn;
        }

        /// <summary>
        /// Builds a SELECT command for the table and binds it to this thread's connection, in the
        /// same way as the insert builder.
        /// </summary>
        private static void BuildCeSelectCommand(DataTable dt, ref SqlCeCommand comm)
        {
            comm = CreateCeSelectCommand(dt);
            comm.Connection = sqlCeConn;
        }
        #endregion


        #region 创建select指令
        /// <summary>
        /// Builds SELECT col1, col2 FROM table from the DataTable's name and columns, in the same
        /// way as the Oracle select builder.
        /// </summary>
        private static SqlCeCommand CreateCeSelectCommand(DataTable dt)
        {
            try
            {
                StringBuilder commText = new StringBuilder(4000);

                commText.Append("SELECT ");
                string tableName = dt.TableName;
                int colCount = dt.Columns.Count;
                DataColumnCollection cols = dt.Columns;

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


                SqlCeCommand comm = new SqlCeCommand();
                comm.CommandType = CommandType.Text;
                comm.CommandText = commText.ToString();
                return comm;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        #endregion

        #region 创建insert指令
        /// <summary>
        /// Create a command for inserting a row.
        /// 创建insert指令
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private static SqlCeCommand CreateCeInsertCommand(DataRow row)
        {
            try
            {
                StringBuilder commText = new StringBuilder(4000);
                SqlCeCommand comm = new SqlCeCommand();

                commText.Append("INSERT INTO ");
                string tableName = row.Table.TableName;
                commText.Append(tableName);
                commText.Append(" ( ");

                int colCount = row.Table.Columns.Count;
                DataColumnCollection cols = row.Table.Columns;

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
                commText.Append(") VALUES( ");

                FirstTime = false;
                for (int i = 0; i <= (colCount - 1); i++)
                {

                    if (FirstTime)
                    {
                        commText.Append(", ");
                    }
                    FirstTime = true;

                    // DBNull is written as a literal null instead of a parameter, so parameter
                    // numbers skip that column: for columns ID, NOTE, NAME with NOTE null, the
                    // text is INSERT INTO T ( ID, NOTE, NAME) VALUES( @p0, null, @p2 ) .
                    if ((row[i] is System.DBNull))
                    {
                        commText.Append("null");
                    }
                    else
                    {
                        object value = row[i];
                        if (cols[i].DataType == System.Type.GetType("System.DateTime"))
                        {
                            // DateTime values keep only their date part; the time of day is
                            // dropped before insertion.
                            value = ((DateTime)row[i]).Date;
                        }

                        // Naming parameters by column index keeps each name unique within the
                        // command.
                        string parameterName = "@p" + i;
                        commText.Append(parameterName);
                        SqlCeParameter parameter = comm.Parameters.AddWithValue(parameterName, value);
                        // Strings over 4000 characters are typed NText, because nvarchar in SQL
                        // Server Compact holds at most 4000 characters.
                        if (value is string && ((string)value).Length > 4000)
                        {
                            parameter.SqlDbType = SqlDbType.NText;
                        }
                    }
                }

                commText.Append(" ) ");
                comm.CommandType = CommandType.Text;
                comm.CommandText = commText.ToString();
                return comm;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #endregion
    }
}
