/*
 * Loads Questions with one SELECT over its columns that skips rows marked isReadOnly; the Answers
 * adapter applies the same filter in its join, so answers are loaded only for the questions loaded
 * here.
 */
using System.ComponentModel;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using System.Text;
using Dorleria.NetExam.DB.DataSet.Tables;
using Dorleria.NetExam.Logging;

namespace Dorleria.NetExam.DB.DataSet.DataAdapters
{
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [DataObject(true)]
    internal class QuestionsTableAdapter : TableAdapterBase<QuestionsDataTable, Rows.QuestionsRow>
    {
        public QuestionsTableAdapter() : base("Questions")
        {
        }

        /// <summary>
        /// Builds a single SELECT from Columns.Keys in their order, replacing the base command set.
        /// </summary>
        protected override SqlCeCommand[] InitCommandCollection()
        {
            var select = new SqlCeCommand
            {
                Connection = this.Connection,
                CommandType = CommandType.Text
            };

            var sb = new StringBuilder("SELECT ");

            var first = true;
            foreach (var name in Columns.Keys)
            {
                // A comma goes before every column except the first, so columns a and b give
                // SELECT [a], [b] FROM [Questions].
                if (!first) sb.Append(", ");
                sb.Append("[").Append(name).Append("]");
                first = false;
            }
            sb.Append(" FROM ").Append("[").Append(TableName).Append("]");
            sb.Append(" WHERE [isReadOnly] = 0");

            select.CommandText = sb.ToString();

            return new[] { select };
        }
    }
}
