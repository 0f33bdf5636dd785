namespace Dorleria.NetExam.DB.DataSet {
    
    
    /// <summary>
    ///Represents the strongly named DataTable class.
    ///</summary>
    [global::System.Serializable()]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
    public partial class TicketsDataTable : global::System.Data.TypedTableBase<TicketsRow> {
        
        private global::System.Data.DataColumn columnid;

        private global::System.Data.DataColumn columnname;

        private global::System.Data.DataColumn testTypeId;

        private global::System.Data.DataColumn columnisReadOnly;

        private global::System.Data.DataColumn columninstructors_id;

        private global::System.Data.DataColumn columnTestKind;

        private global::System.Data.DataColumn columnisArchive;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public TicketsDataTable() {
            this.TableName = "Tickets";
            this.BeginInit();
            this.InitClass();
            this.EndInit();
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal TicketsDataTable(global::System.Data.DataTable table) {
            this.TableName = table.TableName;
            if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                this.CaseSensitive = table.CaseSensitive;
            }
            if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                this.Locale = table.Locale;
            }
            if ((table.Namespace != table.DataSet.Namespace)) {
                this.Namespace = table.Namespace;
            }
            this.Prefix = table.Prefix;
            this.MinimumCapacity = table.MinimumCapacity;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected TicketsDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                base(info, context) {
            this.InitVars();
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Data.DataColumn idColumn {
            get {
                return this.columnid;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Data.DataColumn nameColumn {
            get {
                return this.columnname;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Data.DataColumn testTypeIdColumn {
            get {
                return this.testTypeId;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Data.DataColumn isReadOnlyColumn {
            get {
                return this.columnisReadOnly;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Data.DataColumn instructors_idColumn {
            get {
                return this.columninstructors_id;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Data.DataColumn TestKindColumn {
            get {
                return this.columnTestKind;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Data.DataColumn isArchiveColumn {
            get {
                return this.columnisArchive;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.Browsable(false)]
        public int Count {
            get {
                return this.Rows.Count;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public TicketsRow this[int index] {
            get {
                return ((TicketsRow)(this.Rows[index]));
            }
        }
        
        public event global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEventHandler TicketsRowChanging;
        
        public event global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEventHandler TicketsRowChanged;
        
        public event global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEventHandler TicketsRowDeleting;
        
        public event global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEventHandler TicketsRowDeleted;
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void AddTicketsRow(TicketsRow row) {
            this.Rows.Add(row);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public TicketsRow AddTicketsRow(System.Guid id, string name, System.Guid testTypeId, bool isReadOnly, System.Guid instructors_id, int TestKind, bool isArchive) {
            TicketsRow rowTicketsRow = ((TicketsRow)(this.NewRow()));
            object[] columnValuesArray = new object[] {
                    id,
                    name,
                    testTypeId,
                    isReadOnly,
                    instructors_id,
                    TestKind,
                    isArchive};
            rowTicketsRow.ItemArray = columnValuesArray;
            this.Rows.Add(rowTicketsRow);
            return rowTicketsRow;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public TicketsRow FindByid(System.Guid id) {
            return ((TicketsRow)(this.Rows.Find(new object[] {
                        id})));
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public override global::System.Data.DataTable Clone() {
            TicketsDataTable cln = ((TicketsDataTable)(base.Clone()));
            cln.InitVars();
            return cln;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override global::System.Data.DataTable CreateInstance() {
            return new TicketsDataTable();
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal void InitVars() {
            this.columnid = base.Columns["id"];
            this.columnname = base.Columns["name"];
            this.testTypeId = base.Columns["testType_id"];
            this.columnisReadOnly = base.Columns["isReadOnly"];
            this.columninstructors_id = base.Columns["instructors_id"];
            this.columnTestKind = base.Columns["TestKind"];
            this.columnisArchive = base.Columns["isArchive"];
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitClass() {
            this.columnid = new global::System.Data.DataColumn("id", typeof(System.Guid), null, global::System.Data.MappingType.Element);
            base.Columns.Add(this.columnid);
            this.columnname = new global::System.Data.DataColumn("name", typeof(string), null, global::System.Data.MappingType.Element);
            base.Columns.Add(this.columnname);
            this.testTypeId = new global::System.Data.DataColumn("testType_id", typeof(System.Guid), null, global::System.Data.MappingType.Element);
            base.Columns.Add(this.testTypeId);
            this.columnisReadOnly = new global::System.Data.DataColumn("isReadOnly", typeof(bool), null, global::System.Data.MappingType.Element);
            base.Columns.Add(this.columnisReadOnly);
            this.columninstructors_id = new global::System.Data.DataColumn("instructors_id", typeof(System.Guid), null, global::System.Data.MappingType.Element);
            base.Columns.Add(this.columninstructors_id);
            this.columnTestKind = new global::System.Data.DataColumn("TestKind", typeof(int), null, global::System.Data.MappingType.Element);
            base.Columns.Add(this.columnTestKind);
            this.columnisArchive = new global::System.Data.DataColumn("isArchive", typeof(bool), null, global::System.Data.MappingType.Element);
            base.Columns.Add(this.columnisArchive);
            this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                            this.columnid}, true));
            this.columnid.AllowDBNull = false;
            this.columnid.Unique = true;
            this.columnname.AllowDBNull = false;
            this.columnname.MaxLength = 1024;
            this.testTypeId.AllowDBNull = false;
            this.columnisReadOnly.AllowDBNull = false;
            this.columnisArchive.AllowDBNull = false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public TicketsRow NewTicketsRow() {
            return ((TicketsRow)(this.NewRow()));
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
            return new TicketsRow(builder);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override global::System.Type GetRowType() {
            return typeof(TicketsRow);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void OnRowChanged(global::System.Data.DataRowChangeEventArgs e) {
            base.OnRowChanged(e);
            if ((this.TicketsRowChanged != null)) {
                this.TicketsRowChanged(this, new global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEvent(((TicketsRow)(e.Row)), e.Action));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void OnRowChanging(global::System.Data.DataRowChangeEventArgs e) {
            base.OnRowChanging(e);
            if ((this.TicketsRowChanging != null)) {
                this.TicketsRowChanging(this, new global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEvent(((TicketsRow)(e.Row)), e.Action));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void OnRowDeleted(global::System.Data.DataRowChangeEventArgs e) {
            base.OnRowDeleted(e);
            if ((this.TicketsRowDeleted != null)) {
                this.TicketsRowDeleted(this, new global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEvent(((TicketsRow)(e.Row)), e.Action));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void OnRowDeleting(global::System.Data.DataRowChangeEventArgs e) {
            base.OnRowDeleting(e);
            if ((this.TicketsRowDeleting != null)) {
                this.TicketsRowDeleting(this, new global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEvent(((TicketsRow)(e.Row)), e.Action));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void RemoveTicketsRow(TicketsRow row) {
            this.Rows.Remove(row);
        }
    }
}
