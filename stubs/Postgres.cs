// Stand-in: what the SQL Server and Oracle stand-ins share. A stored procedure is a PostgreSQL
// function, read from PostgreSQL's catalog through Npgsql: it is called as
// SELECT * FROM name(argument => value, ...), and one that returns void as SELECT FROM name(...),
// which gives no columns, as a procedure that selects nothing gives no result on SQL Server.
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace EM.DataAccess.Stubs
{
    internal static class Postgres
    {
        internal static string Text(DbCommand command, IEnumerable<DbParameter> inputs)
        {
            if (command.CommandType != CommandType.StoredProcedure) return command.CommandText;
            bool returnsVoid = (bool)Catalog(command, "SELECT prorettype = 'void'::regtype FROM pg_proc WHERE oid = @name::regproc").Single();
            IEnumerable<string> names = inputs.Select(p => p.ParameterName.TrimStart('@', ':'));
            return "SELECT " + (returnsVoid ? "" : "* ") + "FROM " + command.CommandText + "(" + string.Join(", ", names.Select(n => n + " => @" + n)) + ")";
        }

        /// <summary>The names of the function's input arguments, in order.</summary>
        internal static List<string> Arguments(DbCommand command) =>
            Catalog(command, "SELECT a.name FROM pg_proc p, unnest(p.proargnames, p.proargmodes) WITH ORDINALITY a(name, mode, n) "
                + "WHERE p.oid = @name::regproc AND coalesce(a.mode, 'i') IN ('i', 'b') ORDER BY a.n").Cast<string>().ToList();

        /// <summary>The first column of a catalog query about the function that the command names.</summary>
        private static List<object> Catalog(DbCommand command, string query)
        {
            DbCommand catalog = ((StubConnection)command.Connection).Inner.CreateCommand();
            catalog.CommandText = query;
            DbParameter name = catalog.CreateParameter();
            name.ParameterName = "name";
            name.Value = command.CommandText;
            catalog.Parameters.Add(name);
            var values = new List<object>();
            using (DbDataReader reader = catalog.ExecuteReader())
                while (reader.Read()) values.Add(reader.GetValue(0));
            return values;
        }
    }
}
