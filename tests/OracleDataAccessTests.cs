using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Linq;
using EM.DataAccess.Enums;
using EM.DataAccess.OracleDataAccess;
using Xunit;

namespace DataAccessTests
{
    public class OracleDataAccessTests
    {
        /// <summary>
        /// The connection string is Npgsql's, since OracleConnection hands it straight to
        /// NpgsqlConnection.
        /// </summary>
        private readonly OracleDataAccess _db = new OracleDataAccess(Database.ConnectionString);

        public OracleDataAccessTests()
        {
            // The prefix "p_" gives the functions the arguments p_id and p_name, which differ from
            // the column names id and name.
            _db.Set(CommandType.Text, Database.Schema("ora_emp", "p_"));
        }

        private string[] Names() =>
            _db.Get(CommandType.Text, "SELECT name FROM ora_emp ORDER BY id").Tables[0].Rows.Cast<DataRow>().Select(r => (string)r[0]).ToArray();

        [Fact]
        public void Open_ReadsDefaultAndUsesTimeout()
        {
            Database.Configure();
            var db = new OracleDataAccess();
            // Configure writes "Default" into the config file for the parameterless constructor to
            // read; the value 1 binds to :id.
            Assert.Equal("Ann", db.GetScalar<string>(CommandType.Text, "SELECT name FROM ora_emp WHERE id = :id", 1));

            db.Timeout = 1;
            // pg_sleep(3) outlasts the one-second timeout, and OracleCommand.Error wraps the
            // Npgsql failure as an OracleException.
            Assert.Throws<OracleException>(() => db.GetScalar(CommandType.Text, "SELECT pg_sleep(3)"));
        }

        [Fact]
        public void GetScalar_BindsValuesInOrderFromListAndToStoredProcedure()
        {
            // Values bind by position, 2 to :id and "Bob" to :name; count(*) is bigint in
            // PostgreSQL, and GetScalar<int> is expected to give 1.
            Assert.Equal(1, _db.GetScalar<int>(CommandType.Text, "SELECT count(*) FROM ora_emp WHERE id = :id AND name = :name", 2, "Bob"));
            Assert.Equal("Bob", _db.GetScalar<string>(CommandType.Text, "SELECT name FROM ora_emp WHERE id = :id",
                new List<OracleParameter> { new OracleParameter("id", 2) }));
            Assert.Equal("Ann", _db.GetScalar<string>(CommandType.StoredProcedure, "ora_emp_name", 1));
            // Only :id may take the value 2: the colon inside the quoted 'a:b' must not count as a
            // placeholder, and one followed by a newline must still be found.
            Assert.Equal(1, _db.GetScalar<int>(CommandType.Text, "SELECT count(*) FROM ora_emp WHERE name <> 'a:b' AND id = :id\n", 2));
            Assert.Equal(2L, _db.GetScalar<long>(CommandType.Text, "SELECT count(*) FROM ora_emp"));
            // A NULL scalar is expected to come back as the type's default, 0.
            Assert.Equal(0, _db.GetScalar<int>(CommandType.Text, "SELECT NULL"));
        }

        [Fact]
        public void Get_FillsDataSetFromTextAndStoredProcedure()
        {
            Assert.Equal(2, _db.Get(CommandType.Text, "SELECT id, name FROM ora_emp WHERE id > :id", 0).Tables[0].Rows.Count);
            // ora_emp_from(2) returns the rows with id >= 2, which is only Bob.
            DataSet ds = _db.Get(CommandType.StoredProcedure, "ora_emp_from", 2);
            Assert.Equal("Bob", ds.Tables[0].Rows.Cast<DataRow>().Single()["name"]);
        }

        [Fact]
        public void GetIntoTableAndReader_GiveTheRows()
        {
            var table = new DataTable();
            _db.Get(CommandType.Text, "SELECT id, name FROM ora_emp WHERE id >= :id ORDER BY id", table, new List<OracleParameter> { new OracleParameter("id", 1) });
            Assert.Equal(new object[] { 2, "Bob" }, table.Rows[1].ItemArray);

            using (IDataReader reader = _db.GetReader(CommandType.Text, "SELECT name FROM ora_emp WHERE id = :id", 2))
            {
                Assert.True(reader.Read());
                Assert.Equal("Bob", reader.GetString(0));
            }
            // With the reader disposed, the shared connection is expected to be closed.
            Assert.Equal(ConnectionState.Closed, _db.OracleConnection.State);
        }

        [Fact]
        public void Set_ChangesRowsByTextAndStoredProcedure()
        {
            Assert.Equal(1, _db.Set(CommandType.Text, "INSERT INTO ora_emp (id, name) VALUES (:id, :name)", 3, "Cy"));
            Assert.Equal(1, _db.Set(CommandType.Text, "UPDATE ora_emp SET name = :name WHERE id = :id",
                new List<OracleParameter> { new OracleParameter("name", "Anna"), new OracleParameter("id", 1) }));
            _db.Set(CommandType.StoredProcedure, "ora_emp_delete", 2);
            Assert.Equal(new[] { "Anna", "Cy" }, Names());
        }

        [Fact]
        public void SetTable_SavesRowsThroughStoredProceduresByPrefixedArguments()
        {
            var table = new DataTable();
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("name", typeof(string));
            table.Rows.Add(3, "Cy");
            // The columns id and name must reach the prefixed arguments p_id and p_name; one added
            // row gives 1.
            Assert.Equal(1, _db.Set(CommandEnum.Insert, table, "ora_emp_insert"));

            table = _db.Get(CommandType.Text, "SELECT id, name FROM ora_emp ORDER BY id").Tables[0];
            table.Rows[0]["name"] = "Anna";
            Assert.Equal(1, _db.Set(CommandEnum.Update, table, "ora_emp_update"));
            // AcceptChanges clears the pending update, so the delete call only removes Bob (id 2),
            // leaving Anna and Cy.
            table.AcceptChanges();
            table.Rows[1].Delete();
            Assert.Equal(1, _db.Set(CommandEnum.Delete, table, "ora_emp_delete"));

            Assert.Equal(new[] { "Anna", "Cy" }, Names());
        }

        [Fact]
        public void SetDataSet_SavesAddedChangedAndDeletedRows()
        {
            DataSet ds = _db.Get(CommandType.Text, "SELECT id, name FROM ora_emp ORDER BY id");
            // The filled table carries the adapter's default name; renamed, it names ora_emp as
            // the table Set(ds) writes to.
            ds.Tables[0].TableName = "ora_emp";
            ds.Tables[0].Rows[0]["name"] = "Anna";
            ds.Tables[0].Rows[1].Delete();
            ds.Tables[0].Rows.Add(3, "Cy");

            // 3 counts one changed, one deleted and one added row.
            Assert.Equal(3, _db.Set(ds));
            Assert.Equal(new[] { "Anna", "Cy" }, Names());
        }
    }
}
