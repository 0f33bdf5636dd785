namespace Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB {
    
    
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [global::System.ComponentModel.DataObjectAttribute(true)]
    public class ExamStudentsTableAdapter : TableAdapterBase<ExamStudentsDataTable, ExamStudentsRow> {
        public ExamStudentsTableAdapter() : base("ExamStudents") { }
    }
    
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [global::System.ComponentModel.DataObjectAttribute(true)]
    public class ExamTableAdapter : TableAdapterBase<ExamDataTable, ExamRow> {
        public ExamTableAdapter() : base("Exam") { }
    }
    
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [global::System.ComponentModel.DataObjectAttribute(true)]
    public class GroupsTableAdapter : TableAdapterBase<GroupsDataTable, GroupsRow> {
        public GroupsTableAdapter() : base("Groups") { }
    }
    
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [global::System.ComponentModel.DataObjectAttribute(true)]
    public class InstructorsTableAdapter : TableAdapterBase<InstructorsDataTable, InstructorsRow> {

        internal void DeleteNonAdminUsers()
        {
            using (var cmd = this.Connection.CreateCommand())
            {
                cmd.Transaction = this.Transaction;
                cmd.CommandText = "DELETE FROM "+ this.TableName + " WHERE usertype <> -1" ;
                cmd.ExecuteNonQuery();
            }
        }

    public InstructorsTableAdapter() : base("Instructors") { }
    }
    
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [global::System.ComponentModel.DataObjectAttribute(true)]
    public class InstructorsToGroupsLinksTableAdapter : TableAdapterBase<InstructorsToGroupsLinksDataTable, InstructorsToGroupsLinksRow> {
        public InstructorsToGroupsLinksTableAdapter() : base("InstructorsToGroupsLinks") { }
    }
    
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [global::System.ComponentModel.DataObjectAttribute(true)]
    public class SchoolTableAdapter : TableAdapterBase<SchoolDataTable, SchoolRow> {
        public SchoolTableAdapter() : base("School") { }
    }
    
    /// <summary>
    ///Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [global::System.ComponentModel.DataObjectAttribute(true)]
    public class StudentsTableAdapter : TableAdapterBase<StudentsDataTable, StudentsRow> {
        private readonly int _version;

        public StudentsTableAdapter(int version) : base("Students")
        {
            _version = version;
        }

        protected override void InitInsertCommand(global::System.Data.SqlServerCe.SqlCeDataAdapter adapter)
        {
            if (_version > 5)
            {
                base.InitInsertCommand(adapter);
                return;
            }
            // Create Command
            adapter.InsertCommand = new global::System.Data.SqlServerCe.SqlCeCommand();
            adapter.InsertCommand.Connection = Connection;
            adapter.InsertCommand.CommandType = System.Data.CommandType.Text;

            var sb = new System.Text.StringBuilder("INSERT INTO [").Append(TableName).Append("] (");
            var sbp = new System.Text.StringBuilder(" VALUES (");
            // Create Parameters

            int i = 0;
            foreach (var column in Columns)
            {
                var columnName = column.Key;
                if (columnName == "midname" || columnName == "firstname")
                    continue;
                if (columnName == "lastname")
                    columnName = "name";
                if (i > 0)
                {
                    sbp.Append(", ");
                    sb.Append(", ");
                }
                sb.Append("[").Append(columnName).Append("]");
                sbp.Append("@p").Append(i);

                adapter.InsertCommand.Parameters.Add(
                    new global::System.Data.SqlServerCe.SqlCeParameter(
                        "@p" + i.ToString(), 
                        GetDbTypeByClrType(column.Value),
                        0, 
                        global::System.Data.ParameterDirection.Input, 
                        true, 
                        ((byte)(0)),
                        ((byte)(0)),
                        column.Key,
                        global::System.Data.DataRowVersion.Current,
                        null));
                i += 1;
            }
            sbp.Append(")");
            sb.Append(") ").Append(sbp.ToString());
            adapter.InsertCommand.CommandText = sb.ToString();
        }

        protected override void InitUpdateCommand(global::System.Data.SqlServerCe.SqlCeDataAdapter adapter)
        {
            if (_version > 5)
            {
                base.InitUpdateCommand(adapter);
                return;
            }
            
            // Create Command
            adapter.UpdateCommand = new global::System.Data.SqlServerCe.SqlCeCommand();
            adapter.UpdateCommand.Connection = Connection;
            adapter.UpdateCommand.CommandType = System.Data.CommandType.Text;

            var sb = new System.Text.StringBuilder("UPDATE [").Append(TableName).Append("] SET ");

            // Create Parameters
            int i = 0;
            foreach (var column in Columns)
            {
                var columnName = column.Key;
                if (columnName == "midname" || columnName == "firstname")
                    continue;
                if (columnName == "lastname")
                    columnName = "name";
                if (i > 0)
                    sb.Append(", ");
                sb.Append("[").Append(columnName).Append("] = @p").Append(i);
                adapter.UpdateCommand.Parameters.Add(
                             new global::System.Data.SqlServerCe.SqlCeParameter(
                             "@p" + i.ToString(),
                             GetDbTypeByClrType(column.Value),
                             0,
                             global::System.Data.ParameterDirection.Input,
                             true,
                             ((byte)(0)),
                             ((byte)(0)),
                             column.Key,
                             global::System.Data.DataRowVersion.Current,
                             null));
                i += 1;
            }  

            sb.Append(" WHERE ([id] = @p").Append(i).Append(")");
            var idColumn = Columns["id"];
            adapter.UpdateCommand.Parameters.Add(
                new global::System.Data.SqlServerCe.SqlCeParameter(
                "@p" + i.ToString(),
                GetDbTypeByClrType(idColumn),
                0,
                global::System.Data.ParameterDirection.Input,
                true,
                ((byte)(0)),
                ((byte)(0)),
                "id",
                global::System.Data.DataRowVersion.Current,
                null));
            // Set Command Text
            adapter.UpdateCommand.CommandText = sb.ToString();
        }

        public override int Update(StudentsDataTable dataTable)
        {
            if (dataTable.Version > _version)
            {
                UpdateDataSchema();
            }
            else if(dataTable.Version < _version)
            {
                dataTable.UpdateDataSchema();
            }
            return base.Update(dataTable);
        }

        private void UpdateDataSchema()
        {
        }
    }
}
