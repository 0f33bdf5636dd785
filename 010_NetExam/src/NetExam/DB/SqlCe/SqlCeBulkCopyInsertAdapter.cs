/*
 * Row-by-row reader contract for bulk inserts: advance with Read or SkipRow, then read fields by
 * column index.
 */
using System;

namespace Dorleria.NetExam.DB.SqlCe
{
    internal interface ISqlCeBulkCopyInsertAdapter
    {
        int FieldCount { get; }
        string FieldName(int column);
        Object Get(int column);
        bool Read();
        bool SkipRow();
    }
}
