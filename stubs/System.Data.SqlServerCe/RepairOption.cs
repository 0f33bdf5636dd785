// Stand-in for SQL Server Compact 4.0 (Windows-only, not served): RepairOption.

namespace System.Data.SqlServerCe
{
    public enum RepairOption
    {
        RecoverAllPossibleRows
    }
}
