/*
 * Saves rows of the Students table through a SQL Server Compact data adapter, changing how rows
 * are written depending on the schema version given at construction. For versions 5 and below, the
 * insert and update commands are built here: they leave out the midname and firstname columns and
 * write lastname into a column named name. Newer versions use the base class commands unchanged.
 * Before saving, Update compares the data table's version with the adapter's version and brings
 * the schemas in line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlServerCe;
using System.Runtime.CompilerServices;
using System.Text;

namespace Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB {
    [DataObject(true)]
    public class StudentsTableAdapter : TableAdapterBase<StudentsDataTable, StudentsRow> {
        /// <summary>
        /// Schema version of the target database; values above 5 select the base class commands.
        /// </summary>
        private readonly int _version;

        public StudentsTableAdapter(int version, string connectionString)
            : base("Students", connectionString) {
            _version = version;
        }

        protected override void InitInsertCommand(SqlCeDataAdapter adapter) {
            if(_version > 5) {
                base.InitInsertCommand(adapter);
                return;
            }

            // Statement text and numbered parameters are built in one pass over Columns, so each
            // @pN matches the Nth column kept.
            adapter.InsertCommand = new SqlCeCommand {
                Connection = Connection,
                CommandType = CommandType.Text,
            };
            StringBuilder value = new StringBuilder("INSERT INTO [").Append(TableName).Append("] (");
            StringBuilder value2 = new StringBuilder(" VALUES (");
            int num = 0;
            foreach(KeyValuePair<string, Type> column in Columns) {
                string key = column.Key;
                // Older schemas have no separate first or middle name columns, so these values are
                // not written.
                if(key == "midname" || key == "firstname") {
                    continue;
                }

                // Only the SQL column name changes; the parameter below still reads from the
                // lastname source column.
                if(key == "lastname") {
                    key = "name";
                }

                if(num > 0) {
                    value2.Append(", ");
                    value.Append(", ");
                }

                value.Append("[").Append(key).Append("]");
                value2.Append("@p").Append(num);
                // Example: with columns id, lastname, firstname, age in that order, this produces
                // INSERT INTO [Students] ([id], [name], [age]) VALUES (@p0, @p1, @p2).
                adapter.InsertCommand.Parameters.Add(
                    new SqlCeParameter("@p" + num, GetDbTypeByClrType(column.Value), 0,
                                       ParameterDirection.Input, isNullable: true, 0, 0, column.Key,
                                       DataRowVersion.Current, null));
                num++;
            }
            value2.Append(")");
            value.Append(") ").Append(value2.ToString());
            adapter.InsertCommand.CommandText = value.ToString();
        }

        protected override void InitUpdateCommand(SqlCeDataAdapter adapter) {
            if(_version > 5) {
                base.InitUpdateCommand(adapter);
                return;
            }

            adapter.UpdateCommand = new SqlCeCommand {
                Connection = Connection,
                CommandType = CommandType.Text,
            };
            StringBuilder value = new StringBuilder("UPDATE [").Append(TableName).Append("] SET ");
            int num = 0;
            foreach(KeyValuePair<string, Type> column in Columns) {
                string key = column.Key;
                if(key == "midname" || key == "firstname") {
                    continue;
                }

                if(key == "lastname") {
                    key = "name";
                }

                if(num > 0) {
                    value.Append(", ");
                }

                // The id column is in Columns, so it also appears in the SET list.
                value.Append("[").Append(key).Append("] = @p").Append(num);
                adapter.UpdateCommand.Parameters.Add(
                    new SqlCeParameter("@p" + num, GetDbTypeByClrType(column.Value), 0,
                                       ParameterDirection.Input, isNullable: true, 0, 0, column.Key,
                                       DataRowVersion.Current, null));
                num++;
            }

            // The key parameter takes the next free index: with three kept columns, @p3 reads the
            // row's id.
            value.Append(" WHERE ([id] = @p").Append(num).Append(")");
            Type type = Columns["id"];
            adapter.UpdateCommand.Parameters.Add(new SqlCeParameter("@p" + num, GetDbTypeByClrType(type), 0,
                                                                    ParameterDirection.Input, isNullable: true, 0, 0,
                                                                    "id", DataRowVersion.Current, null));
            adapter.UpdateCommand.CommandText = value.ToString();
        }

        /// <summary>
        /// The side with the lower version is updated: a newer table updates the adapter, and an
        /// older table updates itself before the base save runs.
        /// </summary>
        public override int Update(StudentsDataTable dataTable) {
            if(dataTable.Version > _version) {
                UpdateDataSchema();
            } else if(dataTable.Version < _version) {
                dataTable.UpdateDataSchema();
            }

            return base.Update(dataTable);
        }

        private void UpdateDataSchema() { }
    }
}
