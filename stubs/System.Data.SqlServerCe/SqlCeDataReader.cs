// Replacement for SQL Server Compact's SqlCeDataReader, which no registry serves for this machine:
// reads the rows that SqlCeCommand took from SQLite, converting each value to the type asked for.
using System.Collections.Generic;

namespace System.Data.SqlServerCe
{
    public class SqlCeDataReader : IDisposable
    {
        private readonly List<object[]> rows;
        private int current = -1;

        internal SqlCeDataReader(List<object[]> rows)
        {
            this.rows = rows;
        }

        public bool Read()
        {
            return ++current < rows.Count;
        }

        /// <summary>
        /// SqlCeDataReader throws InvalidCastException here unless the column is tinyint.
        /// </summary>
        public byte GetByte(int ordinal)
        {
            return Convert.ToByte(rows[current][ordinal]);
        }

        public string GetString(int ordinal)
        {
            return (string)rows[current][ordinal];
        }

        public int GetInt32(int ordinal)
        {
            return Convert.ToInt32(rows[current][ordinal]);
        }

        public DateTime GetDateTime(int ordinal)
        {
            return Convert.ToDateTime(rows[current][ordinal]);
        }

        public void Dispose()
        {
        }
    }
}
