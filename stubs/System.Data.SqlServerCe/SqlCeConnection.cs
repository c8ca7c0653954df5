// Replacement for SQL Server Compact's SqlCeConnection, which no registry serves for this machine:
// one SQLite connection, reached through Mono.Data.Sqlite, shared by every thread that uses it.
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection
    {
        internal readonly SqliteConnection Sqlite;

        /// <param name="connectionString">"Data Source = path" names the database file</param>
        public SqlCeConnection(string connectionString)
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = connectionString.Substring(connectionString.IndexOf('=') + 1).Trim();
            Sqlite = new SqliteConnection(builder.ConnectionString);
        }

        public void Open()
        {
            lock (this)
            {
                Sqlite.Open();
                // SQL Server Compact flushes its commits to the file every few seconds, not at each one.
                using (SqliteCommand cmd = Sqlite.CreateCommand())
                {
                    cmd.CommandText = "PRAGMA synchronous = OFF";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void Close()
        {
            lock (this)
            {
                Sqlite.Close();
            }
        }

        public SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(this);
        }
    }
}
