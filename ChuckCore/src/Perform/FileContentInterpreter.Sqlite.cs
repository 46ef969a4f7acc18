using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ChuckCore.Model.Patterns;
using Microsoft.Data.Sqlite;
using Action = ChuckCore.Model.Enums.Action;

namespace ChuckCore.Perform
{
    internal static partial class FileContentInterpreter
    {
        /// <summary>
        /// A text value in a table of an SQLite database that the regex matches.
        /// </summary>
        private struct SqliteFinding
        {
            public string Table;
            public string Column;
            public string Value;
        }

        /// <summary>
        /// Counts matching cells, so a row with two matching columns counts twice.
        /// ChangeSqliteFindings counts changed rows instead.
        /// </summary>
        private static int CountSqliteFindings(CFileContentPattern pattern, string path)
        {
            using (SqliteConnection connection = OpenSqlite(path))
            {
                return SqliteFindings(pattern, connection).Count;
            }
        }

        /// <summary>
        /// DELETE deletes the rows that hold a finding, otherwise each finding's value changes as
        /// in REGULAR_EXPRESSION (ChangeMatch). Rows are found by the value, so equal values in a
        /// column change together. Returns the number of rows changed.
        /// </summary>
        private static int ChangeSqliteFindings(CFileContentPattern pattern, string path)
        {
            Regex regex = new Regex(pattern.ContentRegex);
            int changed = 0;
            using (SqliteConnection connection = OpenSqlite(path))
            {
                // All findings are read before anything changes, so no reader is open during the
                // updates. Distinct compares Table, Column and Value together. Equal values in one
                // column become one statement, which already covers every such row.
                foreach (SqliteFinding finding in SqliteFindings(pattern, connection).Distinct())
                {
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        // Table and column names come from the database itself and can't be
                        // parameters, so they are quoted instead.
                        string table = QuoteSqliteName(finding.Table);
                        string column = QuoteSqliteName(finding.Column);
                        if (pattern.ReplaceRegexAction == Action.DELETE)
                        {
                            command.CommandText = "DELETE FROM " + table + " WHERE " + column + " = @value";
                        }
                        else
                        {
                            command.CommandText = "UPDATE " + table + " SET " + column + " = @replacement WHERE " + column + " = @value";
                            // The replacement is computed once from the value and written to every
                            // row holding that value in the column.
                            command.Parameters.AddWithValue("@replacement", regex.Replace(finding.Value, match => ChangeMatch(pattern, match)));
                        }
                        command.Parameters.AddWithValue("@value", finding.Value);
                        // Adds the rows affected. If a row matched in two columns, the first
                        // DELETE removes it and the second finding adds 0.
                        changed += command.ExecuteNonQuery();
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// Opens the existing database (without pooling, so the file is let go on Dispose).
        /// </summary>
        private static SqliteConnection OpenSqlite(string path)
        {
            // ReadWrite doesn't create a missing file, so opening fails instead.
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadWrite, Pooling = false };
            SqliteConnection connection = new SqliteConnection(builder.ToString());
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Each text value of the database's tables that the regex matches.
        /// </summary>
        private static List<SqliteFinding> SqliteFindings(CFileContentPattern pattern, SqliteConnection connection)
        {
            Regex regex = new Regex(pattern.ContentRegex);
            List<string> tables = new List<string>();
            // Only real tables: views and SQLite's own sqlite_ tables are skipped.
            using (SqliteCommand command = new SqliteCommand("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'", connection))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    tables.Add(reader.GetString(0));
                }
            }
            List<SqliteFinding> findings = new List<SqliteFinding>();
            foreach (string table in tables)
            {
                using (SqliteCommand command = new SqliteCommand("SELECT * FROM " + QuoteSqliteName(table), connection))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        for (int column = 0; column < reader.FieldCount; column++)
                        {
                            // Only TEXT values count; numbers, blobs and NULL give no string and
                            // are skipped.
                            string value = reader.GetValue(column) as string;
                            if (value != null && regex.IsMatch(value))
                            {
                                findings.Add(new SqliteFinding { Table = table, Column = reader.GetName(column), Value = value });
                            }
                        }
                    }
                }
            }
            return findings;
        }

        private static string QuoteSqliteName(string name)
        {
            // Embedded quotes are doubled, e.g. my"t becomes "my""t".
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
