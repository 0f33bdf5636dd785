/*
 * Builds the Questions adapter's single read command, which selects every column in Columns from
 * the table and keeps only rows with isReadOnly = 0. The command runs on the adapter's Connection.
 */
namespace Dorleria.RalviDor.DB.DataSet.DataAdapters {
    using System.ComponentModel;
    using System.Data;
    using System.Data.SqlServerCe;
    using System.Text;
    using global::Dorleria.RalviDor.DB.DataSet.Tables;
    using global::Dorleria.RalviDor.DB.DataSet.Tables.Rows;

    /// <summary>
    /// Represents the connection and commands used to retrieve and save data. 
    /// </summary>
    [global::System.ComponentModel.DataObjectAttribute(true)]
    internal class QuestionsTableAdapter : TableAdapterBase<QuestionsDataTable, QuestionsRow> {
        public QuestionsTableAdapter(string connectionString) : base("Questions", connectionString) {}

        protected override SqlCeCommand[] InitCommandCollection() {
            SqlCeCommand[] commands = new SqlCeCommand[1];

            commands[0] = new SqlCeCommand {
                Connection = Connection, 
                CommandType = CommandType.Text
            };

            StringBuilder selectSql = new StringBuilder("SELECT ");

            // The flag prevents a leading comma, so columns id and text give [id], [text].
            bool first = true;

            foreach (string column in Columns.Keys) {
                if (!first) {
                    selectSql.Append(", ");
                }

                // Names stay unqualified here because the query reads one table with no join.
                selectSql.Append("[").Append(column).Append("]");

                first = false;
            }

            selectSql.Append(" FROM [").Append(TableName).Append("]");
            // This matches the read-only condition in the Answers adapter's join, so both adapters
            // load data only for questions that are not read-only.
            selectSql.Append(" WHERE [isReadOnly] = 0");

            commands[0].CommandText = selectSql.ToString();

            return commands;
        }
    }
}
