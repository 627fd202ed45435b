using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using EM.DataAccess;
using Xunit;

namespace DataAccessTests
{
    public class SdfDataAccessTests : IDisposable
    {
        /// <summary>
        /// CreateTempSubdirectory makes a new, uniquely named folder, so tests running side by side
        /// never share a file.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("sdf").FullName;
        private readonly string _file;
        private readonly string _connectionString;

        /// <summary>
        /// Shared by all tests, which copy it before adding rows, so it never grows.
        /// </summary>
        private static readonly List<string> Scripts = new List<string>
        {
            "CREATE TABLE Employee (Id int PRIMARY KEY, Name nvarchar(4000), Hired datetime)",
            "CREATE TABLE Note (Id int, Body ntext)",
        };

        public SdfDataAccessTests()
        {
            _file = Path.Combine(_folder, "em.sdf");
            _connectionString = "Data Source=" + _file;
        }

        public void Dispose() => Directory.Delete(_folder, true);

        private static DataTable Table(string name, params (string Name, Type Type)[] columns)
        {
            var table = new DataTable(name);
            foreach (var column in columns) table.Columns.Add(column.Name, column.Type);
            return table;
        }

        [Fact]
        public void CreateSDF_MakesFileAndTables()
        {
            // The INSERT follows the two CREATE TABLE scripts, and its row is expected to be
            // readable afterwards.
            SdfDataAccess.CreateSDF(_connectionString, new List<string>(Scripts) { "INSERT INTO Note VALUES (1, 'made')" });

            Assert.True(File.Exists(_file));
            DataTable note = Table("Note", ("Body", typeof(string)));
            // Only Body is read, the one column the table asks for.
            SdfDataAccess.ReadSDFData(_connectionString, note);
            Assert.Equal("made", note.Rows[0]["Body"]);
        }

        [Fact]
        public void CreateSDF_ReportsExistingFileAndBadScript()
        {
            SdfDataAccess.CreateSDF(_connectionString, Scripts);
            // Assert.Throws checks the exact type, so a plain Exception is expected here, not the
            // IOException CreateDatabase raises for an existing file; its message must name the
            // file.
            Exception again = Assert.Throws<Exception>(() => SdfDataAccess.CreateSDF(_connectionString, Scripts));
            Assert.StartsWith("CreateSDF failed", again.Message);
            Assert.Contains(_file, again.Message);

            // With the file gone, the next call gets past creating it and fails on the bad script,
            // whose text the message must quote.
            File.Delete(_file);
            Exception bad = Assert.Throws<Exception>(() => SdfDataAccess.CreateSDF(_connectionString, new List<string> { "CREATE TABLE (" }));
            Assert.Contains("CommandText: CREATE TABLE (", bad.Message);
        }

        [Fact]
        public void CreateSDFVersionIdentifier_WritesVersionAndKeepsPrevious()
        {
            string info = Path.Combine(_folder, "em.xml");
            // The test expects the first version kept in info + ".old"; the version reads as
            // yyyyMMddHHmmss, so 2025-01-02 03:04:05 gives 20250102030405.
            SdfDataAccess.CreateSDFVersionIdentifier(info, ".old", new DateTime(2024, 5, 6, 7, 8, 9));
            SdfDataAccess.CreateSDFVersionIdentifier(info, ".old", new DateTime(2025, 1, 2, 3, 4, 5));

            string Version(string file)
            {
                var xml = new XmlDocument();
                xml.Load(file);
                return xml.SelectSingleNode("/sdfinfo/version/@current").Value;
            }
            Assert.Equal("20250102030405", Version(info));
            Assert.Equal("20240506070809", Version(info + ".old"));
        }

        [Fact]
        public void FillOperationalSDFData_WritesRowsOfEachTable()
        {
            SdfDataAccess.CreateSDF(_connectionString, Scripts);
            DataTable employees = Table("Employee", ("Id", typeof(int)), ("Name", typeof(string)), ("Hired", typeof(DateTime)));
            employees.Rows.Add(1, "Ann", new DateTime(2020, 3, 4, 15, 16, 17));
            // DBNull values must come back as DBNull.
            employees.Rows.Add(2, DBNull.Value, DBNull.Value);
            DataTable notes = Table("Note", ("Id", typeof(int)), ("Body", typeof(string)));
            // 5000 characters written to the ntext column must come back whole.
            string longBody = new string('x', 5000);
            notes.Rows.Add(1, longBody);

            SdfDataAccess.FillOperationalSDFData(_connectionString, employees, notes);

            // Clone copies the columns without the rows, so the read fills empty tables of the
            // same shape.
            DataTable readEmployees = employees.Clone();
            DataTable readNotes = notes.Clone();
            SdfDataAccess.ReadSDFData(_connectionString, readEmployees, readNotes);
            // The time 15:16:17 is expected to be dropped, leaving midnight of 2020-03-04.
            Assert.Equal(new object[] { 1, "Ann", new DateTime(2020, 3, 4) }, readEmployees.Rows[0].ItemArray);
            Assert.Equal(new object[] { 2, DBNull.Value, DBNull.Value }, readEmployees.Rows[1].ItemArray);
            Assert.Equal(longBody, readNotes.Rows[0]["Body"]);
        }

        [Fact]
        public void ReadSDFData_ReadsTheColumnsTheTableNames()
        {
            SdfDataAccess.CreateSDF(_connectionString, new List<string>(Scripts) { "INSERT INTO Employee VALUES (1, 'Ann', NULL), (2, 'Bob', NULL)" });
            DataTable names = Table("Employee", ("Name", typeof(string)));

            SdfDataAccess.ReadSDFData(_connectionString, names);

            // Employee has three columns, but the read must not add Id or Hired to this table.
            Assert.Single(names.Columns);
            Assert.Equal(new[] { "Ann", "Bob" }, new[] { names.Rows[0][0], names.Rows[1][0] });
            // No table Nothing exists, and the failure must name it.
            Exception missing = Assert.Throws<Exception>(() => SdfDataAccess.ReadSDFData(_connectionString, Table("Nothing", ("Id", typeof(int)))));
            Assert.Contains("Table Nothing load failed", missing.Message);

            // Reads of different files at the same time each keep their own connection.
            string[] others = Enumerable.Range(0, 4).Select(i => "Data Source=" + Path.Combine(_folder, i + ".sdf")).ToArray();
            for (int i = 0; i < others.Length; i++)
                SdfDataAccess.CreateSDF(others[i], new List<string>(Scripts) { "INSERT INTO Employee VALUES (" + i + ", 'E', NULL)" });
            // 2000 reads run in parallel; n % 4 picks both the file and its one Id, so n = 6 reads
            // 2.sdf and expects 2.
            Parallel.For(0, 2000, n =>
            {
                DataTable ids = Table("Employee", ("Id", typeof(int)));
                SdfDataAccess.ReadSDFData(others[n % others.Length], ids);
                Assert.Equal(n % others.Length, ids.Rows[0][0]);
            });
        }
    }
}
