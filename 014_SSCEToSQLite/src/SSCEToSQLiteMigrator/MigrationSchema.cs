/*
 * Decides which tables each migration mode copies, which target columns count as optional, and how
 * legacy values are converted or defaulted during the copy. Mode strings are compared
 * case-insensitively. IsSupportedMode accepts three modes, but GetTablesForMode returns table
 * lists only for "all" and "user-data". Any other mode, "patch" included, throws there.
 * ConvertLegacyValue rewrites a single legacy column. GetRequiredColumnDefault picks a fallback
 * from the column name and its type text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetExam.DataAccess.DB;

namespace SSCEToSQLiteMigrator
{
    internal static class MigrationSchema
    {
        public const string AllMode = "all";
        public const string UserDataMode = "user-data";
        public const string PatchMode = "patch";

        /// <summary>
        /// Content tables, listed in a fixed order that "all" mode keeps.
        /// </summary>
        private static readonly string[] ContentTables =
        {
            "TicketCategories",
            "QuestionCategories",
            "Images",
            "Tickets",
            "Questions",
            "Answers",
            "SystemRegistry"
        };

        private static readonly string[] UserTables =
        {
            "School",
            "Instructors",
            "Groups",
            "Students",
            "InstructorsToGroupsLinks",
            "Exam",
            "ExamQuestion",
            "ExamQuestionAnswers",
            "ExamStudents",
            "ExamArchive",
            "TestResults"
        };

        /// <summary>
        /// The set uses OrdinalIgnoreCase, so "name" and "NAME" match the same entry.
        /// </summary>
        private static readonly ISet<string> OptionalTargetColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "catalog_source",
            "ExamQuestionId",
            "Elapsed_bonus",
            "Student_id",
            "Birthday",
            "Inspector_id",
            "JobTitle",
            "JobStatus",
            "Workplace",
            "SchoolName",
            "SchoolInn",
            "SchoolLic",
            "fromDate",
            "toDate",
            "TicketCategories_id",
            "last_name",
            "first_name",
            "mid_name",
            "password",
            "doc_serial",
            "doc_number",
            "doc_dt",
            "doc_org",
            "card_number",
            "jobPlace",
            "firstName",
            "middleName",
            "lastName",
            "name",
            "inn",
            "lic",
            "lic_dt_begin",
            "lic_dt_end",
            "CategoryId",
            "ImageId",
            "Comments",
            "Ticket_id",
            "OriginalNum",
            "LastEdited",
            "instructors_id",
            "TestKind",
            "AnswerTime",
            "VALUE"
        };

        public static bool IsSupportedMode(string mode)
        {
            return string.Equals(mode, AllMode, StringComparison.OrdinalIgnoreCase)
                   || string.Equals(mode, UserDataMode, StringComparison.OrdinalIgnoreCase)
                   || string.Equals(mode, PatchMode, StringComparison.OrdinalIgnoreCase);
        }

        public static IEnumerable<string> GetTablesForMode(string mode)
        {
            if (string.Equals(mode, AllMode, StringComparison.OrdinalIgnoreCase))
            {
                // Concat puts every content table ahead of the user tables. Distinct drops
                // case-insensitive repeats, though the two lists share no names today.
                return ContentTables.Concat(UserTables).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            }

            if (string.Equals(mode, UserDataMode, StringComparison.OrdinalIgnoreCase))
            {
                // Returns the static UserTables array itself rather than a new sequence.
                return UserTables;
            }

            // Reached by "patch", null and any unknown mode.
            throw new ArgumentException("Unsupported mode: " + mode);
        }

        public static bool IsOptionalTargetColumn(string columnName)
        {
            return OptionalTargetColumns.Contains(columnName);
        }

        public static object ConvertLegacyValue(string tableName, string columnName, object value)
        {
            // Only Exam.metodik is rewritten. Null and DBNull are returned unchanged.
            // Convert.ToInt32 throws if the value cannot be read as an integer.
            if (string.Equals(tableName, "Exam", StringComparison.OrdinalIgnoreCase)
                && string.Equals(columnName, "metodik", StringComparison.OrdinalIgnoreCase)
                && value != null
                && !Convert.IsDBNull(value))
            {
                return LegacyTestProcedure.ConvertMetodikValue(Convert.ToInt32(value));
            }

            return value;
        }

        public static object GetRequiredColumnDefault(string tableName, string columnName, string columnType)
        {
            if (string.Equals(columnName, "id", StringComparison.OrdinalIgnoreCase)
                || string.Equals(columnName, "Id", StringComparison.OrdinalIgnoreCase))
            {
                // A column named id gets a fresh Guid whatever its declared type, because this
                // check runs before any type check.
                return Guid.NewGuid();
            }

            // A null type becomes "", which matches none of the type tests below. For example,
            // "DATETIME" lowers to "datetime" and yields DateTime.Now, since "date" is tested
            // before "int".
            var normalizedType = (columnType ?? string.Empty).ToLowerInvariant();
            if (string.Equals(columnName, "CreationTime", StringComparison.OrdinalIgnoreCase) || normalizedType.Contains("date"))
            {
                return DateTime.Now;
            }

            // The name checks let flag columns declared with an integer type return false instead
            // of 0, because this branch runs before the int test.
            if (normalizedType.Contains("bool")
                || string.Equals(columnName, "isRandomAnswersTicket", StringComparison.OrdinalIgnoreCase)
                || string.Equals(columnName, "isArchive", StringComparison.OrdinalIgnoreCase)
                || string.Equals(columnName, "IsArchive", StringComparison.OrdinalIgnoreCase)
                || string.Equals(columnName, "IsUserOwner", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Covers types such as "integer" or "bigint", which yield 0.
            if (normalizedType.Contains("int") || normalizedType.Contains("long"))
            {
                return 0;
            }

            // Only reached for types that are not date, bool, int or long. For example,
            // SystemRegistry.KEY of type "nvarchar" gets "UNKNOWN".
            if (string.Equals(tableName, "SystemRegistry", StringComparison.OrdinalIgnoreCase)
                && string.Equals(columnName, "KEY", StringComparison.OrdinalIgnoreCase))
            {
                return "UNKNOWN";
            }

            // Any remaining column, such as a text column in another table, gets an empty string.
            return string.Empty;
        }
    }
}
