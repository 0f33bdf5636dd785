// Stand-in for SQL Server Compact 4.0 (Windows-only, not served): SqlCeInvalidDatabaseFormatException.
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    [Serializable]
    public class SqlCeInvalidDatabaseFormatException : SqlCeException
    {
        public SqlCeInvalidDatabaseFormatException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
