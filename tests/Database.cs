using System;
using System.Configuration;

namespace DataAccessTests
{
    /// <summary>The local PostgreSQL that stubs/postgres.sh makes ready, and the test tables.</summary>
    internal static class Database
    {
        public const string ConnectionString = "Host=127.0.0.1;Port=5432;Username=em;Password=em;Database=em";

        /// <summary>A table (id, name) holding (1, Ann) and (2, Bob), with functions named after it whose arguments are prefix + column.</summary>
        public static string Schema(string table, string prefix) => $@"
            DROP TABLE IF EXISTS {table} CASCADE;
            CREATE TABLE {table} (id int PRIMARY KEY, name text);
            INSERT INTO {table} VALUES (1, 'Ann'), (2, 'Bob');
            CREATE OR REPLACE FUNCTION {table}_name({prefix}id int) RETURNS text LANGUAGE sql AS $$ SELECT name FROM {table} WHERE id = $1 $$;
            CREATE OR REPLACE FUNCTION {table}_from({prefix}id int) RETURNS SETOF {table} LANGUAGE sql AS $$ SELECT * FROM {table} WHERE id >= $1 ORDER BY id $$;
            CREATE OR REPLACE FUNCTION {table}_insert({prefix}id int, {prefix}name text) RETURNS void LANGUAGE sql AS $$ INSERT INTO {table} VALUES ($1, $2) $$;
            CREATE OR REPLACE FUNCTION {table}_update({prefix}id int, {prefix}name text) RETURNS void LANGUAGE sql AS $$ UPDATE {table} SET name = $2 WHERE id = $1 $$;
            CREATE OR REPLACE FUNCTION {table}_delete({prefix}id int) RETURNS void LANGUAGE sql AS $$ DELETE FROM {table} WHERE id = $1 $$;";

        /// <summary>
        /// Lazy runs the body once however many tests call Configure, and its default mode keeps
        /// parallel test classes from writing the file together.
        /// </summary>
        private static readonly Lazy<bool> Configured = new Lazy<bool>(() =>
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            foreach (string name in new[] { "SqlDefault", "Default" })
            {
                // Removing first makes the new entry replace one that the file may already hold
                // under that name.
                config.ConnectionStrings.ConnectionStrings.Remove(name);
                config.ConnectionStrings.ConnectionStrings.Add(new ConnectionStringSettings(name, ConnectionString));
            }
            config.Save();
            // Without the refresh, ConfigurationManager would go on serving the cached section
            // from before the save.
            ConfigurationManager.RefreshSection("connectionStrings");
            return true;
        });

        /// <summary>Puts the connection strings "SqlDefault" and "Default" into this program's config file, where the default constructors read them.</summary>
        public static void Configure() => _ = Configured.Value;
    }
}
