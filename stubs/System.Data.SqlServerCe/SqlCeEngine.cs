// Replacement for SQL Server Compact's SqlCeEngine, which no registry serves for this machine:
// the database is an SQLite file, reached through Mono.Data.Sqlite.
using System;

namespace System.Data.SqlServerCe
{
    public class SqlCeEngine : IDisposable
    {
        private readonly string connectionString;

        public SqlCeEngine(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// Makes the database file named by the connection string's Data Source.
        /// </summary>
        public void CreateDatabase()
        {
            SqlCeConnection conn = new SqlCeConnection(connectionString);
            conn.Open();
            conn.Close();
        }

        public void Dispose()
        {
        }
    }
}
