/*
 * A student record with name parts, group, code, document fields, category type and archive flag,
 * plus virtual links to answers, archive entries and test results.
 */
namespace Dorleria.NetExam.DB.Entities
{
    using System;
    using System.Collections.Generic;

    public class Student
    {
        public Guid Id { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string MidName { get; set; }
        /// <summary>
        /// Joins last, first and middle name with single spaces, and a null part becomes empty
        /// text: LastName A, FirstName B and no MidName give "A B " with a trailing space. It has
        /// no setter, so EF does not map it.
        /// </summary>
        public string Name => LastName + " " + FirstName + " " + MidName;
        public Guid GroupId { get; set; }
        public int Code { get; set; }
        public DateTime? Birthday { get; set; }
        public string DocSerial { get; set; }
        public string DocNumber { get; set; }
        public DateTime? DocDt { get; set; }
        public string DocOrg { get; set; }
        public int CategoryType { get; set; }
        public string CardNumber { get; set; }
        public bool IsArchive { get; set; }
        public string JobPlace { get; set; }
        public virtual Group Group { get; set; }
        public virtual ICollection<ExamStudent> ExamStudents { get; set; }
        public virtual ICollection<ExamArchiveEntry> ExamArchiveEntries { get; set; }
        public virtual ICollection<TestResult> TestResults { get; set; }
    }
}
