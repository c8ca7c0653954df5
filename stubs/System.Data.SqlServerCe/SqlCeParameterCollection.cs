// Replacement for SQL Server Compact's parameters, which no registry serves for this machine:
// each is bound by name to the SQLite statement when its command runs.
using System.Collections.Generic;

namespace System.Data.SqlServerCe
{
    public class SqlCeParameterCollection : List<SqlCeParameter>
    {
        public SqlCeParameter this[string parameterName]
        {
            get { return Find(p => p.ParameterName == parameterName); }
        }

        public SqlCeParameter Add(string parameterName, SqlDbType type)
        {
            SqlCeParameter p = new SqlCeParameter(parameterName);
            Add(p);
            return p;
        }

        /// <param name="size">not kept: SQLite keeps a value whole, and the callers cut theirs to size</param>
        public SqlCeParameter Add(string parameterName, SqlDbType type, int size)
        {
            return Add(parameterName, type);
        }
    }

    public class SqlCeParameter
    {
        internal readonly string ParameterName;

        internal SqlCeParameter(string parameterName)
        {
            ParameterName = parameterName;
        }

        public object Value { get; set; }
    }
}
