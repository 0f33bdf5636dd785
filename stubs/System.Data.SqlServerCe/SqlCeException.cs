// Stand-in for SQL Server Compact 4.0 (Windows-only, not served): SqlCeException.
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    [Serializable]
    public class SqlCeException : DbException
    {
        public SqlCeException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
