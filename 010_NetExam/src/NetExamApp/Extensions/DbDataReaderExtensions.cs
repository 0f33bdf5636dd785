/*
 * Extension that reads the column names of a data reader's current result set into an array in
 * ordinal order.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace Dorleria.NetExam.Extensions
{
    public static class DbDataReaderExtensions
    {
        public static IReadOnlyList<string> GetColumnNames(this DbDataReader reader)
        {
            var cnt = reader.FieldCount;
            var result = new string[cnt];

            // Index i is the column ordinal, so result[i] names column i; a reader with no fields
            // gives an empty list.
            for (int i = 0; i < cnt; ++i)
            {
                result[i] = reader.GetName(i);
            }

            return result;
        }
    }
}
