/*
 * Reads and writes the Students table through the shared adapter base, supporting two column
 * layouts chosen by the constructor flag. With the flag set, insert and update commands come
 * unchanged from the base class. With it clear, they are built here for a layout that has one
 * [name] column in place of separate first, middle and last names. Update first reconciles the
 * data table's layout with the adapter's before saving through the base.
 */
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Linq;
using System.Text;
using Dorleria.NetExam.DB.DataSet.Tables;
using Dorleria.NetExam.Infrastructure.Collections;
using Dorleria.NetExam.Logging.Dorleria.NetExam.Logging;
using Dorleria.Toolkit.Extensions;

using DataTable = System.Data.DataTable;


namespace Dorleria.NetExam.DB.DataSet.DataAdapters {
    [DataObject(true)]
    public class StudentsTableAdapter : TableAdapterBase<StudentsDataTable, Rows.StudentsRow> {
        /// <summary>
        /// Fixed at construction; decides which command builders run and how Update reconciles
        /// layouts.
        /// </summary>
        private readonly bool _useNewDataSchema;

        public StudentsTableAdapter(bool useNewDataSchema) : base("Students") {
            _useNewDataSchema = useNewDataSchema;
        }


        protected override void InitInsertCommand(SqlCeDataAdapter adapter) {
            if (_useNewDataSchema) {
                base.InitInsertCommand(adapter);
            }
            else
            {
                // Uses the adapter's shared connection, so the command runs wherever the base
                // opens it.
                adapter.InsertCommand = new SqlCeCommand {
                    Connection = Connection,
                    CommandType = CommandType.Text
                };

                var sbStmt = new StringBuilder("INSERT INTO [").Append(TableName).Append("] (");
                var sbValues = new StringBuilder(" VALUES (");
                // Counts only the columns that are kept, so parameter numbers stay gapless after
                // skipped columns.
                var first = 0;
                foreach (var column in Columns) {
                    var columnName = column.Key;
                    if ("midname" == columnName || "firstname" == columnName)
                        continue;

                    // Only the SQL column name changes; the parameter below still reads its value
                    // from lastname.
                    if("lastname" == columnName) columnName = "name";

                    if (first > 0) {
                        sbValues.Append(", ");
                        sbStmt.Append(", ");
                    }

                    sbStmt.Append("[").Append(columnName).Append("]");

                    sbValues.Append("@p").Append(first);

                    adapter.InsertCommand.Parameters.Add(new SqlCeParameter("@p" + first,
                        GetDbTypeByClrType(column.Value), 0, ParameterDirection.Input,
                        true, 0, 0, column.Key, DataRowVersion.Current, null));
                    ++first;
                }
                sbValues.Append(")");
                // Closes the column list and adds the VALUES clause built in parallel, keeping
                // both lists the same length.
                sbStmt.Append(") ").Append(sbValues.ToString());

                adapter.InsertCommand.CommandText = sbStmt.ToString();
            }
        }

        /// <summary>
        /// Builds the old-layout UPDATE with the same skipping and renaming as the insert; id stays
        /// in the SET list.
        /// </summary>
        protected override void InitUpdateCommand(SqlCeDataAdapter adapter) {
            if (_useNewDataSchema) {
                base.InitUpdateCommand(adapter);
            }
            else
            {
                adapter.UpdateCommand = new SqlCeCommand {
                    Connection = Connection,
                    CommandType = CommandType.Text
                };

                var sb = new StringBuilder("UPDATE [").Append(TableName).Append("] SET ");

                var first = 0;
                foreach (var column in Columns) {
                    var columnName = column.Key;
                    if ("midname" == columnName || "firstname" == columnName)
                        continue;

                    if ("lastname" == columnName) columnName = "name";

                    if (first > 0) sb.Append(", ");
                    sb.Append("[").Append(columnName).Append("] = @p").Append(first);

                    adapter.UpdateCommand.Parameters.Add(new SqlCeParameter("@p" + first,
                            GetDbTypeByClrType(column.Value), 0, ParameterDirection.Input,
                            true, 0, 0, column.Key, DataRowVersion.Current, null));

                    ++first;
                }
                // The key parameter takes the next free number, so with three kept columns the
                // clause is WHERE ([id] = @p3).
                sb.Append(" WHERE ([id] = @p").Append(first).Append(")");
                var idClrType = Columns["id"];

                adapter.UpdateCommand.Parameters.Add(new SqlCeParameter("@p" + first,
                        GetDbTypeByClrType(idClrType), 0, ParameterDirection.Input,
                        true, 0, 0, "id", DataRowVersion.Current, null));

                adapter.UpdateCommand.CommandText = sb.ToString();
            }
        }

        /// <summary>
        /// When the table uses the old layout and the adapter the new one, the table converts
        /// itself before the base saves it.
        /// </summary>
        public override int Update(StudentsDataTable dataTable) {
            if (dataTable.UsesNewDataSchema && !_useNewDataSchema) {
                UpdateDataSchema();
            }
            else if (!dataTable.UsesNewDataSchema && _useNewDataSchema){
                dataTable.UpdateDataSchema();
            }
            
            return base.Update(dataTable);
        }

        void UpdateDataSchema() {

        }
    }
}
