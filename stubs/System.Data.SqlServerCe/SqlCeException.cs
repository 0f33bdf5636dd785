// Stand-in for SQL Server Compact 4.0's SqlCeException and SqlCeInvalidDatabaseFormatException (Windows-only, not served).
namespace System.Data.SqlServerCe
{
    using System.Data.Common;

    [Serializable]
    public class SqlCeException : DbException
    {
        public SqlCeException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    [Serializable]
    public class SqlCeInvalidDatabaseFormatException : SqlCeException
    {
        public SqlCeInvalidDatabaseFormatException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
