/*
 * Defines the in-memory Tickets table: seven typed columns with id as primary key, typed add, find
 * and remove helpers, and typed row events. The cached column fields are filled in two ways:
 * InitClass creates and adds the columns for a new table, while InitVars looks up existing columns
 * by name after deserialization or cloning. Both must therefore use the same column names.
 * NewRowFromBuilder and GetRowType make every row a TicketsRow, which the casts in the indexer,
 * FindByid and the event relays rely on.
 */
namespace Dorleria.NetExam.DB.DataSet {
    
    using System;
    
    
    /// <summary>
    ///Represents the strongly named DataTable class.
    ///</summary>
    [Serializable()]
    [System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
    public class TicketsDataTable : System.Data.TypedTableBase<TicketsRow> {
        
        /// <summary>
        /// Cached column objects, so accessors and rows need no name lookup; each is null until
        /// InitClass or InitVars assigns it.
        /// </summary>
        private System.Data.DataColumn columnid;
        
        private System.Data.DataColumn columnname;
        
        private System.Data.DataColumn testTypeId;
        
        private System.Data.DataColumn columnisReadOnly;
        
        private System.Data.DataColumn columninstructors_id;
        
        private System.Data.DataColumn columnTestKind;
        
        private System.Data.DataColumn columnisArchive;
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public TicketsDataTable() {
            this.TableName = "Tickets";
            // BeginInit and EndInit bracket InitClass so the columns, the primary key and the
            // column rules are applied as one initialization.
            this.BeginInit();
            this.InitClass();
            this.EndInit();
        }
        
        /// <summary>
        /// Copies table-level settings from another table but creates no columns, so the column
        /// fields stay unset here. CaseSensitive, Locale and Namespace are copied only when the
        /// source differs from its own DataSet; the source must belong to a DataSet because its
        /// DataSet is read.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal TicketsDataTable(System.Data.DataTable table) {
            this.TableName = table.TableName;
            if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                this.CaseSensitive = table.CaseSensitive;
            }
            // Locales are compared by their string form, so two separate culture objects for the
            // same culture count as equal and nothing is copied.
            if ((table.Locale.ToString() != table.DataSet.Locale.ToString())) {
                this.Locale = table.Locale;
            }
            if ((table.Namespace != table.DataSet.Namespace)) {
                this.Namespace = table.Namespace;
            }
            this.Prefix = table.Prefix;
            this.MinimumCapacity = table.MinimumCapacity;
        }
        
        /// <summary>
        /// The base restores the columns from the serialized data, then InitVars binds the cached
        /// fields to them by name.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected TicketsDataTable(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : 
                base(info, context) {
            this.InitVars();
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public System.Data.DataColumn idColumn {
            get {
                return this.columnid;
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public System.Data.DataColumn nameColumn {
            get {
                return this.columnname;
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public System.Data.DataColumn testTypeIdColumn {
            get {
                return this.testTypeId;
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public System.Data.DataColumn isReadOnlyColumn {
            get {
                return this.columnisReadOnly;
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public System.Data.DataColumn instructors_idColumn {
            get {
                return this.columninstructors_id;
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public System.Data.DataColumn TestKindColumn {
            get {
                return this.columnTestKind;
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public System.Data.DataColumn isArchiveColumn {
            get {
                return this.columnisArchive;
            }
        }
        
        /// <summary>
        /// Counts every row in Rows, including rows marked Deleted whose changes have not yet been
        /// accepted.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.Browsable(false)]
        public int Count {
            get {
                return this.Rows.Count;
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public TicketsRow this[int index] {
            get {
                return ((TicketsRow)(this.Rows[index]));
            }
        }
        
        /// <summary>
        /// Typed versions of the DataTable row events; each is raised by the matching override
        /// after the base event, with the row cast to TicketsRow.
        /// </summary>
        public event global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEventHandler TicketsRowChanging;
        
        public event global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEventHandler TicketsRowChanged;
        
        public event global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEventHandler TicketsRowDeleting;
        
        public event global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEventHandler TicketsRowDeleted;
        
        /// <summary>
        /// Expects a row from NewTicketsRow; adding enforces the InitClass constraints, so a
        /// duplicate or missing id or a null name throws.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void AddTicketsRow(TicketsRow row) {
            this.Rows.Add(row);
        }
        
        /// <summary>
        /// ItemArray assigns by position, so the array must follow the InitClass column order: id,
        /// name, testType_id, isReadOnly, instructors_id, TestKind, isArchive. This overload always
        /// supplies instructors_id and TestKind, although the schema lets them be null. A name over
        /// 1024 characters or an id already present throws.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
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
        
        /// <summary>
        /// Searches through the primary key that InitClass puts on id and returns null when no row
        /// has that id.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public TicketsRow FindByid(System.Guid id) {
            return ((TicketsRow)(this.Rows.Find(new object[] {
                        id})));
        }
        
        /// <summary>
        /// base.Clone copies the schema into a table from CreateInstance; InitVars then rebinds the
        /// cached fields by name, so the clone's accessors point at the clone's own columns.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public override System.Data.DataTable Clone() {
            TicketsDataTable cln = ((TicketsDataTable)(base.Clone()));
            cln.InitVars();
            return cln;
        }
        
        /// <summary>
        /// Makes DataTable produce copies as TicketsDataTable, which the cast in Clone depends on.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override System.Data.DataTable CreateInstance() {
            return new TicketsDataTable();
        }
        
        /// <summary>
        /// A name that is not found leaves its field null, so these names must match the ones
        /// InitClass creates.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal void InitVars() {
            this.columnid = base.Columns["id"];
            this.columnname = base.Columns["name"];
            this.testTypeId = base.Columns["testType_id"];
            this.columnisReadOnly = base.Columns["isReadOnly"];
            this.columninstructors_id = base.Columns["instructors_id"];
            this.columnTestKind = base.Columns["TestKind"];
            this.columnisArchive = base.Columns["isArchive"];
        }
        
        /// <summary>
        /// The add order fixes the column ordinals and so the value order that AddTicketsRow uses.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitClass() {
            this.columnid = new System.Data.DataColumn("id", typeof(System.Guid), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnid);
            this.columnname = new System.Data.DataColumn("name", typeof(string), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnname);
            this.testTypeId = new System.Data.DataColumn("testType_id", typeof(global::System.Guid), null, System.Data.MappingType.Element);
            base.Columns.Add(this.testTypeId);
            this.columnisReadOnly = new System.Data.DataColumn("isReadOnly", typeof(bool), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnisReadOnly);
            this.columninstructors_id = new System.Data.DataColumn("instructors_id", typeof(global::System.Guid), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columninstructors_id);
            this.columnTestKind = new System.Data.DataColumn("TestKind", typeof(int), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnTestKind);
            this.columnisArchive = new System.Data.DataColumn("isArchive", typeof(bool), null, System.Data.MappingType.Element);
            base.Columns.Add(this.columnisArchive);
            // The final argument true makes this constraint the primary key on id, which FindByid
            // requires.
            this.Constraints.Add(new System.Data.UniqueConstraint("Constraint1", new System.Data.DataColumn[] {
                            this.columnid}, true));
            // id, name, testType_id, isReadOnly and isArchive reject DBNull; instructors_id and
            // TestKind accept it.
            this.columnid.AllowDBNull = false;
            this.columnid.Unique = true;
            this.columnname.AllowDBNull = false;
            this.columnname.MaxLength = 1024;
            this.testTypeId.AllowDBNull = false;
            this.columnisReadOnly.AllowDBNull = false;
            this.columnisArchive.AllowDBNull = false;
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public TicketsRow NewTicketsRow() {
            return ((TicketsRow)(this.NewRow()));
        }
        
        /// <summary>
        /// NewRow calls this for each new row, so every row built through this table is a
        /// TicketsRow.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override System.Data.DataRow NewRowFromBuilder(System.Data.DataRowBuilder builder) {
            return new TicketsRow(builder);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override System.Type GetRowType() {
            return typeof(TicketsRow);
        }
        
        /// <summary>
        /// The base call comes first, so plain RowChanged handlers run before TicketsRowChanged,
        /// which is raised only when it has subscribers.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void OnRowChanged(System.Data.DataRowChangeEventArgs e) {
            base.OnRowChanged(e);
            if ((this.TicketsRowChanged != null)) {
                this.TicketsRowChanged(this, new global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEvent(((TicketsRow)(e.Row)), e.Action));
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void OnRowChanging(System.Data.DataRowChangeEventArgs e) {
            base.OnRowChanging(e);
            if ((this.TicketsRowChanging != null)) {
                this.TicketsRowChanging(this, new global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEvent(((TicketsRow)(e.Row)), e.Action));
            }
        }
        
        /// <summary>
        /// Deletions follow the same pattern: the base event fires first, then the typed event if
        /// anyone has subscribed.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void OnRowDeleted(System.Data.DataRowChangeEventArgs e) {
            base.OnRowDeleted(e);
            if ((this.TicketsRowDeleted != null)) {
                this.TicketsRowDeleted(this, new global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEvent(((TicketsRow)(e.Row)), e.Action));
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void OnRowDeleting(System.Data.DataRowChangeEventArgs e) {
            base.OnRowDeleting(e);
            if ((this.TicketsRowDeleting != null)) {
                this.TicketsRowDeleting(this, new global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEvent(((TicketsRow)(e.Row)), e.Action));
            }
        }
        
        /// <summary>
        /// Rows.Remove detaches the row at once, unlike marking it deleted, so the table keeps no
        /// record of it as a deletion.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void RemoveTicketsRow(TicketsRow row) {
            this.Rows.Remove(row);
        }
    }
}
