namespace Dorleria.RalviDor.DB.DataSet {
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Data;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using global::Dorleria.RalviDor.DB.DataSet.Tables;
    using global::Dorleria.RalviDor.DB.DataSet.Tables.Rows;

    namespace Dorleria.RalviDor.DB {

        [Serializable()]
        [DesignerCategory("code")]
        [ToolboxItem(true)]
        [XmlSchemaProvider("GetTypedDataSetSchema")]
        [XmlRoot("DatabaseDataSet")]
        [HelpKeyword("vs.data.DataSet")]
        public class DatabaseDataSet : DataSet {
            private readonly int _version;

            private DataRelation relationInsGroup2Groups;

            private DataRelation relationInstGroupToInstructors;

            private DataRelation relationStudent2Group;

            private DataRelation relationes2exam;

            private DataRelation relationes2s;

            private DataRelation relationexam2instructors;

            private DataRelation relationes2q;

            private ExamDataTable tableExam;

            private ExamStudentsDataTable tableExamStudents;

            private GroupsDataTable tableGroups;

            private InstructorsDataTable tableInstructors;

            private InstructorsToGroupsLinksDataTable tableInstructorsToGroupsLinks;

            private global::Dorleria.RalviDor.DB.DataSet.Tables.ExamArchiveDataTable exmArchivesTable;

            private SchoolDataTable tableSchool;

            private StudentsDataTable tableStudents;

            private QuestionsDataTable tableQuestions;

            private TicketsDataTable tableTickets;

            private AnswersDataTable tableAnswers;

            private SchemaSerializationMode _schemaSerializationMode = SchemaSerializationMode.IncludeSchema;

            [DebuggerNonUserCode()]
            public DatabaseDataSet(int version) {
                _version = version;
                this.BeginInit();
                this.InitClass();
                CollectionChangeEventHandler schemaChangedHandler1 = new CollectionChangeEventHandler(this.SchemaChanged);
                this.Tables.CollectionChanged += schemaChangedHandler1;
                this.Relations.CollectionChanged += schemaChangedHandler1;
                this.EndInit();
            }

            [DebuggerNonUserCode()]
            protected DatabaseDataSet(SerializationInfo info, StreamingContext context) : 
                    base(info, context, false) {
                if ((this.IsBinarySerialized(info, context) == true)) {
                    this.InitVars(false);
                    CollectionChangeEventHandler schemaChangedHandler1 = new CollectionChangeEventHandler(this.SchemaChanged);
                    this.Tables.CollectionChanged += schemaChangedHandler1;
                    this.Relations.CollectionChanged += schemaChangedHandler1;
                    return;
                }
                string strSchema = ((string)(info.GetValue("XmlSchema", typeof(string))));
                if ((this.DetermineSchemaSerializationMode(info, context) == SchemaSerializationMode.IncludeSchema)) {
                    DataSet ds = new DataSet();
                    ds.ReadXmlSchema(new XmlTextReader(new System.IO.StringReader(strSchema)));
                    if ((ds.Tables["Exam"] != null)) {
                        this.Tables.Add(new ExamDataTable(ds.Tables["Exam"]));
                    }
                    if ((ds.Tables["ExamStudents"] != null)) {
                        this.Tables.Add(new ExamStudentsDataTable(ds.Tables["ExamStudents"]));
                    }
                    if ((ds.Tables["Groups"] != null)) {
                        this.Tables.Add(new GroupsDataTable(ds.Tables["Groups"]));
                    }
                    if ((ds.Tables["Instructors"] != null)) {
                        this.Tables.Add(new InstructorsDataTable(ds.Tables["Instructors"]));
                    }
                    if ((ds.Tables["InstructorsToGroupsLinks"] != null)) {
                        this.Tables.Add(new InstructorsToGroupsLinksDataTable(ds.Tables["InstructorsToGroupsLinks"]));
                    }
                    if ((ds.Tables["ExamArchive"] != null)) {
                        this.Tables.Add(new global::Dorleria.RalviDor.DB.DataSet.Tables.ExamArchiveDataTable(ds.Tables["ExamArchive"]));
                    }
                    if ((ds.Tables["School"] != null)) {
                        this.Tables.Add(new SchoolDataTable(ds.Tables["School"]));
                    }
                    if ((ds.Tables["Students"] != null)) {
                        this.Tables.Add(new StudentsDataTable(ds.Tables["Students"]));
                    }
                    if ((ds.Tables["Questions"] != null)) {
                        this.Tables.Add(new QuestionsDataTable(ds.Tables["Questions"]));
                    }
                    if ((ds.Tables["Tickets"] != null)) {
                        this.Tables.Add(new TicketsDataTable(ds.Tables["Tickets"]));
                    }
                    if ((ds.Tables["Answers"] != null)) {
                        this.Tables.Add(new AnswersDataTable(ds.Tables["Answers"]));
                    }
                    this.DataSetName = ds.DataSetName;
                    this.Prefix = ds.Prefix;
                    this.Namespace = ds.Namespace;
                    this.Locale = ds.Locale;
                    this.CaseSensitive = ds.CaseSensitive;
                    this.EnforceConstraints = ds.EnforceConstraints;
                    this.Merge(ds, false, System.Data.MissingSchemaAction.Add);
                    this.InitVars();
                } else {
                    this.ReadXmlSchema(new XmlTextReader(new System.IO.StringReader(strSchema)));
                }
                this.GetSerializationData(info, context);
                CollectionChangeEventHandler schemaChangedHandler = new CollectionChangeEventHandler(this.SchemaChanged);
                Tables.CollectionChanged += schemaChangedHandler;
                this.Relations.CollectionChanged += schemaChangedHandler;
            }

            [DebuggerNonUserCode()]
            [Browsable(false)]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
            public ExamDataTable Exam {
                get {
                    return this.tableExam;
                }
            }
            
            [DebuggerNonUserCode()]
            [Browsable(false)]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
            public ExamStudentsDataTable ExamStudents {
                get {
                    return this.tableExamStudents;
                }
            }
            
            [DebuggerNonUserCode()]
            [Browsable(false)]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
            public GroupsDataTable Groups {
                get {
                    return this.tableGroups;
                }
            }
            
            [DebuggerNonUserCode()]
            [Browsable(false)]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
            public InstructorsDataTable Instructors {
                get {
                    return this.tableInstructors;
                }
            }
            
            [DebuggerNonUserCode()]
            [Browsable(false)]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
            public InstructorsToGroupsLinksDataTable InstructorsToGroupsLinks {
                get {
                    return this.tableInstructorsToGroupsLinks;
                }
            }
            
            [DebuggerNonUserCode()]
            [Browsable(false)]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
            public global::Dorleria.RalviDor.DB.DataSet.Tables.ExamArchiveDataTable ExmArchives {
                get {
                    return this.exmArchivesTable;
                }
            }
            
            [DebuggerNonUserCode()]
            [Browsable(false)]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
            public SchoolDataTable School {
                get {
                    return this.tableSchool;
                }
            }
            
            [DebuggerNonUserCode()]
            [Browsable(false)]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
            public StudentsDataTable Students {
                get {
                    return this.tableStudents;
                }
            }
            
            [DebuggerNonUserCode()]
            [Browsable(false)]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
            public QuestionsDataTable Questions {
                get {
                    return this.tableQuestions;
                }
            }
            
            [DebuggerNonUserCode()]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
            [Browsable(true)]
            public override SchemaSerializationMode SchemaSerializationMode {
                get {
                    return this._schemaSerializationMode;
                }
                set {
                    this._schemaSerializationMode = value;
                }
            }

            [DebuggerNonUserCode()]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
            public new DataTableCollection Tables {
                get {
                    return base.Tables;
                }
            }
            
            [DebuggerNonUserCode()]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
            public new DataRelationCollection Relations {
                get {
                    return base.Relations;
                }
            }
            
            [DebuggerNonUserCode()]
            [Browsable(false)]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
            public TicketsDataTable Tickets {
                get {
                    return this.tableTickets;
                }
            }
            
            [DebuggerNonUserCode()]
            [Browsable(false)]
            [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
            public AnswersDataTable Answers {
                get {
                    return this.tableAnswers;
                }
            }

            [DebuggerNonUserCode()]
            protected override void InitializeDerivedDataSet() {
                this.BeginInit();
                this.InitClass();
                this.EndInit();
            }

            [DebuggerNonUserCode()]
            public override DataSet Clone() {
                DatabaseDataSet cln = ((DatabaseDataSet)(base.Clone()));
                cln.InitVars();
                cln.SchemaSerializationMode = this.SchemaSerializationMode;
                return cln;
            }

            [DebuggerNonUserCode()]
            protected override bool ShouldSerializeTables() {
                return false;
            }
            
            [DebuggerNonUserCode()]
            protected override bool ShouldSerializeRelations() {
                return false;
            }

            [DebuggerNonUserCode()]
            protected override void ReadXmlSerializable(XmlReader reader) {
                if ((this.DetermineSchemaSerializationMode(reader) == SchemaSerializationMode.IncludeSchema)) {
                    this.Reset();
                    DataSet ds = new DataSet();
                    ds.ReadXml(reader);
                    if ((ds.Tables["Exam"] != null)) {
                        this.Tables.Add(new ExamDataTable(ds.Tables["Exam"]));
                    }
                    if ((ds.Tables["ExamStudents"] != null)) {
                        this.Tables.Add(new ExamStudentsDataTable(ds.Tables["ExamStudents"]));
                    }
                    if ((ds.Tables["Groups"] != null)) {
                        this.Tables.Add(new GroupsDataTable(ds.Tables["Groups"]));
                    }
                    if ((ds.Tables["Instructors"] != null)) {
                        this.Tables.Add(new InstructorsDataTable(ds.Tables["Instructors"]));
                    }
                    if ((ds.Tables["InstructorsToGroupsLinks"] != null)) {
                        this.Tables.Add(new InstructorsToGroupsLinksDataTable(ds.Tables["InstructorsToGroupsLinks"]));
                    }
                    if ((ds.Tables["ExamArchive"] != null)) {
                        this.Tables.Add(new global::Dorleria.RalviDor.DB.DataSet.Tables.ExamArchiveDataTable(ds.Tables["ExamArchive"]));
                    }
                    if ((ds.Tables["School"] != null)) {
                        this.Tables.Add(new SchoolDataTable(ds.Tables["School"]));
                    }
                    if ((ds.Tables["Students"] != null)) {
                        this.Tables.Add(new StudentsDataTable(ds.Tables["Students"]));
                    }
                    if ((ds.Tables["Questions"] != null)) {
                        this.Tables.Add(new QuestionsDataTable(ds.Tables["Questions"]));
                    }
                    if ((ds.Tables["Tickets"] != null)) {
                        this.Tables.Add(new TicketsDataTable(ds.Tables["Tickets"]));
                    }
                    if ((ds.Tables["Answers"] != null)) {
                        this.Tables.Add(new AnswersDataTable(ds.Tables["Answers"]));
                    }
                    this.DataSetName = ds.DataSetName;
                    this.Prefix = ds.Prefix;
                    this.Namespace = ds.Namespace;
                    this.Locale = ds.Locale;
                    this.CaseSensitive = ds.CaseSensitive;
                    this.EnforceConstraints = ds.EnforceConstraints;
                    this.Merge(ds, false, System.Data.MissingSchemaAction.Add);
                    this.InitVars();
                } else {
                    this.ReadXml(reader);
                    this.InitVars();
                }
            }

            [DebuggerNonUserCode()]
            protected override XmlSchema GetSchemaSerializable() {
                return this.GetSchemaSerializableInternal();
            }
            
            internal XmlSchema GetSchemaSerializableInternal() {
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                this.WriteXmlSchema(new XmlTextWriter(stream, null));
                stream.Position = 0;
                return XmlSchema.Read(new XmlTextReader(stream), null);
            }

            [DebuggerNonUserCode()]
            internal void InitVars() {
                this.InitVars(true);
            }

            [DebuggerNonUserCode()]
            internal void InitVars(bool initTable) {
                this.tableExam = ((ExamDataTable)(base.Tables["Exam"]));
                if ((initTable == true)) {
                    if ((this.tableExam != null)) {
                        this.tableExam.InitVars();
                    }
                }
                this.tableExamStudents = ((ExamStudentsDataTable)(base.Tables["ExamStudents"]));
                if ((initTable == true)) {
                    if ((this.tableExamStudents != null)) {
                        this.tableExamStudents.InitVars();
                    }
                }
                this.tableGroups = ((GroupsDataTable)(base.Tables["Groups"]));
                if ((initTable == true)) {
                    if ((this.tableGroups != null)) {
                        this.tableGroups.InitVars();
                    }
                }
                this.tableInstructors = ((InstructorsDataTable)(base.Tables["Instructors"]));
                if ((initTable == true)) {
                    if ((this.tableInstructors != null)) {
                        this.tableInstructors.InitVars();
                    }
                }
                this.tableTickets = ((TicketsDataTable)(base.Tables["Tickets"]));
                if ((initTable == true)) {
                    if ((this.tableTickets != null)) {
                        this.tableTickets.InitVars();
                    }
                }
                this.exmArchivesTable = ((global::Dorleria.RalviDor.DB.DataSet.Tables.ExamArchiveDataTable)(base.Tables["ExamArchive"]));
                if ((initTable == true)) {
                    if ((this.exmArchivesTable != null)) {
                        this.exmArchivesTable.InitVars();
                    }
                }
                this.tableInstructorsToGroupsLinks = ((InstructorsToGroupsLinksDataTable)(base.Tables["InstructorsToGroupsLinks"]));
                if ((initTable == true)) {
                    if ((this.tableInstructorsToGroupsLinks != null)) {
                        this.tableInstructorsToGroupsLinks.InitVars();
                    }
                }
                this.tableSchool = ((SchoolDataTable)(base.Tables["School"]));
                if ((initTable == true)) {
                    if ((this.tableSchool != null)) {
                        this.tableSchool.InitVars();
                    }
                }
                this.tableStudents = ((StudentsDataTable)(base.Tables["Students"]));
                if ((initTable == true)) {
                    if ((this.tableStudents != null)) {
                        this.tableStudents.InitVars();
                    }
                }
                this.tableQuestions = ((QuestionsDataTable)(base.Tables["Questions"]));
                if ((initTable == true)) {
                    if ((this.tableQuestions != null)) {
                        this.tableQuestions.InitVars();
                    }
                }
                this.tableAnswers = ((AnswersDataTable)(base.Tables["Answers"]));
                if ((initTable == true)) {
                    if ((this.tableAnswers != null)) {
                        this.tableAnswers.InitVars();
                    }
                }
                this.relationexam2instructors = base.Relations["exam2instructors"];
                this.relationes2exam = base.Relations["es2exam"];
                this.relationes2s = base.Relations["es2s"];
                this.relationes2q = base.Relations["es2q"];
                this.relationInsGroup2Groups = base.Relations["InsGroup2Groups"];
                this.relationInstGroupToInstructors = base.Relations["InstGroupToInstructors"];
                this.relationStudent2Group = base.Relations["Student2Group"];
            }

            [DebuggerNonUserCode()]
            private void InitClass() {
                this.DataSetName = "DatabaseDataSet";
                this.Prefix = "";
                this.Namespace = "http://tempuri.org/DatabaseDataSet.xsd";
                this.EnforceConstraints = true;
                this.SchemaSerializationMode = SchemaSerializationMode.IncludeSchema;
                this.tableExam = new ExamDataTable();
                base.Tables.Add(this.tableExam);
                this.tableExamStudents = new ExamStudentsDataTable();
                base.Tables.Add(this.tableExamStudents);
                this.tableGroups = new GroupsDataTable();
                base.Tables.Add(this.tableGroups);
                this.tableInstructors = new InstructorsDataTable();
                base.Tables.Add(this.tableInstructors);
                this.tableInstructorsToGroupsLinks = new InstructorsToGroupsLinksDataTable();
                base.Tables.Add(this.tableInstructorsToGroupsLinks);
                this.exmArchivesTable = new global::Dorleria.RalviDor.DB.DataSet.Tables.ExamArchiveDataTable(_version);
                base.Tables.Add(this.exmArchivesTable);
                this.tableSchool = new SchoolDataTable();
                base.Tables.Add(this.tableSchool);
                this.tableStudents = new StudentsDataTable(_version);
                base.Tables.Add(this.tableStudents);
                this.tableQuestions = new QuestionsDataTable();
                base.Tables.Add(this.tableQuestions);
                this.tableTickets = new TicketsDataTable();
                base.Tables.Add(this.tableTickets);
                this.tableAnswers = new AnswersDataTable();
                base.Tables.Add(this.tableAnswers);
                this.relationexam2instructors = new DataRelation("exam2instructors", new DataColumn[] {
                                this.tableInstructors.idColumn}, new DataColumn[] {
                                this.tableExam.instructor_idColumn}, false);
                this.Relations.Add(this.relationexam2instructors);
                this.relationes2exam = new DataRelation("es2exam", new DataColumn[] {
                                this.tableExam.idColumn}, new DataColumn[] {
                                this.tableExamStudents.exam_idColumn}, false);
                this.Relations.Add(this.relationes2exam);
                this.relationes2s = new DataRelation("es2s", new DataColumn[] {
                                this.tableStudents.idColumn}, new DataColumn[] {
                                this.tableExamStudents.student_idColumn}, false);
                this.Relations.Add(this.relationes2s);
                this.relationes2q = new DataRelation("es2q", new DataColumn[] {
                                this.tableQuestions.idColumn}, new DataColumn[] {
                                this.tableExamStudents.question_idColumn}, false);
                this.Relations.Add(this.relationes2q);
                this.relationInsGroup2Groups = new DataRelation("InsGroup2Groups", new DataColumn[] {
                                this.tableGroups.idColumn}, new DataColumn[] {
                                this.tableInstructorsToGroupsLinks.Groups_idColumn}, false);
                this.Relations.Add(this.relationInsGroup2Groups);
                this.relationInstGroupToInstructors = new DataRelation("InstGroupToInstructors", new DataColumn[] {
                                this.tableInstructors.idColumn}, new DataColumn[] {
                                this.tableInstructorsToGroupsLinks.Instructors_idColumn}, false);
                this.Relations.Add(this.relationInstGroupToInstructors);
                this.relationStudent2Group = new DataRelation("Student2Group", new DataColumn[] {
                                this.tableGroups.idColumn}, new DataColumn[] {
                                this.tableStudents.groupIdColumn}, false);
                this.Relations.Add(this.relationStudent2Group);
            }

            [DebuggerNonUserCode()]
            private bool ShouldSerializeExam() {
                return false;
            }

            [DebuggerNonUserCode()]
            private bool ShouldSerializeExamStudents() {
                return false;
            }

            [DebuggerNonUserCode()]
            private bool ShouldSerializeGroups() {
                return false;
            }

            [DebuggerNonUserCode()]
            private bool ShouldSerializeInstructors() {
                return false;
            }

            [DebuggerNonUserCode()]
            private bool ShouldSerializeInstructorsToGroupsLinks() {
                return false;
            }

            [DebuggerNonUserCode()]
            private bool ShouldSerializeSchool() {
                return false;
            }

            [DebuggerNonUserCode()]
            private bool ShouldSerializeStudents() {
                return false;
            }

            [DebuggerNonUserCode()]
            private void SchemaChanged(object sender, CollectionChangeEventArgs e) {
                if ((e.Action == CollectionChangeAction.Remove)) {
                    this.InitVars();
                }
            }
            
            public delegate void ExamRowChangeEventHandler(object sender, ExamRowChangeEvent e);
            
            public delegate void ExamStudentsRowChangeEventHandler(object sender, ExamStudentsRowChangeEvent e);
            
            public delegate void GroupsRowChangeEventHandler(object sender, GroupsRowChangeEvent e);
            
            public delegate void InstructorsRowChangeEventHandler(object sender, InstructorsRowChangeEvent e);
            
            public delegate void InstructorsToGroupsLinksRowChangeEventHandler(object sender, InstructorsToGroupsLinksRowChangeEvent e);
            
            public delegate void SchoolRowChangeEventHandler(object sender, SchoolRowChangeEvent e);
            
            public delegate void StudentsRowChangeEventHandler(object sender, StudentsRowChangeEvent e);
            
            public delegate void QuestionsRowChangeEventHandler(object sender, QuestionsRowChangeEvent e);
            
            public delegate void TicketsRowChangeEventHandler(object sender, TicketsRowChangeEvent e);
            
            public delegate void AnswersRowChangeEventHandler(object sender, AnswersRowChangeEvent e);

            public class ExamRowChangeEvent : EventArgs {
                
                private readonly System.Data.DataRowAction eventAction;
                
                private readonly ExamRow eventRow;
                
                [DebuggerNonUserCode()]
                public ExamRowChangeEvent(ExamRow row, System.Data.DataRowAction action) {
                    this.eventRow = row;
                    this.eventAction = action;
                }
                
                [DebuggerNonUserCode()]
                public ExamRow Row {
                    get {
                        return this.eventRow;
                    }
                }
                
                [DebuggerNonUserCode()]
                public System.Data.DataRowAction Action {
                    get {
                        return this.eventAction;
                    }
                }
            }
            
            public class ExamStudentsRowChangeEvent : EventArgs {
                
                private readonly System.Data.DataRowAction eventAction;
                
                private readonly ExamStudentsRow eventRow;
                
                [DebuggerNonUserCode()]
                public ExamStudentsRowChangeEvent(ExamStudentsRow row, System.Data.DataRowAction action) {
                    this.eventRow = row;
                    this.eventAction = action;
                }
                
                [DebuggerNonUserCode()]
                public ExamStudentsRow Row {
                    get {
                        return this.eventRow;
                    }
                }
                
                [DebuggerNonUserCode()]
                public System.Data.DataRowAction Action {
                    get {
                        return this.eventAction;
                    }
                }
            }
            
            public class GroupsRowChangeEvent : EventArgs {
                
                private readonly System.Data.DataRowAction eventAction;
                
                private readonly GroupsRow eventRow;
                
                [DebuggerNonUserCode()]
                public GroupsRowChangeEvent(GroupsRow row, System.Data.DataRowAction action) {
                    this.eventRow = row;
                    this.eventAction = action;
                }
                
                [DebuggerNonUserCode()]
                public GroupsRow Row {
                    get {
                        return this.eventRow;
                    }
                }
                
                [DebuggerNonUserCode()]
                public System.Data.DataRowAction Action {
                    get {
                        return this.eventAction;
                    }
                }
            }
            
            public class InstructorsRowChangeEvent : EventArgs {
                
                private readonly System.Data.DataRowAction eventAction;
                
                private readonly InstructorsRow eventRow;
                
                [DebuggerNonUserCode()]
                public InstructorsRowChangeEvent(InstructorsRow row, System.Data.DataRowAction action) {
                    this.eventRow = row;
                    this.eventAction = action;
                }
                
                [DebuggerNonUserCode()]
                public InstructorsRow Row {
                    get {
                        return this.eventRow;
                    }
                }
                
                [DebuggerNonUserCode()]
                public System.Data.DataRowAction Action {
                    get {
                        return this.eventAction;
                    }
                }
            }
            
            public class InstructorsToGroupsLinksRowChangeEvent : EventArgs {
                
                private readonly System.Data.DataRowAction eventAction;
                
                private readonly InstructorsToGroupsLinksRow eventRow;
                
                [DebuggerNonUserCode()]
                public InstructorsToGroupsLinksRowChangeEvent(InstructorsToGroupsLinksRow row, System.Data.DataRowAction action) {
                    this.eventRow = row;
                    this.eventAction = action;
                }
                
                [DebuggerNonUserCode()]
                public InstructorsToGroupsLinksRow Row {
                    get {
                        return this.eventRow;
                    }
                }
                
                [DebuggerNonUserCode()]
                public System.Data.DataRowAction Action {
                    get {
                        return this.eventAction;
                    }
                }
            }
            
            public class SchoolRowChangeEvent : EventArgs {
                
                private readonly System.Data.DataRowAction eventAction;
                
                private readonly SchoolRow eventRow;
                
                [DebuggerNonUserCode()]
                public SchoolRowChangeEvent(SchoolRow row, System.Data.DataRowAction action) {
                    this.eventRow = row;
                    this.eventAction = action;
                }
                
                [DebuggerNonUserCode()]
                public SchoolRow Row {
                    get {
                        return this.eventRow;
                    }
                }
                
                [DebuggerNonUserCode()]
                public System.Data.DataRowAction Action {
                    get {
                        return this.eventAction;
                    }
                }
            }
            
            public class StudentsRowChangeEvent : EventArgs {
                
                private readonly System.Data.DataRowAction eventAction;
                
                private readonly StudentsRow eventRow;
                
                [DebuggerNonUserCode()]
                public StudentsRowChangeEvent(StudentsRow row, System.Data.DataRowAction action) {
                    this.eventRow = row;
                    this.eventAction = action;
                }
                
                [DebuggerNonUserCode()]
                public StudentsRow Row {
                    get {
                        return this.eventRow;
                    }
                }
                
                [DebuggerNonUserCode()]
                public System.Data.DataRowAction Action {
                    get {
                        return this.eventAction;
                    }
                }
            }
            
            [DebuggerNonUserCode()]
            public class QuestionsRowChangeEvent : EventArgs {
                
                private readonly QuestionsRow eventRow;

                private readonly System.Data.DataRowAction eventAction;
                
                [DebuggerNonUserCode()]
                public QuestionsRowChangeEvent(QuestionsRow row, System.Data.DataRowAction action) {
                    this.eventRow = row;
                    this.eventAction = action;
                }
                
                [DebuggerNonUserCode()]
                public QuestionsRow Row {
                    get {
                        return this.eventRow;
                    }
                }
                
                [DebuggerNonUserCode()]
                public System.Data.DataRowAction Action {
                    get {
                        return this.eventAction;
                    }
                }
            }
            
            public class TicketsRowChangeEvent : EventArgs {
                
                private readonly TicketsRow eventRow;

                private readonly System.Data.DataRowAction eventAction;
                
                [DebuggerNonUserCode()]
                public TicketsRowChangeEvent(TicketsRow row, System.Data.DataRowAction action) {
                    this.eventRow = row;
                    this.eventAction = action;
                }
                
                [DebuggerNonUserCode()]
                public TicketsRow Row {
                    get {
                        return this.eventRow;
                    }
                }
                
                [DebuggerNonUserCode()]
                public System.Data.DataRowAction Action {
                    get {
                        return this.eventAction;
                    }
                }
            }
            
            public class AnswersRowChangeEvent : EventArgs {
                
                private readonly global::Dorleria.RalviDor.DB.DataSet.Tables.Rows.AnswersRow eventRow;

                private readonly System.Data.DataRowAction eventAction;
                
                [DebuggerNonUserCode()]
                public AnswersRowChangeEvent(global::Dorleria.RalviDor.DB.DataSet.Tables.Rows.AnswersRow row, System.Data.DataRowAction action) {
                    this.eventRow = row;
                    this.eventAction = action;
                }
                
                [DebuggerNonUserCode()]
                public global::Dorleria.RalviDor.DB.DataSet.Tables.Rows.AnswersRow Row {
                    get {
                        return this.eventRow;
                    }
                }
                
                [DebuggerNonUserCode()]
                public System.Data.DataRowAction Action {
                    get {
                        return this.eventAction;
                    }
                }
            }
        }
    }
}

#pragma warning restore 1591
