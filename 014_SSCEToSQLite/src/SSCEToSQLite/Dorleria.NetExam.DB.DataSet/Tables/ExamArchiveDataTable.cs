/*
 * Defines the ExamArchive table, whose column set depends on the version number given at
 * construction. InitClass adds 24 fixed columns, plus a required documentRegulation column with
 * default 0 when the version is above 7. UpdateDataSchema adds that column later to a table built
 * with a version below 8. Every column goes through the RegisterColumn overloads, which add it and
 * then apply the not-null, unique and length rules in one shared helper.
 */
using System;
using System.Data;
using System.Diagnostics;
using Dorleria.NetExam.DB.DataSet.Tables.Rows;

namespace Dorleria.NetExam.DB.DataSet.Tables;

public class ExamArchiveDataTable : TypedTableBase<ExamArchiveRow> {
    /// <summary>
    /// InitClass, InitVars and UpdateDataSchema each test this value to decide whether
    /// documentRegulation belongs to the table.
    /// </summary>
    private int _version;

    /// <summary>
    /// Each field is set by InitClass or InitVars; _columnDocumentRegulation stays null while the
    /// table has no documentRegulation column.
    /// </summary>
    private DataColumn _columnId;
    private DataColumn _columnExamId;
    private DataColumn _columnTestTypeId;
    private DataColumn _columnResult;
    // Данные учебного заведения
    private DataColumn _columnSchoolLic;
    private DataColumn _columnSchoolInn;
    private DataColumn _columnSchoolName;
    private DataColumn _columnInspectorMidName;
    private DataColumn _columnIndividualNumber;
    private DataColumn _columnLastName;
    private DataColumn _columnElapsed;
    private DataColumn _columnElapsedBonus;
    private DataColumn _columnAttempt;
    private DataColumn _columnCategory;
    // Данные учащегося
    private DataColumn _columnStudentId;
    private DataColumn _columnBirthday;
    private DataColumn _columnFirstName;
    private DataColumn _columnMiddleName;
    // Данные инструктора
    private DataColumn _columnInstructorId;
    private DataColumn _columnInspectorLastName;
    private DataColumn _columnInspectorFirstName;
    private DataColumn _columnJobTitle;
    private DataColumn _columnJobStatus;
    private DataColumn _columnWorkplace;
    private DataColumn _columnDocumentRegulation;

    public ExamArchiveDataTable(int version) {
        TableName = "ExamArchive";
        // Must be stored before InitClass runs, because InitClass reads Version; version 7 yields
        // 24 columns and version 8 yields 25.
        _version = version;

        BeginInit();
        InitClass();
        EndInit();
    }

    /// <summary>
    /// A missing name leaves its field null; documentRegulation is looked up only for versions
    /// above 7, the same condition InitClass uses.
    /// </summary>
    [DebuggerNonUserCode]
    internal void InitVars() {
        _columnId = Columns["id"];
        _columnExamId = Columns["exam_id"];
        _columnTestTypeId = Columns["testType_id"];
        _columnResult = Columns["result"];
        _columnElapsed = Columns["elapsed"];
        _columnElapsedBonus = Columns["elapsed_bonus"];
        _columnAttempt = Columns["attempt"];
        _columnCategory = Columns["category"];
        _columnStudentId = Columns["student_id"];
        _columnBirthday = Columns["birthday"];
        _columnLastName = Columns["lastName"];
        _columnFirstName = Columns["firstName"];
        _columnMiddleName = Columns["midName"];
        _columnIndividualNumber = Columns["code"];
        _columnInstructorId = Columns["inspector_id"];
        _columnInspectorLastName = Columns["inspLastName"];
        _columnInspectorFirstName = Columns["inspFirstName"];
        _columnInspectorMidName = Columns["inspMidName"];
        _columnJobTitle = Columns["jobTitle"];
        _columnJobStatus = Columns["jobStatus"];
        _columnWorkplace = Columns["workplace"];
        _columnSchoolName = Columns["schoolName"];
        _columnSchoolInn = Columns["schoolInn"];
        _columnSchoolLic = Columns["schoolLic"];
        if (Version > 7) {
            _columnDocumentRegulation = Columns["documentRegulation"];
        }
    }

    /// <summary>
    /// The call order, not the field grouping above, fixes the column ordinals.
    /// </summary>
    [DebuggerNonUserCode]
    private void InitClass() {
        _columnId = RegisterColumn("id", typeof(Guid), isRequired: false, isUnique: true);
        _columnExamId = RegisterColumn("exam_id", typeof(Guid), isRequired: true);
        _columnTestTypeId = RegisterColumn("testType_id", typeof(Guid), isRequired: true);
        _columnResult = RegisterColumn("result", typeof(bool), isRequired: true);
        _columnSchoolLic = RegisterColumn("schoolLic", typeof(string), maxLength: 150);
        _columnSchoolInn = RegisterColumn("schoolInn", typeof(string), maxLength: 150);
        _columnSchoolName = RegisterColumn("schoolName", typeof(string), maxLength: 1024);
        _columnInspectorMidName = RegisterColumn("inspMidName", typeof(string), isRequired: true, maxLength: 150);
        _columnIndividualNumber = RegisterColumn("code", typeof(string), maxLength: 100);
        _columnLastName = RegisterColumn("lastName", typeof(string), isRequired: true, maxLength: 150);
        _columnElapsed = RegisterColumn("elapsed", typeof(long), isRequired: true);
        // elapsed_bonus, student_id and birthday are registered without isRequired, so they accept
        // DBNull.
        _columnElapsedBonus = RegisterColumn("elapsed_bonus", typeof(long));
        _columnAttempt = RegisterColumn("attempt", typeof(int), isRequired: true);
        _columnCategory = RegisterColumn("category", typeof(int), isRequired: true);
        _columnStudentId = RegisterColumn("student_id", typeof(Guid));
        _columnBirthday = RegisterColumn("birthday", typeof(DateTime));
        _columnFirstName = RegisterColumn("firstName", typeof(string), isRequired: true, maxLength: 150);
        _columnMiddleName = RegisterColumn("midName", typeof(string), isRequired: true, maxLength: 150);
        _columnInstructorId = RegisterColumn("inspector_id", typeof(Guid), isRequired: true);
        _columnInspectorLastName = RegisterColumn("inspLastName", typeof(string), isRequired: true, maxLength: 150);
        _columnInspectorFirstName = RegisterColumn("inspFirstName", typeof(string), isRequired: true, maxLength: 150);
        _columnJobTitle = RegisterColumn("jobTitle", typeof(string), maxLength: 200);
        _columnJobStatus = RegisterColumn("jobStatus", typeof(string), maxLength: 200);
        _columnWorkplace = RegisterColumn("workplace", typeof(string), maxLength: 500);
        if (Version > 7) {
            RegisterDocumentRegulation();
        }
    }

    /// <summary>
    /// The column is added before the rules are applied, so a duplicate name throws before any rule
    /// is set.
    /// </summary>
    private DataColumn RegisterColumn(string name, Type dataType, string expression = null, MappingType mappingType = MappingType.Element, bool isRequired = false, bool isUnique = false,
        int maxLength = -1) {
        var column = new DataColumn(name, dataType, expression, mappingType);
        Columns.Add(column);
        RegisterColumn(isRequired, isUnique, maxLength, column);
        return column;
    }
    /// <summary>
    /// DefaultValue is set before adding, so rows that leave this column unset take that value;
    /// this keeps documentRegulation's not-null rule satisfied with 0.
    /// </summary>
    private DataColumn RegisterColumn<T>(string name, Type dataType, T defaultValue, string expression = null, MappingType mappingType = MappingType.Element, bool isRequired = false, bool isUnique = false,
        int maxLength = -1) {
        var column = new DataColumn(name, dataType, expression, mappingType) {
            DefaultValue = defaultValue
        };
        Columns.Add(column);
        RegisterColumn(isRequired, isUnique, maxLength, column);
        return column;
    }

    /// <summary>
    /// isRequired or isUnique forbids DBNull, isUnique also adds uniqueness, and only a positive
    /// maxLength is applied, so -1 leaves strings unlimited. For id (isRequired false, isUnique
    /// true) the result is AllowDBNull false and Unique true.
    /// </summary>
    private static void RegisterColumn(bool isRequired, bool isUnique, int maxLength, DataColumn column) {
        if (isRequired || isUnique) {
            column.AllowDBNull = false;
        }

        if (isUnique) {
            column.Unique = true;
        }

        if (maxLength > 0) {
            column.MaxLength = maxLength;
        }
    }

    /// <summary>
    /// Creates no columns, so the version stays 0 and the fields stay null; the source must belong
    /// to a DataSet, and settings are copied only where they differ from it.
    /// </summary>
    [DebuggerNonUserCode]
    internal ExamArchiveDataTable(DataTable table) {
        TableName = table.TableName;

        if (table.CaseSensitive != table.DataSet.CaseSensitive) {
            CaseSensitive = table.CaseSensitive;
        }

        if (table.Locale.ToString() != table.DataSet.Locale.ToString()) {
            Locale = table.Locale;
        }

        if (table.Namespace != table.DataSet.Namespace) {
            Namespace = table.Namespace;
        }

        Prefix = table.Prefix;
        MinimumCapacity = table.MinimumCapacity;
    }

    /// <summary>
    /// With version 7, InitClass skipped documentRegulation and this adds it. At 8 or above the
    /// column already exists and a second add with that name would throw, so nothing is done.
    /// </summary>
    internal void UpdateDataSchema() {
        if (_version < 8) {
            RegisterDocumentRegulation();
        }
    }

    private void RegisterDocumentRegulation() {
        _columnDocumentRegulation = RegisterColumn("documentRegulation", typeof(int), 0, isRequired: true);
    }

    public int Version => _version;

    public DataColumn IdColumn {
        get => _columnId;
    }
    public DataColumn ExamIdColumn {
        get => _columnExamId;
    }
    public DataColumn TestTypeIdColumn {
        get => _columnTestTypeId;
    }
    public DataColumn ResultColumn {
        get => _columnResult;
    }
    public DataColumn SchoolLicColumn {
        get => _columnSchoolLic;
    }
    public DataColumn SchoolInnColumn {
        get => _columnSchoolInn;
    }
    public DataColumn SchoolNameColumn {
        get => _columnSchoolName;
    }
    public DataColumn InspectorMidNameColumn {
        get => _columnInspectorMidName;
    }
    public DataColumn IndividualNumberColumn {
        get => _columnIndividualNumber;
    }
    public DataColumn LastNameColumn {
        get => _columnLastName;
    }
    public DataColumn ElapsedColumn {
        get => _columnElapsed;
    }
    public DataColumn ElapsedBonusColumn {
        get => _columnElapsedBonus;
    }
    public DataColumn AttemptColumn {
        get => _columnAttempt;
    }
    public DataColumn CategoryColumn {
        get => _columnCategory;
    }
    public DataColumn StudentIdColumn {
        get => _columnStudentId;
    }
    public DataColumn BirthdayColumn {
        get => _columnBirthday;
    }
    public DataColumn FirstNameColumn {
        get => _columnFirstName;
    }
    public DataColumn MiddleNameColumn {
        get => _columnMiddleName;
    }
    public DataColumn InstructorIdColumn {
        get => _columnInstructorId;
    }
    public DataColumn InspectorLastNameColumn {
        get => _columnInspectorLastName;
    }
    public DataColumn InspectorFirstNameColumn {
        get => _columnInspectorFirstName;
    }
    public DataColumn JobTitleColumn {
        get => _columnJobTitle;
    }
    public DataColumn JobStatusColumn {
        get => _columnJobStatus;
    }
    public DataColumn WorkplaceColumn {
        get => _columnWorkplace;
    }
    /// <summary>
    /// Null unless the table was built with a version above 7 or UpdateDataSchema has added the
    /// column.
    /// </summary>
    public DataColumn DocumentRegulationColumn {
        get => _columnDocumentRegulation;
    }
}
