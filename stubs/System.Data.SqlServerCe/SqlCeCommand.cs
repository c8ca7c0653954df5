// Replacement for SQL Server Compact's SqlCeCommand, which no registry serves for this machine:
// runs its SQL on SQLite through Mono.Data.Sqlite. A query's rows are read whole, so that its
// readers stay open side by side and the command may run again while one is open, as on the phone.
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeCommand : IDisposable
    {
        private readonly SqlCeConnection connection;
        private readonly SqlCeParameterCollection parameters = new SqlCeParameterCollection();

        internal SqlCeCommand(SqlCeConnection connection)
        {
            this.connection = connection;
        }

        public string CommandText { get; set; }

        public SqlCeParameterCollection Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// Nothing to do: SQLite compiles the statement each time it runs.
        /// </summary>
        public void Prepare()
        {
        }

        public int ExecuteNonQuery()
        {
            lock (connection)
            {
                using (SqliteCommand cmd = Bind())
                {
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <returns>the first column of the first row, null when there is none; COUNT(*) as an int</returns>
        public object ExecuteScalar()
        {
            List<object[]> rows = Run();
            if (rows.Count == 0)
            {
                return null;
            }
            object value = rows[0][0];
            // Any integer column comes back as an int here, and a value beyond Int32 throws
            // OverflowException; SQL Server Compact returns a bigint column as long.
            return value is long ? Convert.ToInt32(value) : value;
        }

        public SqlCeDataReader ExecuteReader()
        {
            return new SqlCeDataReader(Run());
        }

        /// <summary>
        /// Nothing to release: each run's SQLite statement is disposed when it ends.
        /// </summary>
        public void Dispose()
        {
        }

        private List<object[]> Run()
        {
            List<object[]> rows = new List<object[]>();
            lock (connection)
            {
                using (SqliteCommand cmd = Bind())
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        private SqliteCommand Bind()
        {
            SqliteCommand cmd = connection.Sqlite.CreateCommand();
            cmd.CommandText = CommandText;
            foreach (SqlCeParameter p in parameters)
            {
                object value = p.Value;
                if (value is char)
                {
                    value = value.ToString();   // a score is stored and compared as a one-letter string
                }
                cmd.Parameters.AddWithValue(p.ParameterName, value ?? DBNull.Value);
            }
            return cmd;
        }
    }
}
