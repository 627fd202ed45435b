/*
 * Writes sample employee rows and prints them back through each of the library's three data access
 * classes in turn. SqlDataAccess creates and fills a table, and OracleDataAccess adds a row and
 * then reads with a bound parameter. SdfDataAccess creates a database file, fills it from a
 * DataTable and reads it into another.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using EM.DataAccess;
using EM.DataAccess.OracleDataAccess;
using EM.DataAccess.SqlDataAccess;

// Writes and reads employees through each of the library's three classes.
var sql = new SqlDataAccess();
sql.Set(CommandType.Text, "DROP TABLE IF EXISTS example_employee; CREATE TABLE example_employee (id int PRIMARY KEY, name text)");
sql.Set(CommandType.Text, "INSERT INTO example_employee VALUES (@id, @name)", 1, "Ann");
sql.Set(CommandType.Text, "INSERT INTO example_employee VALUES (@id, @name)", 2, "Bob");
foreach (DataRow row in sql.Get(CommandType.Text, "SELECT id, name FROM example_employee ORDER BY id").Tables[0].Rows)
    Console.WriteLine($"SqlDataAccess: {row["id"]} {row["name"]}");

var oracle = new OracleDataAccess();
oracle.Set(CommandType.Text, "INSERT INTO example_employee (id, name) VALUES (:id, :name)", 3, "Cy");
foreach (DataRow row in oracle.Get(CommandType.Text, "SELECT id, name FROM example_employee WHERE id > :id ORDER BY id", 1).Tables[0].Rows)
    Console.WriteLine($"OracleDataAccess: {row["id"]} {row["name"]}");

string file = Path.Combine(Path.GetTempPath(), "example_employee.sdf");
// File.Delete does not throw when the file is missing, so every run starts without the database
// file.
File.Delete(file);
SdfDataAccess.CreateSDF("Data Source=" + file, new List<string> { "CREATE TABLE Employee (Id int, Name nvarchar(100))" });
var employees = new DataTable("Employee");
employees.Columns.Add("Id", typeof(int));
employees.Columns.Add("Name", typeof(string));
employees.Rows.Add(4, "Di");
SdfDataAccess.FillOperationalSDFData("Data Source=" + file, employees);
// Clone copies only the columns, not the rows, so read holds just what ReadSDFData loads from the
// file.
DataTable read = employees.Clone();
SdfDataAccess.ReadSDFData("Data Source=" + file, read);
Console.WriteLine($"SdfDataAccess: {read.Rows[0]["Id"]} {read.Rows[0]["Name"]}");
