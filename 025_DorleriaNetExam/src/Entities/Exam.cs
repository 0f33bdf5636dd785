/*
 * Exam record tying one instructor to a set of students, with Dt, Metodik, an optional error count
 * and a time limit; the constructor turns IsRandomAnswersTicket off and starts ExamStudents as an
 * empty list, so a new instance never has a null collection.
 */
using System;
using System.Collections.Generic;
using Dorleria.NetExam.Infrastructure.Common;

namespace Dorleria.NetExam.Infrastructure.Entities
{
	public class Exam:IEntity,IEntity<Guid>
	{
        public Exam()
        {
            IsRandomAnswersTicket = false;
            ExamStudents = new List<ExamStudent>();
        }

        public Guid Id { get; set; }
        public Guid InstructorId { get; set; }
        public DateTime Dt { get; set; }
        public int Metodik { get; set; }
        /// <summary>
        /// Кол-во ошибок
        /// </summary>
        public int? ErrorCount { get; set; }
        public int TimeLimit { get; set; }

        public bool IsRandomAnswersTicket { get; set; }

        public virtual ICollection<ExamStudent> ExamStudents { get; set; }
        public virtual Instructor Instructor { get; set; }
    }
}
