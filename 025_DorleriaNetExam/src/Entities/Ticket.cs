/*
 * Ticket record that belongs to one TestType and optionally one Instructor, and groups its
 * Questions, TestResults and ExamQuestions; the constructor fills all three collections with empty
 * lists so callers can add to them right away without null checks.
 */
using System;
using System.Collections.Generic;
using Dorleria.NetExam.Infrastructure.Common;

namespace Dorleria.NetExam.Infrastructure.Entities
{
    public class Ticket : IEntity, IEntity<Guid>
    {
        public Ticket()
        {
            Questions = new List<Question>();
            TestResults = new List<TestResult>();
            ExamQuestions = new List<ExamQuestion>();
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid TestTypeId { get; set; }
        public bool IsReadOnly { get; set; }
        /// <summary>
        /// Nullable, unlike TestTypeId, so a ticket need not have an instructor.
        /// </summary>
        public Guid? InstructorsId { get; set; }
        public int? TestKind { get; set; }
        public bool IsArchive { get; set; }

        public virtual ICollection<Question> Questions { get; set; }
        public virtual ICollection<TestResult> TestResults { get; set; }
        public virtual ICollection<ExamQuestion> ExamQuestions { get; set; }

        public virtual Instructor Instructor { get; set; }
        public virtual TestType TestType { get; set; }

    }
}
