/*
 * Typed row for the answers table: each property reads and writes its value through a column
 * object held by the owning AnswersDataTable.
 */
using System;
using System.Data;
using System.Diagnostics;
using Dorleria.NetExam.DB.DataSet.Tables;

namespace Dorleria.NetExam.DB.DataSet.Tables.Rows;

public class AnswersRow : DataRow {
    private readonly AnswersDataTable tableAnswers;

    [DebuggerNonUserCode]
    internal AnswersRow(DataRowBuilder rb) : base(rb) {
        // The owning table is cast once and kept for the accessors; this requires the row to have
        // been built by an AnswersDataTable.
        tableAnswers = (AnswersDataTable)Table;
    }

    [DebuggerNonUserCode]
    public Guid questionId {
        // The getters cast the stored value directly, so a DBNull in a column throws
        // InvalidCastException instead of returning a default.
        get => ((Guid)(this[tableAnswers.questionIdColumn]));
        set => this[tableAnswers.questionIdColumn] = value;
    }

    [DebuggerNonUserCode]
    public int ordinalNumber {
        get => ((int)(this[tableAnswers.ordinalNumberColumn]));
        set => this[tableAnswers.ordinalNumberColumn] = value;
    }

    [DebuggerNonUserCode]
    public string text {
        get => ((string)(this[tableAnswers.textColumn]));
        set => this[tableAnswers.textColumn] = value;
    }

    [DebuggerNonUserCode]
    public bool isCorrect {
        get => ((bool)(this[tableAnswers.isCorrectColumn]));
        set => this[tableAnswers.isCorrectColumn] = value;
    }

    [DebuggerNonUserCode]
    public Guid id {
        get => ((Guid)(this[tableAnswers.idColumn]));
        set => this[tableAnswers.idColumn] = value;
    }
}
