/*
 * Loads Answers with one SELECT joined to Questions, keeping only answers whose question has
 * isReadOnly = 0; answers with no matching question are dropped by the inner join.
 */
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using System.Text;
using Dorleria.NetExam.DB.DataSet.Tables;
using Dorleria.NetExam.Logging;

namespace Dorleria.NetExam.DB.DataSet.DataAdapters {
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    internal class AnswersTableAdapter : TableAdapterBase<AnswersDataTable, Rows.AnswersRow> {

        public AnswersTableAdapter() : base("Answers") {
        }

        /// <summary>
        /// Replaces the base command set with a single SELECT whose column list follows the order
        /// of Columns.Keys.
        /// </summary>
        protected override SqlCeCommand[] InitCommandCollection() {
            var select = new SqlCeCommand {
                Connection = this.Connection,
                CommandType = CommandType.Text
            };

            var sb = new StringBuilder("SELECT ");

            var first = true;
            foreach (var name in Columns.Keys) {
                if (!first) sb.Append(", ");
                // Each column is prefixed with the table name so that names also present in
                // Questions stay unambiguous in the join; columns a and b give SELECT
                // [Answers].[a], [Answers].[b].
                sb.Append("[").Append(TableName).Append("].");
                sb.Append("[").Append(name).Append("]");
                first = false;
            }
            sb.Append(" FROM ").Append("[").Append(TableName).Append("]");
            sb.Append(" INNER JOIN [Questions]");
            sb.Append(" ON [Answers].[questionId] = [Questions].[id]");
            sb.Append(" AND [Questions].[isReadOnly] = 0");

            select.CommandText = sb.ToString();

            return new[] { select };
        }
    }
}
