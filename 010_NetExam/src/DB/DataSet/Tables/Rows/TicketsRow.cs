/*
 * Typed row over TicketsDataTable in which each property reads or writes one column through the
 * column objects cached from the owning table. The instructors_id and TestKind columns may hold
 * DBNull, so they have Is...Null and Set...Null helpers, and their getters turn a failed cast into
 * StrongTypingException. Callers should test with the Is...Null method before reading those two
 * properties.
 */
using System;
using System.Data;

namespace Dorleria.NetExam.DB.DataSet.Tables.Rows {
    /// <summary>
    ///Represents strongly named DataRow class.
    ///</summary>
    public class TicketsRow : DataRow {
        /// <summary>
        /// Cached typed table; the cast in the constructor throws InvalidCastException if the row
        /// belongs to any other table type.
        /// </summary>
        readonly TicketsDataTable tableTickets;
        [System.Diagnostics.DebuggerNonUserCode()]
        internal TicketsRow(System.Data.DataRowBuilder rb) : 
                base(rb) {
            this.tableTickets = ((TicketsDataTable)(this.Table));
        }

        /// <summary>
        /// Cast directly with no DBNull check, so a null value here surfaces as a plain
        /// InvalidCastException.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public System.Guid id {
            get {
                return ((System.Guid)(this[this.tableTickets.idColumn]));
            }
            set {
                this[this.tableTickets.idColumn] = value;
            }
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        public string name {
            get {
                return ((string)(this[this.tableTickets.nameColumn]));
            }
            set {
                this[this.tableTickets.nameColumn] = value;
            }
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        public System.Guid categoryId {
            get {
                return ((System.Guid)(this[this.tableTickets.categoryIdColumn]));
            }
            set {
                this[this.tableTickets.categoryIdColumn] = value;
            }
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        public bool isReadOnly {
            get {
                return ((bool)(this[this.tableTickets.isReadOnlyColumn]));
            }
            set {
                this[this.tableTickets.isReadOnlyColumn] = value;
            }
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        public System.Guid instructors_id {
            get {
                // The cast fails on DBNull and is rethrown as StrongTypingException naming the
                // column, with the original exception kept as inner.
                try {
                    return ((System.Guid)(this[this.tableTickets.instructors_idColumn]));
                }
                catch (InvalidCastException e) {
                    throw new StrongTypingException("The value for column \'instructors_id\' in table \'Tickets\' is DBNull.", e);
                }
            }
            set {
                this[this.tableTickets.instructors_idColumn] = value;
            }
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        public int TestKind {
            get {
                try {
                    return ((int)(this[this.tableTickets.TestKindColumn]));
                }
                catch (InvalidCastException e) {
                    throw new StrongTypingException("The value for column \'TestKind\' in table \'Tickets\' is DBNull.", e);
                }
            }
            set {
                this[this.tableTickets.TestKindColumn] = value;
            }
        }

        /// <summary>
        /// isArchive, like isReadOnly, has no null helper, so the row must hold a bool in this
        /// column.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public bool isArchive {
            get {
                return ((bool)(this[this.tableTickets.isArchiveColumn]));
            }
            set {
                this[this.tableTickets.isArchiveColumn] = value;
            }
        }

        /// <summary>
        /// True when instructors_id holds DBNull; check this before reading the property.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public bool Isinstructors_idNull() {
            return this.IsNull(this.tableTickets.instructors_idColumn);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        public void Setinstructors_idNull() {
            // Convert.DBNull is DBNull.Value, which IsNull reports as null and the database stores
            // as NULL.
            this[this.tableTickets.instructors_idColumn] = System.Convert.DBNull;
        }

        /// <summary>
        /// Same pair for TestKind: IsTestKindNull before reading, SetTestKindNull to clear the
        /// value.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public bool IsTestKindNull() {
            return this.IsNull(this.tableTickets.TestKindColumn);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        public void SetTestKindNull() {
            this[this.tableTickets.TestKindColumn] = System.Convert.DBNull;
        }
    }
}
