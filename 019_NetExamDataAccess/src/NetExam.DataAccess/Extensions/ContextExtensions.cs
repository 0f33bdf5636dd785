/*
 * Finds the table an entity type maps to: it asks Entity Framework for the SQL of a query over the
 * whole entity set and cuts the name out of its FROM clause.
 */
namespace Dorleria.NetExam.Extensions
{
    using System.Data.Entity;
    using System.Data.Entity.Core.Objects;
    using System.Data.Entity.Infrastructure;
    using System.Text.RegularExpressions;

    public static class ContextExtensions
    {
        /// <summary>
        /// Unwraps the DbContext to its ObjectContext and hands the work to the overload below.
        /// </summary>
        public static string GetTableName<T>(this DbContext context) where T : class
        {
            ObjectContext objectContext = ((IObjectContextAdapter)context).ObjectContext;
            return GetTableName<T>(objectContext);
        }

        public static string GetTableName<T>(this ObjectContext context) where T : class
        {
            string sql = context.CreateObjectSet<T>().ToTraceString();
            // The capture runs from FROM to the last following AS, so "... FROM [Exams] AS
            // [Extent1]" yields "[Exams]" with the provider's quoting kept. If nothing matches,
            // the result is an empty string.
            Regex regex = new Regex(@"FROM\s+(?<table>.+)\s+AS");
            var match = regex.Match(sql);

            string table = match.Groups["table"].Value;
            return table;
        }
    }
}
