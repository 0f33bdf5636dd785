/*
 * Defines a typed table named Exam with six non-null columns, keyed by the Guid id as its primary
 * key. InitClass builds the schema once. InitVars re-points the cached column fields by name
 * whenever the columns come from elsewhere, which happens after deserialization and after Clone.
 * Rows are created as ExamRow through NewRowFromBuilder, so the indexer, FindByid and the four
 * typed events can cast any row they receive. AddExamRow fills a row by position in the InitClass
 * column order and takes instructor_id from a parent InstructorsRow.
 */
namespace Dorleria.NetExam.DB.DataSet.Tables {
    using System;
    using System.Diagnostics;
    using System.Data;
    using System.ComponentModel;
    
    
    /// <summary>
    ///Represents the strongly named DataTable class.
    ///</summary>
    [global::System.Serializable()]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
    public class ExamDataTable : global::System.Data.TypedTableBase<global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamRow> {
        
        /// <summary>
        /// These fields cache the columns so the typed properties avoid name lookups; they are null
        /// until InitClass or InitVars has run.
        /// </summary>
        private global::System.Data.DataColumn columndt;

        private global::System.Data.DataColumn columnerrorCount;

        private global::System.Data.DataColumn columnid;

        private global::System.Data.DataColumn columninstructor_id;

        private global::System.Data.DataColumn columnmetodik;

        private global::System.Data.DataColumn columntimeLimit;
        
        /// <summary>
        /// The table name is set first, and the schema is added between BeginInit and EndInit so
        /// its constraints are checked once, at the end.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public ExamDataTable() {
            this.TableName = "Exam";
            this.BeginInit();
            this.InitClass();
            this.EndInit();
        }

        /// <summary>
        /// Takes only the table name and settings from the source, which must belong to a DataSet;
        /// CaseSensitive, Locale and Namespace are copied only where they differ from that DataSet.
        /// No columns are created, so the cached fields stay null.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal ExamDataTable(global::System.Data.DataTable table) {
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

        /// <summary>
        /// The base constructor restores the columns from serialized data without calling
        /// InitClass, so InitVars has to bind the cached fields; without it every *Column property
        /// would return null.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected ExamDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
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
        public global::System.Data.DataColumn instructor_idColumn {
            get {
                return this.columninstructor_id;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Data.DataColumn dtColumn {
            get {
                return this.columndt;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Data.DataColumn metodikColumn {
            get {
                return this.columnmetodik;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Data.DataColumn errorCountColumn {
            get {
                return this.columnerrorCount;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Data.DataColumn timeLimitColumn {
            get {
                return this.columntimeLimit;
            }
        }
        
        /// <summary>
        /// Equals Rows.Count, which still includes rows marked Deleted until their changes are
        /// accepted.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.Browsable(false)]
        public int Count {
            get {
                return this.Rows.Count;
            }
        }
        
        /// <summary>
        /// The cast always succeeds because NewRowFromBuilder creates every row as ExamRow; an
        /// index outside 0 to Count-1 throws from Rows.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public Tables.Rows.ExamRow this[int index] {
            get {
                return ((global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamRow)(this.Rows[index]));
            }
        }
        
        /// <summary>
        /// The four events below are raised by the On* overrides, each time after the base
        /// DataTable event for the same change.
        /// </summary>
        public event global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.ExamRowChangeEventHandler ExamRowChanging;
        
        public event global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.ExamRowChangeEventHandler ExamRowChanged;
        
        public event global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.ExamRowChangeEventHandler ExamRowDeleting;
        
        public event global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.ExamRowChangeEventHandler ExamRowDeleted;
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void AddExamRow(global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamRow row) {
            this.Rows.Add(row);
        }
        
        /// <summary>
        /// Values are placed by position in the InitClass column order. For example, AddExamRow(g,
        /// instr, d, 2, 3, 20) becomes [g, instr[0], d, 2, 3, 20]. The row is added immediately, so
        /// a duplicate id fails with a ConstraintException at Rows.Add.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamRow AddExamRow(System.Guid id, global::Dorleria.NetExam.DB.DataSet.Tables.Rows.InstructorsRow parentInstructorsRowByexam2instructors, System.DateTime dt, int metodik, int errorCount, int timeLimit) {
            global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamRow rowExamRow = ((global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamRow)(this.NewRow()));
            object[] columnValuesArray = new object[] {
                    id,
                    null,
                    dt,
                    metodik,
                    errorCount,
                    timeLimit};
            // Index 0 is the parent row's first column; with a null parent the instructor_id slot
            // stays null, even though that column is declared non-null.
            if ((parentInstructorsRowByexam2instructors != null)) {
                columnValuesArray[1] = parentInstructorsRowByexam2instructors[0];
            }
            rowExamRow.ItemArray = columnValuesArray;
            this.Rows.Add(rowExamRow);
            return rowExamRow;
        }
        
        /// <summary>
        /// Rows.Find works here because Constraint1 makes id the primary key; it returns null when
        /// no row has that Guid.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamRow FindByid(System.Guid id) {
            return ((global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamRow)(this.Rows.Find(new object[] {
                        id})));
        }
        
        /// <summary>
        /// base.Clone copies the schema into a fresh table from CreateInstance, and InitVars then
        /// binds the clone's cached fields to its own copied columns.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public override System.Data.DataTable Clone() {
            ExamDataTable cln = ((ExamDataTable)(base.Clone()));
            cln.InitVars();
            return cln;
        }
        
        /// <summary>
        /// Lets base operations such as Clone produce an ExamDataTable rather than a plain
        /// DataTable.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override global::System.Data.DataTable CreateInstance() {
            return new ExamDataTable();
        }
        
        /// <summary>
        /// The string keys must equal the names used in InitClass; a key with no matching column
        /// leaves its field null.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal void InitVars() {
            this.columnid = base.Columns["id"];
            this.columninstructor_id = base.Columns["instructor_id"];
            this.columndt = base.Columns["dt"];
            this.columnmetodik = base.Columns["metodik"];
            this.columnerrorCount = base.Columns["errorCount"];
            this.columntimeLimit = base.Columns["timeLimit"];
        }
        
        /// <summary>
        /// Column order here sets the ItemArray positions that AddExamRow relies on: id,
        /// instructor_id, dt, metodik, errorCount, timeLimit.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitClass() {
            this.columnid = new global::System.Data.DataColumn("id", typeof(global::System.Guid), null, global::System.Data.MappingType.Element);
            base.Columns.Add(this.columnid);
            this.columninstructor_id = new global::System.Data.DataColumn("instructor_id", typeof(global::System.Guid), null, global::System.Data.MappingType.Element);
            base.Columns.Add(this.columninstructor_id);
            this.columndt = new global::System.Data.DataColumn("dt", typeof(global::System.DateTime), null, global::System.Data.MappingType.Element);
            base.Columns.Add(this.columndt);
            this.columnmetodik = new global::System.Data.DataColumn("metodik", typeof(int), null, global::System.Data.MappingType.Element);
            base.Columns.Add(this.columnmetodik);
            this.columnerrorCount = new global::System.Data.DataColumn("errorCount", typeof(int), null, global::System.Data.MappingType.Element);
            base.Columns.Add(this.columnerrorCount);
            this.columntimeLimit = new global::System.Data.DataColumn("timeLimit", typeof(int), null, global::System.Data.MappingType.Element);
            base.Columns.Add(this.columntimeLimit);
            // The final true makes this constraint the primary key, which is what FindByid's
            // Rows.Find needs.
            this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                            this.columnid}, true));
            // Every column rejects DBNull, so a row missing any value fails when it is added.
            this.columnid.AllowDBNull = false;
            this.columnid.Unique = true;
            this.columninstructor_id.AllowDBNull = false;
            this.columndt.AllowDBNull = false;
            this.columnmetodik.AllowDBNull = false;
            this.columnerrorCount.AllowDBNull = false;
            this.columntimeLimit.AllowDBNull = false;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public Tables.Rows.ExamRow NewExamRow() {
            return ((global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamRow)(this.NewRow()));
        }
        
        /// <summary>
        /// Row creation passes through here, which is why every row in the table is an ExamRow.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
            return new global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamRow(builder);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override global::System.Type GetRowType() {
            return typeof(global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamRow);
        }
        
        /// <summary>
        /// The base handlers run first, and the typed event follows only if it has subscribers; the
        /// same pattern holds for the other three overrides.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void OnRowChanged(global::System.Data.DataRowChangeEventArgs e) {
            base.OnRowChanged(e);
            if ((this.ExamRowChanged != null)) {
                this.ExamRowChanged(this, new global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.ExamRowChangeEvent(((global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamRow)(e.Row)), e.Action));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void OnRowChanging(global::System.Data.DataRowChangeEventArgs e) {
            base.OnRowChanging(e);
            if ((this.ExamRowChanging != null)) {
                this.ExamRowChanging(this, new global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.ExamRowChangeEvent(((global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamRow)(e.Row)), e.Action));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void OnRowDeleted(global::System.Data.DataRowChangeEventArgs e) {
            base.OnRowDeleted(e);
            if ((this.ExamRowDeleted != null)) {
                this.ExamRowDeleted(this, new global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.ExamRowChangeEvent(((global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamRow)(e.Row)), e.Action));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void OnRowDeleting(global::System.Data.DataRowChangeEventArgs e) {
            base.OnRowDeleting(e);
            if ((this.ExamRowDeleting != null)) {
                this.ExamRowDeleting(this, new global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.ExamRowChangeEvent(((global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamRow)(e.Row)), e.Action));
            }
        }
        
        /// <summary>
        /// Rows.Remove takes the row out of the collection at once, instead of marking it Deleted,
        /// so no pending deletion is kept for it.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void RemoveExamRow(Tables.Rows.ExamRow row) {
            this.Rows.Remove(row);
        }
    }
}
