/*
 * Each Db instance owns one fresh folder; Make writes a file there by running the schema script
 * followed by any extra statements as one command, and Read flattens a query's first column into a
 * string for asserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;

namespace DBUpdater.Tests
{
    /// <summary>
    /// Makes database files from src/schema.sql in a new temp folder and reads them back.
    /// </summary>
    class Db
    {
        /// <summary>
        /// A GUID without dashes makes the folder unique per instance, so tests never share files.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "DBUpdaterTests_" + Guid.NewGuid().ToString("N"));

        public Db() { Directory.CreateDirectory(Dir); }

        public string Make(string name, string rows = "")
        {
            string path = Path.Combine(Dir, name);
            // schema.sql is read from the test output folder, so it must be copied there; the
            // extra rows run after the schema in the same batch.
            Run(path, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")) + rows, false);
            return path;
        }

        /// <summary>The first column of every row, joined by commas.</summary>
        public static string Read(string path, string sql)
        {
            return Run(path, sql, true);
        }

        static string Run(string path, string sql, bool read)
        {
            // Unlike the adapter, this connection string has no FailIfMissing, which is how Make
            // creates new files.
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + path))
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                conn.Open();
                cmd.CommandText = sql;
                // Write mode returns the affected-row count as text, which Make discards.
                if (!read) return cmd.ExecuteNonQuery().ToString();
                List<string> values = new List<string>();
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read()) values.Add(reader.GetValue(0).ToString());
                }
                // A query with no rows gives "", which the tests compare against directly.
                return string.Join(",", values);
            }
        }
    }
}
