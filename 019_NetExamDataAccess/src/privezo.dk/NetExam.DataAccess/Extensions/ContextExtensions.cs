/*
 * Finds the table name EF uses for an entity type. It builds the SQL for a query over the whole
 * set and takes the text between FROM and AS. The DbContext overload reaches the ObjectContext
 * overload through IObjectContextAdapter.
 */
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Text.RegularExpressions;

namespace NetExam.DataAccess.Extensions
{
    public static class ContextExtensions
    {
        public static string GetTableName<T>(this DbContext context) where T : class
        {
            return GetTableName<T>(((IObjectContextAdapter)context).ObjectContext);
        }
        public static string GetTableName<T>(this ObjectContext context) where T : class
        {

            // ToTraceString only produces the SELECT text and does not run the query. On SQL
            // Server it has the form "... FROM [dbo].[ExamArchive] AS [Extent1]", so the result
            // keeps its schema and brackets: "[dbo].[ExamArchive]".
            string sql = context.CreateObjectSet<T>().ToTraceString();

            Regex regex = new Regex("FROM\\s+(?<table>.+)\\s+AS");
            Match match = regex.Match(sql);

            // When the pattern finds no match, the group is unsuccessful and its Value is an empty
            // string, not null.
            string table = match.Groups["table"].Value;
            return table;
        }
    }
   
}
