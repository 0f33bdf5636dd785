/*
 * A ticket of questions in one category and test type, with read-only and archive flags, an
 * optional instructor and test kind, and the results taken on it.
 */
namespace Dorleria.NetExam.DB.Entities
{
    using System;
    using System.Collections.Generic;

    public class Ticket
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid CategoryId { get; set; }
        public bool IsReadOnly { get; set; }
        /// <summary>
        /// Null means no instructor, and Instructor then stays null.
        /// </summary>
        public Guid? InstructorsId { get; set; }
        /// <summary>
        /// Nullable, so a ticket may have no test kind.
        /// </summary>
        public int? TestKind { get; set; }
        public bool IsArchive { get; set; }
        public Guid TestTypeId { get; set; }
        public virtual TestType TestType { get; set; }
        public virtual Instructor Instructor { get; set; }
        public virtual ICollection<Question> Questions { get; set; }
        public virtual ICollection<TestResult> TestResults { get; set; }
    }
}
