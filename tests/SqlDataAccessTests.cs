using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using EM.DataAccess.Enums;
using EM.DataAccess.SqlDataAccess;
using Xunit;

namespace DataAccessTests
{
    public class SqlDataAccessTests
    {
        private readonly SqlDataAccess _db = new SqlDataAccess(Database.ConnectionString);

        public SqlDataAccessTests()
        {
            _db.Set(CommandType.Text, Database.Schema("sql_emp", ""));
        }

        private string[] Names() =>
            _db.Get(CommandType.Text, "SELECT name FROM sql_emp ORDER BY id").Tables[0].Rows.Cast<DataRow>().Select(r => (string)r[0]).ToArray();

        [Fact]
        public void Open_ReadsSqlDefaultAndUsesTimeout()
        {
            // Configure runs once per process through its Lazy; the parameterless constructor is
            // expected to read "SqlDefault".
            Database.Configure();
            var db = new SqlDataAccess();
            Assert.Equal("Ann", db.GetScalar<string>(CommandType.Text, "SELECT name FROM sql_emp WHERE id = @id", 1));

            db.Timeout = 1;
            // pg_sleep(3) outlasts the one-second timeout, and SqlCommand.Error wraps the Npgsql
            // failure as a SqlException.
            Assert.Throws<SqlException>(() => db.GetScalar(CommandType.Text, "SELECT pg_sleep(3)"));
        }

        [Fact]
        public void GetScalar_BindsValuesInOrderFromListAndToStoredProcedure()
        {
            // 1, 2 and "x" bind in order to @a, @b and @n; both rows match, giving 2.
            Assert.Equal(2, _db.GetScalar<int>(CommandType.Text, "SELECT count(*) FROM sql_emp WHERE id IN (@a, @b) AND name <> @n", 1, 2, "x"));
            Assert.Equal("Bob", _db.GetScalar<string>(CommandType.Text, "SELECT name FROM sql_emp WHERE id = @id",
                new List<SqlParameter> { new SqlParameter("@id", 2) }));
            // The untyped GetScalar returns object, compared here with "Ann".
            Assert.Equal("Ann", _db.GetScalar(CommandType.StoredProcedure, "sql_emp_name", 1));
            // The @ inside 'a@b' must not count as a placeholder while @id before the newline
            // must, so 2 binds to @id alone.
            Assert.Equal(1, _db.GetScalar<int>(CommandType.Text, "SELECT count(*) FROM sql_emp WHERE name <> 'a@b' AND id = @id\n", 2));
        }

        [Fact]
        public void GetScalarT_ConvertsValues()
        {
            // count(*) is bigint in PostgreSQL, read here as 2L.
            Assert.Equal(2L, _db.GetScalar<long>(CommandType.Text, "SELECT count(*) FROM sql_emp"));
            // The expected conversions: NULL to 0, 'on' and 1 to true, 'no' to false, and an empty
            // string to 1900-01-01.
            Assert.Equal(0, _db.GetScalar<int>(CommandType.Text, "SELECT NULL"));
            Assert.True(_db.GetScalar<bool>(CommandType.Text, "SELECT 'on'"));
            Assert.True(_db.GetScalar<bool>(CommandType.Text, "SELECT 1"));
            Assert.False(_db.GetScalar<bool>(CommandType.Text, "SELECT 'no'"));
            Assert.Equal(new DateTime(1900, 1, 1), _db.GetScalar<DateTime>(CommandType.Text, "SELECT ''"));
        }

        [Fact]
        public void Get_FillsDataSetFromTextAndStoredProcedure_NullWithoutTable()
        {
            DataSet ds = _db.Get(CommandType.Text, "SELECT id, name FROM sql_emp WHERE id > @id", 0);
            Assert.Equal(2, ds.Tables[0].Rows.Count);
            ds = _db.Get(CommandType.StoredProcedure, "sql_emp_from", 2);
            Assert.Equal("Bob", ds.Tables[0].Rows.Cast<DataRow>().Single()["name"]);

            // An UPDATE gives no result set, so Get returns null; name = name leaves the rows as
            // they were.
            Assert.Null(_db.Get(CommandType.Text, "UPDATE sql_emp SET name = name"));
        }

        [Fact]
        public void GetIntoTableAndReader_GiveTheRows()
        {
            var table = new DataTable();
            _db.Get(CommandType.Text, "SELECT id, name FROM sql_emp ORDER BY id", table);
            Assert.Equal(new object[] { 2, "Bob" }, table.Rows[1].ItemArray);

            // sql_emp_from(1) yields Ann then Bob, so the third Read is false.
            using (IDataReader reader = _db.GetReader(CommandType.StoredProcedure, "sql_emp_from", 1))
            {
                Assert.True(reader.Read());
                Assert.Equal("Ann", reader["name"]);
                Assert.True(reader.Read());
                Assert.False(reader.Read());
            }
            using (IDataReader reader = _db.GetReader(CommandType.Text, "SELECT name FROM sql_emp WHERE id = @id", new List<SqlParameter> { new SqlParameter("@id", 2) }))
            {
                Assert.True(reader.Read());
                Assert.Equal("Bob", reader.GetString(0));
            }
            // With both readers disposed, the connection is expected to be closed.
            Assert.Equal(ConnectionState.Closed, _db.SqlConnection.State);
        }

        [Fact]
        public void Set_ChangesRowsByTextAndStoredProcedure()
        {
            Assert.Equal(1, _db.Set(CommandType.Text, "UPDATE sql_emp SET name = @name WHERE id = @id", "Anna", 1));
            // || appends "!" to both names, counting 2 rows; Cy is inserted after, so it keeps no
            // "!".
            Assert.Equal(2, _db.Set(CommandType.Text, "UPDATE sql_emp SET name = name || @s", new List<SqlParameter> { new SqlParameter("@s", "!") }));
            _db.Set(CommandType.StoredProcedure, "sql_emp_insert", 3, "Cy");
            Assert.Equal(new[] { "Anna!", "Bob!", "Cy" }, Names());
        }

        [Fact]
        public void SetTable_SavesRowsThroughStoredProcedures()
        {
            var table = new DataTable();
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("name", typeof(string));
            table.Rows.Add(3, "Cy");
            // The columns id and name match the derived @id and @name; one inserted row gives 1.
            Assert.Equal(1, _db.Set(CommandEnum.Insert, table, "sql_emp_insert"));

            table = _db.Get(CommandType.Text, "SELECT id, name FROM sql_emp ORDER BY id").Tables[0];
            table.Rows[0]["name"] = "Anna";
            Assert.Equal(1, _db.Set(CommandEnum.Update, table, "sql_emp_update"));
            table.AcceptChanges();
            // After AcceptChanges only the delete of Bob (id 2) is pending.
            table.Rows[1].Delete();
            Assert.Equal(1, _db.Set(CommandEnum.Delete, table, "sql_emp_delete"));

            Assert.Equal(new[] { "Anna", "Cy" }, Names());
        }

        [Fact]
        public void SetDataSet_SavesAddedChangedAndDeletedRows()
        {
            DataSet ds = _db.Get(CommandType.Text, "SELECT id, name FROM sql_emp ORDER BY id");
            // Renamed from the adapter's default so Set(ds) writes to sql_emp; 3 counts the
            // changed, deleted and added rows.
            ds.Tables[0].TableName = "sql_emp";
            ds.Tables[0].Rows[0]["name"] = "Anna";
            ds.Tables[0].Rows[1].Delete();
            ds.Tables[0].Rows.Add(3, "Cy");

            Assert.Equal(3, _db.Set(ds));
            Assert.Equal(new[] { "Anna", "Cy" }, Names());
        }

        [Fact]
        public void Transaction_CommitKeepsAndRollbackUndoes()
        {
            _db.BeginTransaction();
            _db.SetTransaction(CommandType.Text, "INSERT INTO sql_emp VALUES (@id, @name)", 3, "Cy");
            // The uncommitted insert is already visible inside the transaction: 2 rows plus Cy.
            Assert.Equal(3, _db.GetScalarTransaction<int>(CommandType.Text, "SELECT count(*) FROM sql_emp"));
            // Plain calls and a second BeginTransaction work inside the open transaction.
            Assert.Equal(3, _db.GetScalar<int>(CommandType.Text, "SELECT count(*) FROM sql_emp"));
            using (IDataReader reader = _db.GetReader(CommandType.Text, "SELECT name FROM sql_emp"))
                Assert.True(reader.Read());
            _db.BeginTransaction();
            _db.CommitTransaction();
            // One commit after the nested BeginTransaction keeps Cy.
            Assert.Equal(new[] { "Ann", "Bob", "Cy" }, Names());

            _db.BeginTransaction();
            _db.SetTransaction(CommandType.StoredProcedure, "sql_emp_insert", 4, "Di");
            var table = new DataTable();
            _db.GetTransaction(CommandType.Text, "SELECT id, name FROM sql_emp ORDER BY id", table);
            table.Rows[0]["name"] = "Anna";
            _db.SetTransaction(CommandEnum.Update, table, "sql_emp_update");
            DataSet ds = _db.GetTransaction(CommandType.Text, "SELECT id, name FROM sql_emp ORDER BY id");
            ds.Tables[0].TableName = "sql_emp";
            ds.Tables[0].Rows[1].Delete();
            _db.SetTransaction(ds);
            // Before rollback the table reads Anna,Cy,Di: Ann renamed, Bob deleted, Di added.
            using (IDataReader reader = _db.GetReaderTransaction(CommandType.Text, "SELECT string_agg(name, ',' ORDER BY id) FROM sql_emp"))
            {
                reader.Read();
                Assert.Equal("Anna,Cy,Di", reader[0]);
            }
            _db.RollbackTransaction();
            // Rollback undoes Di, Anna and the delete of Bob, back to the committed Ann, Bob, Cy.
            Assert.Equal(new[] { "Ann", "Bob", "Cy" }, Names());

            // A commit gives its connection back: a pool of one serves a second instance.
            for (int i = 0; i < 2; i++)
            {
                // In Npgsql's string, Maximum Pool Size=1 allows one connection and Timeout=2
                // limits the wait for it to two seconds, so the second pass fails if the first
                // still holds its connection.
                var db = new SqlDataAccess(Database.ConnectionString + ";Maximum Pool Size=1;Timeout=2");
                db.BeginTransaction();
                db.CommitTransaction();
            }
        }
    }
}
