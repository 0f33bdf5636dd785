namespace Dorleria.NetExam.DB.DataSet.Tables {
    /// <summary>
    ///Represents the strongly named DataTable class.
    ///</summary>
    [global::System.Serializable()]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
    public class TicketsDataTable : global::System.Data.TypedTableBase<global::Dorleria.NetExam.DB.DataSet.Tables.Rows.TicketsRow> {
        #region private fields
        private global::System.Data.DataColumn columnid;
        private global::System.Data.DataColumn columnname;
        private global::System.Data.DataColumn columncategoryId;
        private global::System.Data.DataColumn columnisReadOnly;
        private global::System.Data.DataColumn columninstructors_id;
        private global::System.Data.DataColumn columnTestKind;
        private global::System.Data.DataColumn columnisArchive;
        #endregion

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
        public global::System.Data.DataColumn categoryIdColumn {
            get {
                return this.columncategoryId;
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
        public Rows.TicketsRow this[int index] {
            get {
                return ((Rows.TicketsRow)(this.Rows[index]));
            }
        }

        public event global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEventHandler TicketsRowChanging;

        public event global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEventHandler TicketsRowChanged;

        public event global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEventHandler TicketsRowDeleting;

        public event global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEventHandler TicketsRowDeleted;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void AddTicketsRow(Rows.TicketsRow row) {
            this.Rows.Add(row);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public Rows.TicketsRow AddTicketsRow(System.Guid id, string name, System.Guid categoryId, bool isReadOnly, System.Guid instructors_id, int TestKind, bool isArchive) {
            Rows.TicketsRow rowTicketsRow = ((Rows.TicketsRow)(this.NewRow()));
            object[] columnValuesArray = new object[] {
                    id,
                    name,
                    categoryId,
                    isReadOnly,
                    instructors_id,
                    TestKind,
                    isArchive};
            rowTicketsRow.ItemArray = columnValuesArray;
            this.Rows.Add(rowTicketsRow);
            return rowTicketsRow;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public Rows.TicketsRow FindByid(System.Guid id) {
            return ((Rows.TicketsRow)(this.Rows.Find(new object[] {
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
            this.columncategoryId = base.Columns["categoryId"];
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
            this.columncategoryId = new global::System.Data.DataColumn("categoryId", typeof(System.Guid), null, global::System.Data.MappingType.Element);
            base.Columns.Add(this.columncategoryId);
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
            this.columncategoryId.AllowDBNull = false;
            this.columnisReadOnly.AllowDBNull = false;
            this.columnisArchive.AllowDBNull = false;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public Rows.TicketsRow NewTicketsRow() {
            return ((Rows.TicketsRow)(this.NewRow()));
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override global::System.Data.DataRow NewRowFromBuilder(global::System.Data.DataRowBuilder builder) {
            return new Rows.TicketsRow(builder);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override global::System.Type GetRowType() {
            return typeof(Rows.TicketsRow);
        }
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void OnRowChanged(global::System.Data.DataRowChangeEventArgs e) {
            base.OnRowChanged(e);
            if ((this.TicketsRowChanged != null)) {
                this.TicketsRowChanged(this, new global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEvent(((Rows.TicketsRow)(e.Row)), e.Action));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void OnRowChanging(global::System.Data.DataRowChangeEventArgs e) {
            base.OnRowChanging(e);
            if ((this.TicketsRowChanging != null)) {
                this.TicketsRowChanging(this, new global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEvent(((Rows.TicketsRow)(e.Row)), e.Action));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void OnRowDeleted(global::System.Data.DataRowChangeEventArgs e) {
            base.OnRowDeleted(e);
            if ((this.TicketsRowDeleted != null)) {
                this.TicketsRowDeleted(this, new global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEvent(((Rows.TicketsRow)(e.Row)), e.Action));
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        protected override void OnRowDeleting(global::System.Data.DataRowChangeEventArgs e) {
            base.OnRowDeleting(e);
            if ((this.TicketsRowDeleting != null)) {
                this.TicketsRowDeleting(this, new global::Dorleria.NetExam.DB.DataSet.Dorleria.NetExam.DB.DatabaseDataSet.TicketsRowChangeEvent(((Rows.TicketsRow)(e.Row)), e.Action));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void RemoveTicketsRow(Rows.TicketsRow row) {
            this.Rows.Remove(row);
        }
    }
} namespace Dorleria.NetExam.DB.DataSet.Tables.Rows {
    /// <summary>
    ///Represents strongly named DataRow class.
    ///</summary>
    public class AnswersRow : global::System.Data.DataRow {
        private readonly AnswersDataTable tableAnswers;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal AnswersRow(global::System.Data.DataRowBuilder rb) : 
                base(rb) {
            this.tableAnswers = ((AnswersDataTable)(this.Table));
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public System.Guid questionId {
            get {
                return ((global::System.Guid)(this[this.tableAnswers.questionIdColumn]));
            }
            set {
                this[this.tableAnswers.questionIdColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int ordinalNumber {
            get {
                return ((int)(this[this.tableAnswers.ordinalNumberColumn]));
            }
            set {
                this[this.tableAnswers.ordinalNumberColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string text {
            get {
                return ((string)(this[this.tableAnswers.textColumn]));
            }
            set {
                this[this.tableAnswers.textColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool isCorrect {
            get {
                return ((bool)(this[this.tableAnswers.isCorrectColumn]));
            }
            set {
                this[this.tableAnswers.isCorrectColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public System.Guid id {
            get {
                return ((global::System.Guid)(this[this.tableAnswers.idColumn]));
            }
            set {
                this[this.tableAnswers.idColumn] = value;
            }
        }
    }
} namespace Dorleria.NetExam.DB.DataSet.Tables.Rows {
    /// <summary>
    ///Represents strongly named DataRow class.
    ///</summary>
    public class ExamArchiveRow : global::System.Data.DataRow {
        private readonly ExamArchiveDataTable _tableExam;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal ExamArchiveRow(global::System.Data.DataRowBuilder rb) : 
                base(rb) {
            this._tableExam = ((ExamArchiveDataTable)(this.Table));
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public System.Guid id {
            get {
                return ((global::System.Guid)(this[this._tableExam.IdColumn]));
            }
            set {
                this[this._tableExam.IdColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public System.Guid exam_id {
            get {
                return ((global::System.Guid)(this[this._tableExam.ExamIdColumn]));
            }
            set {
                this[this._tableExam.ExamIdColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool result {
            get {
                return ((bool)(this[this._tableExam.ResultColumn]));
            }
            set {
                this[this._tableExam.ResultColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string schoolLic {
            get {
                return ((string)(this[this._tableExam.SchoolLicColumn]));
            }
            set {
                this[this._tableExam.SchoolLicColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string schoolInn {
            get {
                return ((string)(this[this._tableExam.SchoolInnColumn]));
            }
            set {
                this[this._tableExam.SchoolInnColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string schoolName {
            get {
                return ((string)(this[this._tableExam.SchoolNameColumn]));
            }
            set {
                this[this._tableExam.SchoolNameColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string inspMidName {
            get {
                return ((string)(this[this._tableExam.InspectorMidNameColumn]));
            }
            set {
                this[this._tableExam.InspectorMidNameColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string code {
            get {
                return ((string)(this[this._tableExam.IndividualNumberColumn]));
            }
            set {
                this[this._tableExam.IndividualNumberColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string lastName {
            get {
                return ((string)(this[this._tableExam.LastNameColumn]));
            }
            set {
                this[this._tableExam.LastNameColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public long elapsed {
            get {
                return ((long)(this[this._tableExam.ElapsedColumn]));
            }
            set {
                this[this._tableExam.ElapsedColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public long? elapsed_bonus {
            get {
                return (this[this._tableExam.ElapsedBonusColumn] as long?);
            }
            set {
                this[this._tableExam.ElapsedBonusColumn] = ((object)value) ?? global::System.DBNull.Value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int attempt {
            get {
                return ((int)(this[this._tableExam.AttemptColumn]));
            }
            set {
                this[this._tableExam.AttemptColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int category {
            get {
                return ((int)(this[this._tableExam.CategoryColumn]));
            }
            set {
                this[this._tableExam.CategoryColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public System.Guid student_id {
            get {
                return ((global::System.Guid)(this[this._tableExam.StudentIdColumn]));
            }
            set {
                this[this._tableExam.StudentIdColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public System.DateTime birthday {
            get {
                return ((global::System.DateTime)(this[this._tableExam.BirthdayColumn]));
            }
            set {
                this[this._tableExam.BirthdayColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string firstName {
            get {
                return ((string)(this[this._tableExam.FirstNameColumn]));
            }
            set {
                this[this._tableExam.FirstNameColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string midName {
            get {
                return ((string)(this[this._tableExam.MiddleNameColumn]));
            }
            set {
                this[this._tableExam.MiddleNameColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public System.Guid inspector_id {
            get {
                return ((global::System.Guid)(this[this._tableExam.InstructorIdColumn]));
            }
            set {
                this[this._tableExam.InstructorIdColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string inspLastName {
            get {
                return ((string)(this[this._tableExam.InspectorLastNameColumn]));
            }
            set {
                this[this._tableExam.InspectorLastNameColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string inspFirstName {
            get {
                return ((string)(this[this._tableExam.InspectorFirstNameColumn]));
            }
            set {
                this[this._tableExam.InspectorFirstNameColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string jobTitle {
            get {
                return ((string)(this[this._tableExam.JobTitleColumn]));
            }
            set {
                this[this._tableExam.JobTitleColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string jobStatus {
            get {
                return ((string)(this[this._tableExam.JobStatusColumn]));
            }
            set {
                this[this._tableExam.JobStatusColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string workplace {
            get {
                return ((string)(this[this._tableExam.WorkplaceColumn]));
            }
            set {
                this[this._tableExam.WorkplaceColumn] = value;
            }
        }
    }
} namespace Dorleria.NetExam.DB.DataSet.Tables.Rows {
    
    
    /// <summary>
    ///Represents strongly named DataRow class.
    ///</summary>
    public class ExamRow : global::System.Data.DataRow {
        
        private readonly ExamDataTable tableExam;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal ExamRow(global::System.Data.DataRowBuilder rb) : 
                base(rb) {
            this.tableExam = ((ExamDataTable)(this.Table));
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public System.Guid id {
            get {
                return ((global::System.Guid)(this[this.tableExam.idColumn]));
            }
            set {
                this[this.tableExam.idColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public System.Guid instructor_id {
            get {
                return ((global::System.Guid)(this[this.tableExam.instructor_idColumn]));
            }
            set {
                this[this.tableExam.instructor_idColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public System.DateTime dt {
            get {
                return ((global::System.DateTime)(this[this.tableExam.dtColumn]));
            }
            set {
                this[this.tableExam.dtColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int metodik {
            get {
                return ((int)(this[this.tableExam.metodikColumn]));
            }
            set {
                this[this.tableExam.metodikColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int errorCount {
            get {
                return ((int)(this[this.tableExam.errorCountColumn]));
            }
            set {
                this[this.tableExam.errorCountColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int timeLimit {
            get {
                return ((int)(this[this.tableExam.timeLimitColumn]));
            }
            set {
                this[this.tableExam.timeLimitColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public InstructorsRow InstructorsRow {
            get {
                return ((InstructorsRow)(this.GetParentRow(this.Table.ParentRelations["exam2instructors"])));
            }
            set {
                this.SetParentRow(value, this.Table.ParentRelations["exam2instructors"]);
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public ExamStudentsRow[] GetExamStudentsRows() {
            if ((this.Table.ChildRelations["es2exam"] == null)) {
                return new ExamStudentsRow[0];
            }
            else {
                return ((ExamStudentsRow[])(base.GetChildRows(this.Table.ChildRelations["es2exam"])));
            }
        }
    }
} namespace Dorleria.NetExam.DB.DataSet.Tables.Rows {
    /// <summary>
    ///Represents strongly named DataRow class.
    ///</summary>
    public class ExamStudentsRow : global::System.Data.DataRow {
        private readonly ExamStudentsDataTable tableExamStudents;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal ExamStudentsRow(global::System.Data.DataRowBuilder rb) : 
                base(rb) {
            this.tableExamStudents = ((ExamStudentsDataTable)(this.Table));
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public System.Guid id {
            get {
                return ((global::System.Guid)(this[this.tableExamStudents.idColumn]));
            }
            set {
                this[this.tableExamStudents.idColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public System.Guid exam_id {
            get {
                return ((global::System.Guid)(this[this.tableExamStudents.exam_idColumn]));
            }
            set {
                this[this.tableExamStudents.exam_idColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int testing_num {
            get {
                return ((int)(this[this.tableExamStudents.testing_numColumn]));
            }
            set {
                this[this.tableExamStudents.testing_numColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public System.Guid student_id {
            get {
                return ((global::System.Guid)(this[this.tableExamStudents.student_idColumn]));
            }
            set {
                this[this.tableExamStudents.student_idColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public System.Guid question_id {
            get {
                return ((global::System.Guid)(this[this.tableExamStudents.question_idColumn]));
            }
            set {
                this[this.tableExamStudents.question_idColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool isBonus {
            get {
                return ((bool)(this[this.tableExamStudents.isBonusColumn]));
            }
            set {
                this[this.tableExamStudents.isBonusColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool isCorrect {
            get {
                return ((bool)(this[this.tableExamStudents.isCorrectColumn]));
            }
            set {
                this[this.tableExamStudents.isCorrectColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string answerNumber {
            get {
                return ((string)(this[this.tableExamStudents.answerNumberColumn]));
            }
            set {
                this[this.tableExamStudents.answerNumberColumn] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public ExamRow ExamRow {
            get {
                return ((ExamRow)(this.GetParentRow(this.Table.ParentRelations["es2exam"])));
            }
            set {
                this.SetParentRow(value, this.Table.ParentRelations["es2exam"]);
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public StudentsRow StudentsRow {
            get {
                return ((StudentsRow)(this.GetParentRow(this.Table.ParentRelations["es2s"])));
            }
            set {
                this.SetParentRow(value, this.Table.ParentRelations["es2s"]);
            }
        }
    }
}
