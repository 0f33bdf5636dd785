/*
 * Stores an exam: when it is held, which instructor runs it, its Metodik value, allowed errors,
 * time limit and answer-order flag, with navigations to its instructor, its students, its archive
 * rows and its test results. Only IsRandomAnswersTicket gets a default, and the collections stay
 * null until they are assigned or loaded.
 */
namespace Dorleria.NetExam.DB.Entities
{
    using System;
    using System.Collections.Generic;

    public class Exam
    {
        #region Public Properties

        public Guid Id { get; set; }

        public Guid InstructorId { get; set; }

        public DateTime Dt { get; set; }

        public int Metodik { get; set; }

        /// <summary>
        /// Допустимое количество ошибок
        /// </summary>
        public int? ErrorCount { get; set; }

        public int TimeLimitInMinutes { get; set; }

        public bool IsRandomAnswersTicket { get; set; }

        public virtual ICollection<ExamStudent> ExamStudents { get; set; }

        public virtual Instructor Instructor { get; set; }

        public virtual ICollection<ExamArchiveEntry> ArchiveEntries { get; set; }

        public virtual ICollection<TestResult> TestResults { get; set; }

        #endregion

        #region Constructors and Destructors

        public Exam()
        {
            this.IsRandomAnswersTicket = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read-only text of Dt in the "g" pattern: a short date, then a short time without
        /// seconds. It uses the current thread culture, so the same exam reads differently under
        /// different cultures.
        /// </summary>
        public string ExamDateString
        {
            get
            {
                return this.Dt.ToString("g");
            }
        }

        #endregion
    }
}
