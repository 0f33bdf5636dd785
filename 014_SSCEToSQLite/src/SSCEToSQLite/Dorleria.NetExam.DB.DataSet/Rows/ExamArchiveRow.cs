/*
 * Exposes one row of ExamArchiveDataTable as typed properties, each reading and writing a single
 * column through the column objects of the owning table. The constructor caches that table once,
 * so every accessor goes straight to its column. Non-nullable getters unbox directly, so a DBNull
 * or a differently typed value in a column throws InvalidCastException. Only elapsed_bonus
 * converts between DBNull and null, in both directions.
 */
using System;
using System.Data;
using System.Diagnostics;
using Dorleria.NetExam.DB.DataSet.Tables;

namespace Dorleria.NetExam.DB.DataSet.Tables.Rows;

public class ExamArchiveRow : DataRow {
    private readonly ExamArchiveDataTable _tableExam;

    [DebuggerNonUserCode]
    internal ExamArchiveRow(DataRowBuilder rb) : base(rb) {
        // Rows come from a DataRowBuilder supplied by the table, so Table is already set here; if
        // the owning table is not an ExamArchiveDataTable, this cast throws and the row cannot be
        // created.
        _tableExam = (ExamArchiveDataTable)Table;
    }

    // Данные протокола
    [DebuggerNonUserCode]
    public Guid id {
        // An unboxing cast like this one throws InvalidCastException when the cell holds
        // DBNull.Value, so an unset id fails on read rather than returning Guid.Empty.
        get => (Guid)this[_tableExam.IdColumn];
        set => this[_tableExam.IdColumn] = value;
    }
    [DebuggerNonUserCode]
    public Guid exam_id {
        get => (Guid)this[_tableExam.ExamIdColumn];
        set => this[_tableExam.ExamIdColumn] = value;
    }
    [DebuggerNonUserCode]
    public Guid testType_id {
        get => (Guid)this[_tableExam.TestTypeIdColumn];
        set => this[_tableExam.TestTypeIdColumn] = value;
    }
    [DebuggerNonUserCode]
    public bool result {
        get => (bool)this[_tableExam.ResultColumn];
        set => this[_tableExam.ResultColumn] = value;
    }
    // Данные учебного заведения
    [DebuggerNonUserCode]
    public string schoolLic {
        get => (string)this[_tableExam.SchoolLicColumn];
        set => this[_tableExam.SchoolLicColumn] = value;
    }
    [DebuggerNonUserCode]
    public string schoolInn {
        get => (string)this[_tableExam.SchoolInnColumn];
        set => this[_tableExam.SchoolInnColumn] = value;
    }
    [DebuggerNonUserCode]
    public string schoolName {
        get => (string)this[_tableExam.SchoolNameColumn];
        set => this[_tableExam.SchoolNameColumn] = value;
    }
    [DebuggerNonUserCode]
    public string inspMidName {
        // inspMidName sits among the school fields here but reads the inspector middle-name
        // column.
        get => (string)this[_tableExam.InspectorMidNameColumn];
        set => this[_tableExam.InspectorMidNameColumn] = value;
    }
    [DebuggerNonUserCode]
    public string code {
        // The property named code is backed by IndividualNumberColumn.
        get => (string)this[_tableExam.IndividualNumberColumn];
        set => this[_tableExam.IndividualNumberColumn] = value;
    }
    [DebuggerNonUserCode]
    public string lastName {
        get => (string)this[_tableExam.LastNameColumn];
        set => this[_tableExam.LastNameColumn] = value;
    }
    [DebuggerNonUserCode]
    public long elapsed {
        // Unboxing to long only succeeds if the column stores Int64 values. A boxed Int32 in this
        // cell would fail the cast even though the number would fit.
        get => (long)this[_tableExam.ElapsedColumn];
        set => this[_tableExam.ElapsedColumn] = value;
    }
    [DebuggerNonUserCode]
    public long? elapsed_bonus {
        // The as operator yields null for DBNull.Value or any value that is not a boxed long. For
        // example, an empty cell reads as null, and a stored 120 reads as 120.
        get => this[_tableExam.ElapsedBonusColumn] as long?;
        // A null long? boxes to a null object, which the ?? operator replaces with DBNull.Value,
        // the value DataRow uses for an empty cell. For example, 30 is stored as 30.
        set => this[_tableExam.ElapsedBonusColumn] = (object)value ?? DBNull.Value;
    }
    [DebuggerNonUserCode]
    public int attempt {
        // Like elapsed, this cast requires the cell to hold a boxed Int32 and throws on DBNull.
        get => (int)this[_tableExam.AttemptColumn];
        set => this[_tableExam.AttemptColumn] = value;
    }
    [DebuggerNonUserCode]
    public int category {
        get => (int)this[_tableExam.CategoryColumn];
        set => this[_tableExam.CategoryColumn] = value;
    }
    // Данные учащегося
    [DebuggerNonUserCode]
    public Guid student_id {
        get => (Guid)this[_tableExam.StudentIdColumn];
        set => this[_tableExam.StudentIdColumn] = value;
    }
    [DebuggerNonUserCode]
    public DateTime birthday {
        // The DateTime is returned exactly as stored; no time zone or date-only conversion is
        // applied.
        get => (DateTime)this[_tableExam.BirthdayColumn];
        set => this[_tableExam.BirthdayColumn] = value;
    }
    [DebuggerNonUserCode]
    public string firstName {
        get => (string)this[_tableExam.FirstNameColumn];
        set => this[_tableExam.FirstNameColumn] = value;
    }
    [DebuggerNonUserCode]
    public string midName {
        get => (string)this[_tableExam.MiddleNameColumn];
        set => this[_tableExam.MiddleNameColumn] = value;
    }
    // Данные инструктора
    [DebuggerNonUserCode]
    public Guid inspector_id {
        // inspector_id maps to InstructorIdColumn.
        get => (Guid)this[_tableExam.InstructorIdColumn];
        set => this[_tableExam.InstructorIdColumn] = value;
    }
    [DebuggerNonUserCode]
    public string inspLastName {
        get => (string)this[_tableExam.InspectorLastNameColumn];
        set => this[_tableExam.InspectorLastNameColumn] = value;
    }
    [DebuggerNonUserCode]
    public string inspFirstName {
        get => (string)this[_tableExam.InspectorFirstNameColumn];
        set => this[_tableExam.InspectorFirstNameColumn] = value;
    }
    [DebuggerNonUserCode]
    public string jobTitle {
        get => (string)this[_tableExam.JobTitleColumn];
        set => this[_tableExam.JobTitleColumn] = value;
    }
    [DebuggerNonUserCode]
    public string jobStatus {
        get => (string)this[_tableExam.JobStatusColumn];
        set => this[_tableExam.JobStatusColumn] = value;
    }
    [DebuggerNonUserCode]
    public string workplace {
        get => (string)this[_tableExam.WorkplaceColumn];
        set => this[_tableExam.WorkplaceColumn] = value;
    }
    [DebuggerNonUserCode]
    public int documentRegulation {
        // documentRegulation is an int with no null handling, so an empty cell throws when read.
        get => (int)this[_tableExam.DocumentRegulationColumn];
        set => this[_tableExam.DocumentRegulationColumn] = value;
    }
}
