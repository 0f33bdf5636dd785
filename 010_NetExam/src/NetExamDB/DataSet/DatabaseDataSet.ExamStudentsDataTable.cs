/*
 * Defines a typed table named ExamStudents. Each row links one exam and one student to one
 * question, with a testing number, bonus and correctness flags and the answer given as text. All
 * eight columns are non-null, id is the primary key, and answerNumber is capped at 100 characters.
 * The schema comes from InitClass, or from serialized data or Clone, in which case InitVars
 * re-points the cached column fields. AddExamStudentsRow fills a row by position and takes exam_id
 * and student_id from the first column of the parent ExamRow and StudentsRow. NewRowFromBuilder
 * makes every row an ExamStudentsRow, which the indexer, FindByid and the typed events depend on.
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
    public class ExamStudentsDataTable : global::System.Data.TypedTableBase<global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamStudentsRow> {
        /// <summary>
        /// These fields cache the columns for the typed properties and stay null until InitClass or
        /// InitVars has filled them.
        /// </summary>
        private global::System.Data.DataColumn columnanswerNumber;

        private global::System.Data.DataColumn columnexam_id;

        private global::System.Data.DataColumn columnid;

        private global::System.Data.DataColumn columnisBonus;

        private global::System.Data.DataColumn columnisCorrect;

        private global::System.Data.DataColumn columnquestion_id;

        private global::System.Data.DataColumn columnstudent_id;

        private global::System.Data.DataColumn columntesting_num;
        
        /// <summary>
        /// The table name is set before the schema, and InitClass runs between BeginInit and
        /// EndInit so its constraints are checked together once the columns exist.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public ExamStudentsDataTable() {
            this.TableName = "ExamStudents";
            this.BeginInit();
            this.InitClass();
            this.EndInit();
        }
        
        /// <summary>
        /// Takes only the name and settings of a table that must belong to a DataSet.
        /// CaseSensitive, Locale and Namespace are copied only where they differ from that DataSet,
        /// with Locale compared by culture name. No columns are created, so the cached fields stay
        /// null until InitVars runs.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal ExamStudentsDataTable(global::System.Data.DataTable table) {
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
        /// The base constructor restores the columns from serialized data without InitClass, so
        /// InitVars must bind the cached fields here.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected ExamStudentsDataTable(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : 
                base(info, context) {
            this.InitVars();
        }
        
        /// <summary>
        /// Each *Column property returns its cached field, so it is null on an instance where
        /// neither InitClass nor InitVars has run.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Data.DataColumn idColumn {
            get {
                return this.columnid;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Data.DataColumn exam_idColumn {
            get {
                return this.columnexam_id;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Data.DataColumn testing_numColumn {
            get {
                return this.columntesting_num;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Data.DataColumn student_idColumn {
            get {
                return this.columnstudent_id;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Data.DataColumn question_idColumn {
            get {
                return this.columnquestion_id;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Data.DataColumn isBonusColumn {
            get {
                return this.columnisBonus;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Data.DataColumn isCorrectColumn {
            get {
                return this.columnisCorrect;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Data.DataColumn answerNumberColumn {
            get {
                return this.columnanswerNumber;
            }
        }
        
        /// <summary>
        /// Equals Rows.Count, which still counts rows marked Deleted until their changes are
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
        /// The cast holds because NewRowFromBuilder creates every row as ExamStudentsRow; an index
        /// outside 0 to Count-1 throws from Rows.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamStudentsRow this[int index] {
            get {
                return ((global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamStudentsRow)(this.Rows[index]));
            }
        }
        
        /// <summary>
        /// Raised by the On* overrides below, each time after the base DataTable event for the same
        /// change.
        /// </summary>
        public event global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.ExamStudentsRowChangeEventHandler ExamStudentsRowChanging;
        
        public event global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.ExamStudentsRowChangeEventHandler ExamStudentsRowChanged;
        
        public event global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.ExamStudentsRowChangeEventHandler ExamStudentsRowDeleting;
        
        public event global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.ExamStudentsRowChangeEventHandler ExamStudentsRowDeleted;
        
        /// <summary>
        /// The row must come from this table, for example through NewExamStudentsRow, and must have
        /// all eight values set, because every column rejects DBNull.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void AddExamStudentsRow(global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamStudentsRow row) {
            this.Rows.Add(row);
        }
        
        /// <summary>
        /// Values are placed by position in the InitClass column order. For example,
        /// AddExamStudentsRow(g, exam, 1, student, q, false, true, "3") becomes [g, exam[0], 1,
        /// student[0], q, false, true, "3"]. Because ExamDataTable's first column is id, exam[0] is
        /// the exam's Guid. The row is added at once, so constraint violations surface from
        /// Rows.Add.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamStudentsRow AddExamStudentsRow(global::System.Guid id, global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamRow parentExamRowByes2exam, int testing_num, global::Dorleria.NetExam.DB.DataSet.Tables.Rows.StudentsRow parentStudentsRowByes2s, global::System.Guid question_id, bool isBonus, bool isCorrect, string answerNumber) {
            global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamStudentsRow rowExamStudentsRow = ((global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamStudentsRow)(this.NewRow()));
            object[] columnValuesArray = new object[] {
                    id,
                    null,
                    testing_num,
                    null,
                    question_id,
                    isBonus,
                    isCorrect,
                    answerNumber};
            // With a null parent exam row the exam_id slot stays null, although that column is
            // declared non-null.
            if ((parentExamRowByes2exam != null)) {
                columnValuesArray[1] = parentExamRowByes2exam[0];
            }
            // Index 0 is the parent student row's first column; with a null parent the student_id
            // slot stays null.
            if ((parentStudentsRowByes2s != null)) {
                columnValuesArray[3] = parentStudentsRowByes2s[0];
            }
            // Setting ItemArray fills the columns in order before Rows.Add, so the non-null,
            // unique-id and length rules are all checked on a complete row.
            rowExamStudentsRow.ItemArray = columnValuesArray;
            this.Rows.Add(rowExamStudentsRow);
            return rowExamStudentsRow;
        }
        
        /// <summary>
        /// Rows.Find uses the primary key set by Constraint1 and returns null when no row has that
        /// Guid.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamStudentsRow FindByid(System.Guid id) {
            return ((global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamStudentsRow)(this.Rows.Find(new object[] {
                        id})));
        }
        
        /// <summary>
        /// base.Clone builds an empty copy of the schema through CreateInstance; InitVars then
        /// binds the clone's cached fields to its own columns rather than to this table's.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public override System.Data.DataTable Clone() {
            ExamStudentsDataTable cln = ((ExamStudentsDataTable)(base.Clone()));
            cln.InitVars();
            return cln;
        }
        
        /// <summary>
        /// Lets base operations such as Clone produce an ExamStudentsDataTable instead of a plain
        /// DataTable.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override global::System.Data.DataTable CreateInstance() {
            return new ExamStudentsDataTable();
        }
        
        /// <summary>
        /// The string keys must match the names in InitClass exactly; a key with no matching column
        /// leaves its field null.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal void InitVars() {
            this.columnid = base.Columns["id"];
            this.columnexam_id = base.Columns["exam_id"];
            this.columntesting_num = base.Columns["testing_num"];
            this.columnstudent_id = base.Columns["student_id"];
            this.columnquestion_id = base.Columns["question_id"];
            this.columnisBonus = base.Columns["isBonus"];
            this.columnisCorrect = base.Columns["isCorrect"];
            this.columnanswerNumber = base.Columns["answerNumber"];
        }
        
        /// <summary>
        /// Column order here fixes the ItemArray positions AddExamStudentsRow depends on: id,
        /// exam_id, testing_num, student_id, question_id, isBonus, isCorrect, answerNumber.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitClass() {
            this.columnid = new global::System.Data.DataColumn("id", typeof(global::System.Guid), null, global::System.Data.MappingType.Element);
            base.Columns.Add(this.columnid);
            this.columnexam_id = new global::System.Data.DataColumn("exam_id", typeof(global::System.Guid), null, global::System.Data.MappingType.Element);
            base.Columns.Add(this.columnexam_id);
            this.columntesting_num = new global::System.Data.DataColumn("testing_num", typeof(int), null, global::System.Data.MappingType.Element);
            base.Columns.Add(this.columntesting_num);
            this.columnstudent_id = new global::System.Data.DataColumn("student_id", typeof(global::System.Guid), null, global::System.Data.MappingType.Element);
            base.Columns.Add(this.columnstudent_id);
            this.columnquestion_id = new global::System.Data.DataColumn("question_id", typeof(global::System.Guid), null, global::System.Data.MappingType.Element);
            base.Columns.Add(this.columnquestion_id);
            this.columnisBonus = new global::System.Data.DataColumn("isBonus", typeof(bool), null, global::System.Data.MappingType.Element);
            base.Columns.Add(this.columnisBonus);
            this.columnisCorrect = new global::System.Data.DataColumn("isCorrect", typeof(bool), null, global::System.Data.MappingType.Element);
            base.Columns.Add(this.columnisCorrect);
            this.columnanswerNumber = new global::System.Data.DataColumn("answerNumber", typeof(string), null, global::System.Data.MappingType.Element);
            base.Columns.Add(this.columnanswerNumber);
            // The final true makes this the primary key constraint on id, which FindByid's
            // Rows.Find requires.
            this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                            this.columnid}, true));
            // All eight columns reject DBNull, so even the two flags need an explicit true or
            // false for every row.
            this.columnid.AllowDBNull = false;
            this.columnid.Unique = true;
            this.columnexam_id.AllowDBNull = false;
            this.columntesting_num.AllowDBNull = false;
            this.columnstudent_id.AllowDBNull = false;
            this.columnquestion_id.AllowDBNull = false;
            this.columnisBonus.AllowDBNull = false;
            this.columnisCorrect.AllowDBNull = false;
            this.columnanswerNumber.AllowDBNull = false;
            // A string longer than 100 characters is rejected when it is assigned to answerNumber,
            // so longer answer text must be shortened before it is stored.
            this.columnanswerNumber.MaxLength = 100;
        }
        
        /// <summary>
        /// Creates a detached ExamStudentsRow with this table's schema; it joins the table only
        /// when passed to AddExamStudentsRow or Rows.Add.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamStudentsRow NewExamStudentsRow() {
            return ((global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamStudentsRow)(this.NewRow()));
        }
        
        /// <summary>
        /// Row creation passes through here, which is why every row in the table is an
        /// ExamStudentsRow.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
            return new global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamStudentsRow(builder);
        }
        
        /// <summary>
        /// Reports the typed row class to the base table.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override global::System.Type GetRowType() {
            return typeof(global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamStudentsRow);
        }
        
        /// <summary>
        /// Base handlers run first, and the typed event follows only when it has subscribers; the
        /// other three overrides follow the same order.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void OnRowChanged(global::System.Data.DataRowChangeEventArgs e) {
            base.OnRowChanged(e);
            if ((this.ExamStudentsRowChanged != null)) {
                this.ExamStudentsRowChanged(this, new global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.ExamStudentsRowChangeEvent(((global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamStudentsRow)(e.Row)), e.Action));
            }
        }
        
        /// <summary>
        /// Raised before the change is committed, with the row cast to its typed class and the same
        /// action as the base event.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void OnRowChanging(global::System.Data.DataRowChangeEventArgs e) {
            base.OnRowChanging(e);
            if ((this.ExamStudentsRowChanging != null)) {
                this.ExamStudentsRowChanging(this, new global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.ExamStudentsRowChangeEvent(((global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamStudentsRow)(e.Row)), e.Action));
            }
        }
        
        /// <summary>
        /// Raised after the row has been marked deleted, using the same row and action as the base
        /// event.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void OnRowDeleted(global::System.Data.DataRowChangeEventArgs e) {
            base.OnRowDeleted(e);
            if ((this.ExamStudentsRowDeleted != null)) {
                this.ExamStudentsRowDeleted(this, new global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.ExamStudentsRowChangeEvent(((global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamStudentsRow)(e.Row)), e.Action));
            }
        }
        
        /// <summary>
        /// Raised before deletion while the row is still intact, after any base RowDeleting
        /// handlers.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void OnRowDeleting(global::System.Data.DataRowChangeEventArgs e) {
            base.OnRowDeleting(e);
            if ((this.ExamStudentsRowDeleting != null)) {
                this.ExamStudentsRowDeleting(this, new global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.ExamStudentsRowChangeEvent(((global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamStudentsRow)(e.Row)), e.Action));
            }
        }
        
        /// <summary>
        /// Rows.Remove takes the row out of the collection at once instead of marking it Deleted,
        /// so no pending deletion remains for it.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void RemoveExamStudentsRow(global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamStudentsRow row) {
            this.Rows.Remove(row);
        }
    }
}
