/*
 * Builds the Answers adapter's single read command: it selects every column in Columns, each
 * qualified by table name, and joins to Questions so only answers whose question has isReadOnly =
 * 0 come back. The command runs on the adapter's Connection.
 */
namespace Dorleria.RalviDor.DB.DataSet.DataAdapters {
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlServerCe;
    using System.Text;
    using global::Dorleria.RalviDor.DB.DataSet.Tables;
    using global::Dorleria.RalviDor.DB.DataSet.Tables.Rows;

    /// <summary>
    /// Represents the connection and commands used to retrieve and save data. 
    /// </summary>
    internal class AnswersTableAdapter : TableAdapterBase<AnswersDataTable, AnswersRow> {

        public AnswersTableAdapter(string connectionString)
            : base("Answers", connectionString) {
        }

        protected override SqlCeCommand[] InitCommandCollection() {
            SqlCeCommand[] commands = new SqlCeCommand[1];

            commands[0]
                = new SqlCeCommand() {
                    Connection = this.Connection,
                    CommandType = CommandType.Text,
                };

            StringBuilder selectSql = new StringBuilder("SELECT ");

            // The flag puts ", " before every column except the first, so columns id and text give
            // [Answers].[id], [Answers].[text].
            bool first = true;

            foreach (string column in Columns.Keys) {
                if (!first) {
                    selectSql.Append(", ");
                }

                // Qualifying each column stops any name that Questions also has from becoming
                // ambiguous once the join is added.
                selectSql
                    .Append("[")
                    .Append(TableName)
                    .Append("].");
                selectSql
                    .Append("[")
                    .Append(column)
                    .Append("]");

                first = false;
            }

            selectSql
                .Append(" FROM [")
                .Append(TableName)
                .Append("]");
            // The inner join also acts as a filter: an answer with no matching Questions row is
            // dropped.
            selectSql
                .Append(" INNER JOIN [Questions] ON [Answers].[questionId] = [Questions].[id]")
                .Append(" AND [Questions].[isReadOnly] = 0");

            commands[0].CommandText = selectSql.ToString();

            return commands;
        }
    }
}
