/*
 * Defines an in-memory table named ExamArchive whose twenty-three typed columns hold one flat
 * archived exam record: exam and attempt figures, the student's identity, the inspector's name and
 * job, and the school's details. The public constructor runs InitClass between BeginInit and
 * EndInit. InitClass creates every column through RegisterColumn, which adds the column and
 * applies its null, uniqueness and length rules in one place. Each column is also cached in a
 * private field that a typed *Column property returns, and InitVars refreshes those fields by name
 * when the columns already exist.
 */
namespace Dorleria.NetExam.DB.DataSet.Tables {
    using System;
    using System.Diagnostics;
    using System.Data;
    
    
    /// <summary>
    ///Represents the strongly named DataTable class.
    ///</summary>
    public class ExamArchiveDataTable : global::System.Data.TypedTableBase<global::Dorleria.NetExam.DB.DataSet.Tables.Rows.ExamArchiveRow> {
        /// <summary>
        /// Each field below caches one column of this table: InitClass fills it when creating the
        /// columns and InitVars when they already exist; otherwise it stays null.
        /// </summary>
        private System.Data.DataColumn _columnId;

        private System.Data.DataColumn _columnExamId;

        private System.Data.DataColumn _columnResult;

        private System.Data.DataColumn _columnSchoolLic;

        private System.Data.DataColumn _columnSchoolInn;

        private System.Data.DataColumn _columnSchoolName;

        private System.Data.DataColumn _columnInspectorMidName;

        private System.Data.DataColumn _columnIndividualNumber;

        private System.Data.DataColumn _columnLastName;

        private System.Data.DataColumn _columnElapsed;

        private System.Data.DataColumn _columnElapsedBonus;

        private System.Data.DataColumn _columnAttempt;

        private System.Data.DataColumn _columnCategory;

        private System.Data.DataColumn _columnStudentId;

        private System.Data.DataColumn _columnBirthday;

        private System.Data.DataColumn _columnFirstName;

        private System.Data.DataColumn _columnMiddleName;

        private System.Data.DataColumn _columnInstructorId;

        private System.Data.DataColumn _columnInspectorLastName;

        private System.Data.DataColumn _columnInspectorFirstName;

        private System.Data.DataColumn _columnJobTitle;

        private System.Data.DataColumn _columnJobStatus;

        private System.Data.DataColumn _columnWorkplace;

        /// <summary>
        /// BeginInit defers schema checks while InitClass adds columns and rules, and EndInit
        /// applies them together; without InitClass the table would have no columns and every
        /// *Column property would return null.
        /// </summary>
        public ExamArchiveDataTable() {
            this.TableName = "ExamArchive";
            this.BeginInit();
            InitClass();
            this.EndInit();
        }

        /// <summary>
        /// Rebinds every cached field to the column of the same name in Columns. The keys must
        /// match the names given to RegisterColumn, not the field names: _columnIndividualNumber
        /// reads "code", _columnInstructorId reads "inspector_id" and _columnMiddleName reads
        /// "midName". A key with no matching column leaves its field null, because the collection's
        /// string indexer returns null for an unknown name.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal void InitVars() {
            this._columnId = base.Columns["id"];
            this._columnExamId = base.Columns["exam_id"];
            this._columnResult = base.Columns["result"];
            this._columnElapsed = base.Columns["elapsed"];
            this._columnElapsedBonus = base.Columns["elapsed_bonus"];
            this._columnAttempt = base.Columns["attempt"];
            this._columnCategory = base.Columns["category"];
            this._columnStudentId = base.Columns["student_id"];
            this._columnBirthday = base.Columns["birthday"];
            this._columnLastName = base.Columns["lastName"];
            this._columnFirstName = base.Columns["firstName"];
            this._columnMiddleName = base.Columns["midName"];
            this._columnIndividualNumber = base.Columns["code"];
            this._columnInstructorId = base.Columns["inspector_id"];
            this._columnInspectorLastName = base.Columns["inspLastName"];
            this._columnInspectorFirstName = base.Columns["inspFirstName"];
            this._columnInspectorMidName = base.Columns["inspMidName"];
            this._columnJobTitle = base.Columns["jobTitle"];
            this._columnJobStatus = base.Columns["jobStatus"];
            this._columnWorkplace = base.Columns["workplace"];
            this._columnSchoolName = base.Columns["schoolName"];
            this._columnSchoolInn = base.Columns["schoolInn"];
            this._columnSchoolLic = base.Columns["schoolLic"];
        }

        /// <summary>
        /// Columns are added in the order of these calls, id first and workplace last, and an
        /// ItemArray for this table reads and writes values in that order. The fifth argument marks
        /// a column required, the sixth unique, and the seventh caps string length, where -1 means
        /// no cap.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        private void InitClass() {
            // id is the only unique column, which also makes it non-null, so a second row with the
            // same Guid or a row without an id is rejected.
            this._columnId = RegisterColumn("id", typeof(global::System.Guid), null, System.Data.MappingType.Element, false, true, -1);
            this._columnExamId = RegisterColumn("exam_id", typeof(global::System.Guid), null, System.Data.MappingType.Element, true, false, -1);
            this._columnResult = RegisterColumn("result", typeof(bool), null, System.Data.MappingType.Element, true, false, -1);
            // The three school columns accept DBNull but are capped at 150, 150 and 1024
            // characters.
            this._columnSchoolLic = RegisterColumn("schoolLic", typeof(string), null, System.Data.MappingType.Element, false, false, 150);
            this._columnSchoolInn = RegisterColumn("schoolInn", typeof(string), null, System.Data.MappingType.Element, false, false, 150);
            this._columnSchoolName = RegisterColumn("schoolName", typeof(string), null, System.Data.MappingType.Element, false, false, 1024);
            this._columnInspectorMidName = RegisterColumn("inspMidName", typeof(string), null, System.Data.MappingType.Element, true, false, 150);
            this._columnIndividualNumber = RegisterColumn("code", typeof(string), null, System.Data.MappingType.Element, false, false, 100);
            this._columnLastName = RegisterColumn("lastName", typeof(string), null, System.Data.MappingType.Element, true, false, 150);
            // elapsed must hold a value, while elapsed_bonus beside it may be DBNull.
            this._columnElapsed = RegisterColumn("elapsed", typeof(long), null, System.Data.MappingType.Element, true, false, -1);
            this._columnElapsedBonus = RegisterColumn("elapsed_bonus", typeof(long), null, System.Data.MappingType.Element, false, false, -1);
            this._columnAttempt = RegisterColumn("attempt", typeof(int), null, System.Data.MappingType.Element, true, false, -1);
            this._columnCategory = RegisterColumn("category", typeof(int), null, System.Data.MappingType.Element, true, false, -1);
            // student_id and birthday are optional, whereas lastName, firstName and midName are
            // required.
            this._columnStudentId = RegisterColumn("student_id", typeof(global::System.Guid), null, System.Data.MappingType.Element, false, false, -1);
            this._columnBirthday = RegisterColumn("birthday", typeof(global::System.DateTime), null, System.Data.MappingType.Element, false, false, -1);
            this._columnFirstName = RegisterColumn("firstName", typeof(string), null, System.Data.MappingType.Element, true, false, 150);
            this._columnMiddleName = RegisterColumn("midName", typeof(string), null, System.Data.MappingType.Element, true, false, 150);
            this._columnInstructorId = RegisterColumn("inspector_id", typeof(global::System.Guid), null, System.Data.MappingType.Element, true, false, -1);
            this._columnInspectorLastName = RegisterColumn("inspLastName", typeof(string), null, System.Data.MappingType.Element, true, false, 150);
            this._columnInspectorFirstName = RegisterColumn("inspFirstName", typeof(string), null, System.Data.MappingType.Element, true, false, 150);
            this._columnJobTitle = RegisterColumn("jobTitle", typeof(string), null, System.Data.MappingType.Element, false, false, 200);
            this._columnJobStatus = RegisterColumn("jobStatus", typeof(string), null, System.Data.MappingType.Element, false, false, 200);
            this._columnWorkplace = RegisterColumn("workplace", typeof(string), null, System.Data.MappingType.Element, false, false, 500);
        }

        /// <summary>
        /// Copies only table-level settings from an existing table, not its columns or rows, so the
        /// cached column fields stay null until InitVars runs against a populated Columns
        /// collection. The source table must belong to a DataSet, because that DataSet's settings
        /// are read below.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal ExamArchiveDataTable(System.Data.DataTable table) {
            this.TableName = table.TableName;
            // CaseSensitive, Locale and Namespace are copied only where the source overrides its
            // DataSet's value, so inherited settings are left to be inherited here as well.
            if ((table.CaseSensitive != table.DataSet.CaseSensitive)) {
                this.CaseSensitive = table.CaseSensitive;
            }
            // Cultures are compared by name, so two separate CultureInfo objects for "en-US" count
            // as equal and nothing is copied.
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
        /// Every *Column property returns its cached field without a name lookup, so it is null
        /// until InitClass or InitVars has run for this instance.
        /// </summary>
        public System.Data.DataColumn IdColumn {
            get {
                return this._columnId;
            }
        }

        public System.Data.DataColumn ExamIdColumn {
            get {
                return this._columnExamId;
            }
        }

        public System.Data.DataColumn ResultColumn {
            get {
                return this._columnResult;
            }
        }

        public System.Data.DataColumn SchoolLicColumn {
            get {
                return this._columnSchoolLic;
            }
        }

        public System.Data.DataColumn SchoolInnColumn {
            get {
                return this._columnSchoolInn;
            }
        }

        public System.Data.DataColumn SchoolNameColumn {
            get {
                return this._columnSchoolName;
            }
        }

        public System.Data.DataColumn InspectorMidNameColumn {
            get {
                return this._columnInspectorMidName;
            }
        }

        /// <summary>
        /// Returns the column named "code".
        /// </summary>
        public System.Data.DataColumn IndividualNumberColumn {
            get {
                return this._columnIndividualNumber;
            }
        }

        public System.Data.DataColumn LastNameColumn {
            get {
                return this._columnLastName;
            }
        }

        public System.Data.DataColumn ElapsedColumn {
            get {
                return this._columnElapsed;
            }
        }

        public System.Data.DataColumn ElapsedBonusColumn {
            get {
                return this._columnElapsedBonus;
            }
        }

        public System.Data.DataColumn AttemptColumn {
            get {
                return this._columnAttempt;
            }
        }

        public System.Data.DataColumn CategoryColumn {
            get {
                return this._columnCategory;
            }
        }

        public System.Data.DataColumn StudentIdColumn {
            get {
                return this._columnStudentId;
            }
        }

        public System.Data.DataColumn BirthdayColumn {
            get {
                return this._columnBirthday;
            }
        }

        public System.Data.DataColumn FirstNameColumn {
            get {
                return this._columnFirstName;
            }
        }

        public System.Data.DataColumn MiddleNameColumn {
            get {
                return this._columnMiddleName;
            }
        }

        /// <summary>
        /// Returns the column named "inspector_id".
        /// </summary>
        public System.Data.DataColumn InstructorIdColumn {
            get {
                return this._columnInstructorId;
            }
        }

        public System.Data.DataColumn InspectorLastNameColumn {
            get {
                return this._columnInspectorLastName;
            }
        }

        public System.Data.DataColumn InspectorFirstNameColumn {
            get {
                return this._columnInspectorFirstName;
            }
        }

        public System.Data.DataColumn JobTitleColumn {
            get {
                return this._columnJobTitle;
            }
        }

        public System.Data.DataColumn JobStatusColumn {
            get {
                return this._columnJobStatus;
            }
        }

        public System.Data.DataColumn WorkplaceColumn {
            get {
                return this._columnWorkplace;
            }
        }

        /// <summary>
        /// Creates the column, adds it to Columns before applying any rule, and returns it for
        /// InitClass to cache. Every call in this table passes a null expression and
        /// MappingType.Element.
        /// </summary>
        private System.Data.DataColumn RegisterColumn(string name, System.Type dataType, string expression = null, System.Data.MappingType mappingType = System.Data.MappingType.Element, bool isRequired = false, bool isUnique = false, int maxLength = -1)
        {
            DataColumn column = new DataColumn(name, dataType, expression, mappingType);
            Columns.Add(column);

            // A unique column is made non-null even when isRequired is false, as id shows
            // (isRequired false, isUnique true).
            bool enforceNullDenyColumn = isRequired || isUnique;
            if (enforceNullDenyColumn)
            {
                column.AllowDBNull = false;
            }

            // Marking a column in a table Unique adds a matching UniqueConstraint, so duplicate
            // values are refused when rows are added or edited.
            if (isUnique)
            {
                column.Unique = true;
            }

            // Only a positive length sets a cap, such as 150 for the name columns; zero and the
            // default -1 leave MaxLength at its default of no limit.
            if (maxLength > 0)
            {
                column.MaxLength = maxLength;
            }

            return column;
        }
    }
}
