/*
 * Typed row over StudentsDataTable with a property per column, null helpers for optional columns,
 * a parent link to the group and a child lookup for exam entries. firstname and midname are
 * special: when the table has no column for them, they are read from and written back into the
 * lastname column by splitting it with DbMigration.GetNameParts, so lastname then carries the
 * whole name. Other getters cast the stored value directly; the optional ones wrap a failed cast
 * in StrongTypingException, and their Is...Null methods should be checked first.
 */
using System.Data;
using Dorleria.NetExam.DB.Migrations;
using Dorleria.Toolkit.Extensions;

namespace Dorleria.NetExam.DB.DataSet.Tables.Rows {
    public class StudentsRow : DataRow {
        /// <summary>
        /// Its firstname and midname column fields may be null, which the name helpers test for.
        /// </summary>
        readonly StudentsDataTable tableStudents;
        [System.Diagnostics.DebuggerNonUserCode()]
        internal StudentsRow(System.Data.DataRowBuilder rb) : 
                base(rb) {
            // The cast throws InvalidCastException if the row belongs to any other table type.
            this.tableStudents = ((StudentsDataTable)(this.Table));
        }
        /// <summary>
        /// Cast directly, so a DBNull here throws InvalidCastException rather than
        /// StrongTypingException.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public System.Guid id {
            get {
                return ((System.Guid)(this[this.tableStudents.idColumn]));
            }
            set {
                this[this.tableStudents.idColumn] = value;
            }
        }
        /// <summary>
        /// When the table has no firstname or midname columns, this returns the full combined name,
        /// not just the surname.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public string lastname {
            get {
                return ((string)(this[this.tableStudents.lastnameColumn]));
            }
            set {
                this[this.tableStudents.lastnameColumn] = value;
            }
        }
        /// <summary>
        /// Returns the first name (midName false) or middle name (true). With a real column the
        /// stored value is cast to string; otherwise the lastname text is split and the matching
        /// part returned, so if GetNameParts splits "A B C" into A, B and C, firstname gives B.
        /// </summary>
        string GetColumnStringValue(bool midName) {
            var column = midName ? tableStudents.midnameColumn : tableStudents.firstnameColumn;
            if (column == null) {
                // The lastName out value is not used here; only the requested part is returned.
                DbMigration<System.Data.Entity.DbContext>.GetNameParts((string)this[tableStudents.lastnameColumn], out string lastName, out string firstName, out string middleName);
                return midName ? middleName : firstName;
            }
            return (string)this[column];
        }
        /// <summary>
        /// Writes one name part either straight into its own column or, when there is none, by
        /// rebuilding the combined lastname string.
        /// </summary>
        void SetColumnStringValue(bool midName, string value) {
            var column = midName ? tableStudents.midnameColumn : tableStudents.firstnameColumn;
            if (column == null) {
                // The current text is split first so that the two parts not being set keep their
                // values.
                DbMigration<System.Data.Entity.DbContext>.GetNameParts(lastname, out string lastName, out string firstName, out string middleName);
                if (midName) 
                    middleName = value;
                else 
                    firstName = value;
                // Parts are rejoined in last, first, middle order with spaces and passed through
                // Compact; continuing the example, setting midname to D stores Compact applied to
                // "A B D".
                this[tableStudents.lastnameColumn] = (lastName + " " + firstName + " " + middleName).Compact();
            }
            else {
                this[column] = value;
            }
        }
        /// <summary>
        /// Both name properties go through the helpers above, so callers need not know whether
        /// separate name columns exist.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public string midname {
            get => GetColumnStringValue(true);
            set => SetColumnStringValue(true, value);
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        public string firstname {
            get => GetColumnStringValue(false);
            set => SetColumnStringValue(false, value);
        }
        /// <summary>
        /// groupId is the stored key; GroupsRow below resolves the actual parent row.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public System.Guid groupId {
            get {
                return ((System.Guid)(this[this.tableStudents.groupIdColumn]));
            }
            set {
                this[this.tableStudents.groupIdColumn] = value;
            }
        }
        /// <summary>
        /// code and category_type are cast directly with no null helper, so a DBNull there throws
        /// InvalidCastException.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public int code {
            get {
                return ((int)(this[this.tableStudents.codeColumn]));
            }
            set {
                this[this.tableStudents.codeColumn] = value;
            }
        }
        /// <summary>
        /// The optional columns from here to card_number turn a DBNull cast failure into
        /// StrongTypingException; call IsbirthdayNull and its siblings first.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public System.DateTime birthday {
            get {
                try {
                    return ((System.DateTime)(this[this.tableStudents.birthdayColumn]));
                }
                catch (System.InvalidCastException e) {
                    throw new System.Data.StrongTypingException("The value for column \'birthday\' in table \'Students\' is DBNull.", e);
                }
            }
            set {
                this[this.tableStudents.birthdayColumn] = value;
            }
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        public string doc_serial {
            get {
                try {
                    return ((string)(this[this.tableStudents.doc_serialColumn]));
                }
                catch (System.InvalidCastException e) {
                    throw new System.Data.StrongTypingException("The value for column \'doc_serial\' in table \'Students\' is DBNull.", e);
                }
            }
            set {
                this[this.tableStudents.doc_serialColumn] = value;
            }
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        public string doc_number {
            get {
                try {
                    return ((string)(this[this.tableStudents.doc_numberColumn]));
                }
                catch (System.InvalidCastException e) {
                    throw new System.Data.StrongTypingException("The value for column \'doc_number\' in table \'Students\' is DBNull.", e);
                }
            }
            set {
                this[this.tableStudents.doc_numberColumn] = value;
            }
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        public System.DateTime doc_dt {
            get {
                try {
                    return ((System.DateTime)(this[this.tableStudents.doc_dtColumn]));
                }
                catch (System.InvalidCastException e) {
                    throw new System.Data.StrongTypingException("The value for column \'doc_dt\' in table \'Students\' is DBNull.", e);
                }
            }
            set {
                this[this.tableStudents.doc_dtColumn] = value;
            }
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        public string doc_org {
            get {
                try {
                    return ((string)(this[this.tableStudents.doc_orgColumn]));
                }
                catch (System.InvalidCastException e) {
                    throw new System.Data.StrongTypingException("The value for column \'doc_org\' in table \'Students\' is DBNull.", e);
                }
            }
            set {
                this[this.tableStudents.doc_orgColumn] = value;
            }
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        public int category_type {
            get {
                return ((int)(this[this.tableStudents.category_typeColumn]));
            }
            set {
                this[this.tableStudents.category_typeColumn] = value;
            }
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        public string card_number {
            get {
                try {
                    return ((string)(this[this.tableStudents.card_numberColumn]));
                }
                catch (System.InvalidCastException e) {
                    throw new System.Data.StrongTypingException("The value for column \'card_number\' in table \'Students\' is DBNull.", e);
                }
            }
            set {
                this[this.tableStudents.card_numberColumn] = value;
            }
        }
        /// <summary>
        /// Cast directly; the row must hold a bool in this column.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public bool IsArchive {
            get {
                return ((bool)(this[this.tableStudents.IsArchiveColumn]));
            }
            set {
                this[this.tableStudents.IsArchiveColumn] = value;
            }
        }
        /// <summary>
        /// Parent group through the Student2Group relation; the setter uses SetParentRow, which
        /// copies the parent's key into this row's child key columns for that relation.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public GroupsRow GroupsRow {
            get {
                return ((GroupsRow)(this.GetParentRow(this.Table.ParentRelations["Student2Group"])));
            }
            set {
                this.SetParentRow(value, this.Table.ParentRelations["Student2Group"]);
            }
        }
        /// <summary>
        /// Each Is...Null and Set...Null pair tests or writes DBNull.Value for one optional column;
        /// after Set...Null, the matching getter throws StrongTypingException.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public bool IsbirthdayNull() {
            return this.IsNull(this.tableStudents.birthdayColumn);
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        public void SetbirthdayNull() {
            this[this.tableStudents.birthdayColumn] = System.Convert.DBNull;
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        public bool Isdoc_serialNull() {
            return this.IsNull(this.tableStudents.doc_serialColumn);
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        public void Setdoc_serialNull() {
            this[this.tableStudents.doc_serialColumn] = System.Convert.DBNull;
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        public bool Isdoc_numberNull() {
            return this.IsNull(this.tableStudents.doc_numberColumn);
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        public void Setdoc_numberNull() {
            this[this.tableStudents.doc_numberColumn] = System.Convert.DBNull;
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        public bool Isdoc_dtNull() {
            return this.IsNull(this.tableStudents.doc_dtColumn);
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        public void Setdoc_dtNull() {
            this[this.tableStudents.doc_dtColumn] = System.Convert.DBNull;
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        public bool Isdoc_orgNull() {
            return this.IsNull(this.tableStudents.doc_orgColumn);
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        public void Setdoc_orgNull() {
            this[this.tableStudents.doc_orgColumn] = System.Convert.DBNull;
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        public bool Iscard_numberNull() {
            return this.IsNull(this.tableStudents.card_numberColumn);
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        public void Setcard_numberNull() {
            this[this.tableStudents.card_numberColumn] = System.Convert.DBNull;
        }
        /// <summary>
        /// Returns the ExamStudents rows linked to this student through the es2s relation.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public ExamStudentsRow[] GetExamStudentsRows() {
            // If the table has no es2s relation, an empty array is returned instead of passing
            // null to GetChildRows.
            if ((this.Table.ChildRelations["es2s"] == null)) {
                return new ExamStudentsRow[0];
            }
            else {
                return ((ExamStudentsRow[])(base.GetChildRows(this.Table.ChildRelations["es2s"])));
            }
        }
    }
}
