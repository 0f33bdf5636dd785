 namespace Dorleria.NetExam.DB.DataSet.Tables.Rows {
    
    
    /// <summary>
    ///Represents strongly named DataRow class.
    ///</summary>
    public class GroupsRow : global::System.Data.DataRow {
        
        private GroupsDataTable tableGroups;
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        internal GroupsRow(global::System.Data.DataRowBuilder rb) : 
                base(rb) {
            this.tableGroups = ((GroupsDataTable)(this.Table));
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public System.Guid id {
            get {
                return ((global::System.Guid)(this[this.tableGroups.idColumn]));
            }
            set {
                this[this.tableGroups.idColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public string name {
            get {
                return ((string)(this[this.tableGroups.nameColumn]));
            }
            set {
                this[this.tableGroups.nameColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public System.DateTime created {
            get {
                return ((global::System.DateTime)(this[this.tableGroups.createdColumn]));
            }
            set {
                this[this.tableGroups.createdColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public System.DateTime fromDate {
            get {
                try {
                    return ((global::System.DateTime)(this[this.tableGroups.fromDateColumn]));
                }
                catch (global::System.InvalidCastException e) {
                    throw new global::System.Data.StrongTypingException("The value for column \'fromDate\' in table \'Groups\' is DBNull.", e);
                }
            }
            set {
                this[this.tableGroups.fromDateColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public System.DateTime toDate {
            get {
                try {
                    return ((global::System.DateTime)(this[this.tableGroups.toDateColumn]));
                }
                catch (global::System.InvalidCastException e) {
                    throw new global::System.Data.StrongTypingException("The value for column \'toDate\' in table \'Groups\' is DBNull.", e);
                }
            }
            set {
                this[this.tableGroups.toDateColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public System.Guid TicketCategories_id {
            get {
                try {
                    return ((global::System.Guid)(this[this.tableGroups.TicketCategories_idColumn]));
                }
                catch (global::System.InvalidCastException e) {
                    throw new global::System.Data.StrongTypingException("The value for column \'TicketCategories_id\' in table \'Groups\' is DBNull.", e);
                }
            }
            set {
                this[this.tableGroups.TicketCategories_idColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool IsArchive {
            get {
                return ((bool)(this[this.tableGroups.IsArchiveColumn]));
            }
            set {
                this[this.tableGroups.IsArchiveColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool IsfromDateNull() {
            return this.IsNull(this.tableGroups.fromDateColumn);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public void SetfromDateNull() {
            this[this.tableGroups.fromDateColumn] = global::System.Convert.DBNull;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool IstoDateNull() {
            return this.IsNull(this.tableGroups.toDateColumn);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public void SettoDateNull() {
            this[this.tableGroups.toDateColumn] = global::System.Convert.DBNull;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool IsTicketCategories_idNull() {
            return this.IsNull(this.tableGroups.TicketCategories_idColumn);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public void SetTicketCategories_idNull() {
            this[this.tableGroups.TicketCategories_idColumn] = global::System.Convert.DBNull;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public InstructorsToGroupsLinksRow[] GetInstructorsToGroupsLinksRows() {
            if ((this.Table.ChildRelations["InsGroup2Groups"] == null)) {
                return new InstructorsToGroupsLinksRow[0];
            }
            else {
                return ((InstructorsToGroupsLinksRow[])(base.GetChildRows(this.Table.ChildRelations["InsGroup2Groups"])));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public StudentsRow[] GetStudentsRows() {
            if ((this.Table.ChildRelations["Student2Group"] == null)) {
                return new StudentsRow[0];
            }
            else {
                return ((StudentsRow[])(base.GetChildRows(this.Table.ChildRelations["Student2Group"])));
            }
        }
    }
    
    /// <summary>
    ///Represents strongly named DataRow class.
    ///</summary>
    public class InstructorsRow : global::System.Data.DataRow {
        
        private InstructorsDataTable tableInstructors;
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        internal InstructorsRow(global::System.Data.DataRowBuilder rb) : 
                base(rb) {
            this.tableInstructors = ((InstructorsDataTable)(this.Table));
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public System.Guid id {
            get {
                return ((global::System.Guid)(this[this.tableInstructors.idColumn]));
            }
            set {
                this[this.tableInstructors.idColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public string nick {
            get {
                return ((string)(this[this.tableInstructors.nickColumn]));
            }
            set {
                this[this.tableInstructors.nickColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public string last_name {
            get {
                try {
                    return ((string)(this[this.tableInstructors.last_nameColumn]));
                }
                catch (global::System.InvalidCastException e) {
                    throw new global::System.Data.StrongTypingException("The value for column \'last_name\' in table \'Instructors\' is DBNull.", e);
                }
            }
            set {
                this[this.tableInstructors.last_nameColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public string first_name {
            get {
                try {
                    return ((string)(this[this.tableInstructors.first_nameColumn]));
                }
                catch (global::System.InvalidCastException e) {
                    throw new global::System.Data.StrongTypingException("The value for column \'first_name\' in table \'Instructors\' is DBNull.", e);
                }
            }
            set {
                this[this.tableInstructors.first_nameColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public string mid_name {
            get {
                try {
                    return ((string)(this[this.tableInstructors.mid_nameColumn]));
                }
                catch (global::System.InvalidCastException e) {
                    throw new global::System.Data.StrongTypingException("The value for column \'mid_name\' in table \'Instructors\' is DBNull.", e);
                }
            }
            set {
                this[this.tableInstructors.mid_nameColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public string password {
            get {
                try {
                    return ((string)(this[this.tableInstructors.passwordColumn]));
                }
                catch (global::System.InvalidCastException e) {
                    throw new global::System.Data.StrongTypingException("The value for column \'password\' in table \'Instructors\' is DBNull.", e);
                }
            }
            set {
                this[this.tableInstructors.passwordColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public int savepasw {
            get {
                return ((int)(this[this.tableInstructors.savepaswColumn]));
            }
            set {
                this[this.tableInstructors.savepaswColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public int UserType {
            get {
                return ((int)(this[this.tableInstructors.UserTypeColumn]));
            }
            set {
                this[this.tableInstructors.UserTypeColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public string JobTitle {
            get {
                try {
                    return ((string)(this[this.tableInstructors.JobTitleColumn]));
                }
                catch (global::System.InvalidCastException e) {
                    throw new global::System.Data.StrongTypingException("The value for column \'JobTitle\' in table \'Instructors\' is DBNull.", e);
                }
            }
            set {
                this[this.tableInstructors.JobTitleColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public string JobStatus {
            get {
                try {
                    return ((string)(this[this.tableInstructors.JobStatusColumn]));
                }
                catch (global::System.InvalidCastException e) {
                    throw new global::System.Data.StrongTypingException("The value for column \'JobStatus\' in table \'Instructors\' is DBNull.", e);
                }
            }
            set {
                this[this.tableInstructors.JobStatusColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public string WorkPlace {
            get {
                try {
                    return ((string)(this[this.tableInstructors.WorkPlaceColumn]));
                }
                catch (global::System.InvalidCastException e) {
                    throw new global::System.Data.StrongTypingException("The value for column \'WorkPlace\' in table \'Instructors\' is DBNull.", e);
                }
            }
            set {
                this[this.tableInstructors.WorkPlaceColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool Islast_nameNull() {
            return this.IsNull(this.tableInstructors.last_nameColumn);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public void Setlast_nameNull() {
            this[this.tableInstructors.last_nameColumn] = global::System.Convert.DBNull;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool Isfirst_nameNull() {
            return this.IsNull(this.tableInstructors.first_nameColumn);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public void Setfirst_nameNull() {
            this[this.tableInstructors.first_nameColumn] = global::System.Convert.DBNull;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool Ismid_nameNull() {
            return this.IsNull(this.tableInstructors.mid_nameColumn);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public void Setmid_nameNull() {
            this[this.tableInstructors.mid_nameColumn] = global::System.Convert.DBNull;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool IspasswordNull() {
            return this.IsNull(this.tableInstructors.passwordColumn);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public void SetpasswordNull() {
            this[this.tableInstructors.passwordColumn] = global::System.Convert.DBNull;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool IsJobTitleNull() {
            return this.IsNull(this.tableInstructors.JobTitleColumn);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public void SetJobTitleNull() {
            this[this.tableInstructors.JobTitleColumn] = global::System.Convert.DBNull;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool IsJobStatusNull() {
            return this.IsNull(this.tableInstructors.JobStatusColumn);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public void SetJobStatusNull() {
            this[this.tableInstructors.JobStatusColumn] = global::System.Convert.DBNull;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool IsWorkPlaceNull() {
            return this.IsNull(this.tableInstructors.WorkPlaceColumn);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public void SetWorkPlaceNull() {
            this[this.tableInstructors.WorkPlaceColumn] = global::System.Convert.DBNull;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public ExamRow[] GetExamRows() {
            if ((this.Table.ChildRelations["exam2instructors"] == null)) {
                return new ExamRow[0];
            }
            else {
                return ((ExamRow[])(base.GetChildRows(this.Table.ChildRelations["exam2instructors"])));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public InstructorsToGroupsLinksRow[] GetInstructorsToGroupsLinksRows() {
            if ((this.Table.ChildRelations["InstGroupToInstructors"] == null)) {
                return new InstructorsToGroupsLinksRow[0];
            }
            else {
                return ((InstructorsToGroupsLinksRow[])(base.GetChildRows(this.Table.ChildRelations["InstGroupToInstructors"])));
            }
        }
    }
    
    /// <summary>
    ///Represents strongly named DataRow class.
    ///</summary>
    public class InstructorsToGroupsLinksRow : global::System.Data.DataRow {
        
        private InstructorsToGroupsLinksDataTable tableInstructorsToGroupsLinks;
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        internal InstructorsToGroupsLinksRow(global::System.Data.DataRowBuilder rb) : 
                base(rb) {
            this.tableInstructorsToGroupsLinks = ((InstructorsToGroupsLinksDataTable)(this.Table));
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public System.Guid Groups_id {
            get {
                return ((global::System.Guid)(this[this.tableInstructorsToGroupsLinks.Groups_idColumn]));
            }
            set {
                this[this.tableInstructorsToGroupsLinks.Groups_idColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public System.Guid Instructors_id {
            get {
                return ((global::System.Guid)(this[this.tableInstructorsToGroupsLinks.Instructors_idColumn]));
            }
            set {
                this[this.tableInstructorsToGroupsLinks.Instructors_idColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public System.Guid id {
            get {
                return ((global::System.Guid)(this[this.tableInstructorsToGroupsLinks.idColumn]));
            }
            set {
                this[this.tableInstructorsToGroupsLinks.idColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public GroupsRow GroupsRow {
            get {
                return ((GroupsRow)(this.GetParentRow(this.Table.ParentRelations["InsGroup2Groups"])));
            }
            set {
                this.SetParentRow(value, this.Table.ParentRelations["InsGroup2Groups"]);
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public InstructorsRow InstructorsRow {
            get {
                return ((InstructorsRow)(this.GetParentRow(this.Table.ParentRelations["InstGroupToInstructors"])));
            }
            set {
                this.SetParentRow(value, this.Table.ParentRelations["InstGroupToInstructors"]);
            }
        }
    }
    
    /// <summary>
    ///Represents strongly named DataRow class.
    ///</summary>
    public class QuestionsRow : global::System.Data.DataRow {
        
        private QuestionsDataTable tableQuestions;
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        internal QuestionsRow(global::System.Data.DataRowBuilder rb) : 
                base(rb) {
            this.tableQuestions = ((QuestionsDataTable)(this.Table));
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public System.Guid id {
            get {
                return ((global::System.Guid)(this[this.tableQuestions.idColumn]));
            }
            set {
                this[this.tableQuestions.idColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public string text {
            get {
                return ((string)(this[this.tableQuestions.textColumn]));
            }
            set {
                this[this.tableQuestions.textColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool isReadOnly {
            get {
                return ((bool)(this[this.tableQuestions.isReadOnlyColumn]));
            }
            set {
                this[this.tableQuestions.isReadOnlyColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public System.Guid categoryId {
            get {
                try {
                    return ((global::System.Guid)(this[this.tableQuestions.categoryIdColumn]));
                }
                catch (global::System.InvalidCastException e) {
                    throw new global::System.Data.StrongTypingException("The value for column \'categoryId\' in table \'Questions\' is DBNull.", e);
                }
            }
            set {
                this[this.tableQuestions.categoryIdColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public System.Guid imageId {
            get {
                try {
                    return ((global::System.Guid)(this[this.tableQuestions.imageIdColumn]));
                }
                catch (global::System.InvalidCastException e) {
                    throw new global::System.Data.StrongTypingException("The value for column \'imageId\' in table \'Questions\' is DBNull.", e);
                }
            }
            set {
                this[this.tableQuestions.imageIdColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public string comments {
            get {
                try {
                    return ((string)(this[this.tableQuestions.commentsColumn]));
                }
                catch (global::System.InvalidCastException e) {
                    throw new global::System.Data.StrongTypingException("The value for column \'comments\' in table \'Questions\' is DBNull.", e);
                }
            }
            set {
                this[this.tableQuestions.commentsColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public System.Guid ticket_id {
            get {
                try {
                    return ((global::System.Guid)(this[this.tableQuestions.ticket_idColumn]));
                }
                catch (global::System.InvalidCastException e) {
                    throw new global::System.Data.StrongTypingException("The value for column \'ticket_id\' in table \'Questions\' is DBNull.", e);
                }
            }
            set {
                this[this.tableQuestions.ticket_idColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public int OriginalNum {
            get {
                try {
                    return ((int)(this[this.tableQuestions.OriginalNumColumn]));
                }
                catch (global::System.InvalidCastException e) {
                    throw new global::System.Data.StrongTypingException("The value for column \'OriginalNum\' in table \'Questions\' is DBNull.", e);
                }
            }
            set {
                this[this.tableQuestions.OriginalNumColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public System.DateTime LastEdited {
            get {
                try {
                    return ((global::System.DateTime)(this[this.tableQuestions.LastEditedColumn]));
                }
                catch (global::System.InvalidCastException e) {
                    throw new global::System.Data.StrongTypingException("The value for column \'LastEdited\' in table \'Questions\' is DBNull.", e);
                }
            }
            set {
                this[this.tableQuestions.LastEditedColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool isArchive {
            get {
                return ((bool)(this[this.tableQuestions.isArchiveColumn]));
            }
            set {
                this[this.tableQuestions.isArchiveColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public System.Guid LinkToId {
            get {
                try {
                    return ((global::System.Guid)(this[this.tableQuestions.LinkToIdColumn]));
                }
                catch (global::System.InvalidCastException e) {
                    throw new global::System.Data.StrongTypingException("The value for column \'LinkToId\' in table \'Questions\' is DBNull.", e);
                }
            }
            set {
                this[this.tableQuestions.LinkToIdColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public QuestionsRow QuestionsRowParent {
            get {
                return ((QuestionsRow)(this.GetParentRow(this.Table.ParentRelations["q2q"])));
            }
            set {
                this.SetParentRow(value, this.Table.ParentRelations["q2q"]);
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool IscategoryIdNull() {
            return this.IsNull(this.tableQuestions.categoryIdColumn);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public void SetcategoryIdNull() {
            this[this.tableQuestions.categoryIdColumn] = global::System.Convert.DBNull;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool IsimageIdNull() {
            return this.IsNull(this.tableQuestions.imageIdColumn);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public void SetimageIdNull() {
            this[this.tableQuestions.imageIdColumn] = global::System.Convert.DBNull;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool IscommentsNull() {
            return this.IsNull(this.tableQuestions.commentsColumn);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public void SetcommentsNull() {
            this[this.tableQuestions.commentsColumn] = global::System.Convert.DBNull;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool Isticket_idNull() {
            return this.IsNull(this.tableQuestions.ticket_idColumn);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public void Setticket_idNull() {
            this[this.tableQuestions.ticket_idColumn] = global::System.Convert.DBNull;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool IsOriginalNumNull() {
            return this.IsNull(this.tableQuestions.OriginalNumColumn);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public void SetOriginalNumNull() {
            this[this.tableQuestions.OriginalNumColumn] = global::System.Convert.DBNull;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool IsLastEditedNull() {
            return this.IsNull(this.tableQuestions.LastEditedColumn);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public void SetLastEditedNull() {
            this[this.tableQuestions.LastEditedColumn] = global::System.Convert.DBNull;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool IsLinkToIdNull() {
            return this.IsNull(this.tableQuestions.LinkToIdColumn);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public void SetLinkToIdNull() {
            this[this.tableQuestions.LinkToIdColumn] = global::System.Convert.DBNull;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public QuestionsRow[] GetQuestionsRows() {
            if ((this.Table.ChildRelations["q2q"] == null)) {
                return new QuestionsRow[0];
            }
            else {
                return ((QuestionsRow[])(base.GetChildRows(this.Table.ChildRelations["q2q"])));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public ExamStudentsRow[] GetExamStudentsRows() {
            if ((this.Table.ChildRelations["es2q"] == null)) {
                return new ExamStudentsRow[0];
            }
            else {
                return ((ExamStudentsRow[])(base.GetChildRows(this.Table.ChildRelations["es2q"])));
            }
        }
    }
    
    /// <summary>
    ///Represents strongly named DataRow class.
    ///</summary>
    public class SchoolRow : global::System.Data.DataRow {
        
        private SchoolDataTable tableSchool;
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        internal SchoolRow(global::System.Data.DataRowBuilder rb) : 
                base(rb) {
            this.tableSchool = ((SchoolDataTable)(this.Table));
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public System.Guid id {
            get {
                return ((global::System.Guid)(this[this.tableSchool.idColumn]));
            }
            set {
                this[this.tableSchool.idColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public string name {
            get {
                try {
                    return ((string)(this[this.tableSchool.nameColumn]));
                }
                catch (global::System.InvalidCastException e) {
                    throw new global::System.Data.StrongTypingException("The value for column \'name\' in table \'School\' is DBNull.", e);
                }
            }
            set {
                this[this.tableSchool.nameColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public string inn {
            get {
                try {
                    return ((string)(this[this.tableSchool.innColumn]));
                }
                catch (global::System.InvalidCastException e) {
                    throw new global::System.Data.StrongTypingException("The value for column \'inn\' in table \'School\' is DBNull.", e);
                }
            }
            set {
                this[this.tableSchool.innColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public string lic {
            get {
                try {
                    return ((string)(this[this.tableSchool.licColumn]));
                }
                catch (global::System.InvalidCastException e) {
                    throw new global::System.Data.StrongTypingException("The value for column \'lic\' in table \'School\' is DBNull.", e);
                }
            }
            set {
                this[this.tableSchool.licColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public System.DateTime lic_dt_begin {
            get {
                try {
                    return ((global::System.DateTime)(this[this.tableSchool.lic_dt_beginColumn]));
                }
                catch (global::System.InvalidCastException e) {
                    throw new global::System.Data.StrongTypingException("The value for column \'lic_dt_begin\' in table \'School\' is DBNull.", e);
                }
            }
            set {
                this[this.tableSchool.lic_dt_beginColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public System.DateTime lic_dt_end {
            get {
                try {
                    return ((global::System.DateTime)(this[this.tableSchool.lic_dt_endColumn]));
                }
                catch (global::System.InvalidCastException e) {
                    throw new global::System.Data.StrongTypingException("The value for column \'lic_dt_end\' in table \'School\' is DBNull.", e);
                }
            }
            set {
                this[this.tableSchool.lic_dt_endColumn] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool IsnameNull() {
            return this.IsNull(this.tableSchool.nameColumn);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public void SetnameNull() {
            this[this.tableSchool.nameColumn] = global::System.Convert.DBNull;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool IsinnNull() {
            return this.IsNull(this.tableSchool.innColumn);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public void SetinnNull() {
            this[this.tableSchool.innColumn] = global::System.Convert.DBNull;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool IslicNull() {
            return this.IsNull(this.tableSchool.licColumn);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public void SetlicNull() {
            this[this.tableSchool.licColumn] = global::System.Convert.DBNull;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool Islic_dt_beginNull() {
            return this.IsNull(this.tableSchool.lic_dt_beginColumn);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public void Setlic_dt_beginNull() {
            this[this.tableSchool.lic_dt_beginColumn] = global::System.Convert.DBNull;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public bool Islic_dt_endNull() {
            return this.IsNull(this.tableSchool.lic_dt_endColumn);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        public void Setlic_dt_endNull() {
            this[this.tableSchool.lic_dt_endColumn] = global::System.Convert.DBNull;
        }
    }
}
