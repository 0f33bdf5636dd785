/*
 * Stores the archived result of a student's exam attempt. It keeps its own columns for the
 * student's and the inspector's names, the job and school details, the pass flag, the attempt
 * number and the elapsed times, beside the ids and navigations for the exam, test type, student
 * and instructor. The display properties build their text from these stored columns, so no
 * navigation needs loading.
 */
namespace Dorleria.NetExam.DB.Entities
{
    using System;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Text;

    using Dorleria.NetExam.Templates;

    public class ExamArchiveEntry
    {
        #region Public Properties

        public Guid Id { get; set; }

        // ФИО Студента

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }

        public string IndividualNumber { get; set; }

        public int VehicleCategory { get; set; }

        public DateTime Birthday { get; set; }

        public Guid ExamId { get; set; }

        public Guid TestTypeId { get; set; }

        // Оценка

        public bool ExamResult { get; set; }

        public int AttemptNumber { get; set; }

        public Guid InstructorId { get; set; }

        // ФИО Инструктора

        public string InspectorFirstName { get; set; }

        public string InspectorMiddleName { get; set; }

        public string InspectorLastName { get; set; }

        // Должность / Звание
        public string JobTitle { get; set; }

        // Старшина
        public string JobStatus { get; set; }

        // Место работы / База
        public string Workplace { get; set; }

        // Место работы / Школа
        public string SchoolName { get; set; }

        public string SchoolInn { get; set; }

        public string SchoolLic { get; set; }

        public Guid StudentId { get; set; }

        // Время сдачи без бонусного времени
        public long Elapsed { get; set; }

        // Бонусное время
        public long? ElapsedBonus { get; set; }

        #region Non-serializable
        /// <summary>
        /// Converts between Elapsed and a TimeSpan and is not a column. Elapsed counts ticks of 100
        /// ns, so 90 seconds is stored as 900,000,000.
        /// </summary>
        [NotMapped]
        public TimeSpan ElapsedTime { get { return TimeSpan.FromTicks(this.Elapsed); } set { this.Elapsed = value.Ticks; } }

        /// <summary>
        /// Applies the same conversion to the nullable bonus: setting null clears ElapsedBonus, and
        /// a null column reads back as null, not as zero.
        /// </summary>
        [NotMapped]
        public TimeSpan? ElapsedBonusTime { get { return this.ElapsedBonus.HasValue ? TimeSpan.FromTicks(this.ElapsedBonus.Value) : (TimeSpan?)null; } set { this.ElapsedBonus = value.HasValue ? value.Value.Ticks : default(long?); } }
        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Joins the last, first and middle names with single spaces. A null or empty part still
        /// keeps its separator, so a missing middle name leaves a trailing space.
        /// </summary>
        public string InspectorDisplayName
        {
            get
            {
                return this.InspectorLastName + " " + this.InspectorFirstName + " " + this.InspectorMiddleName;
            }
        }

        /// <summary>
        /// Uses the same order and spacing rule for the student's names.
        /// </summary>
        public string StudentDisplayName
        {
            get
            {
                return this.LastName + " " + this.FirstName + " " + this.MiddleName;
            }
        }

        /// <summary>
        /// Builds the surname followed by initials: LastName Petrov, FirstName Ivan and MiddleName
        /// Sergeevich give "Petrov I. S.". A blank first or middle name adds nothing. A null
        /// LastName leaves the builder empty, so the text then starts with a space.
        /// </summary>
        public string StudentDisplayShortName
        {
            get
            {
                StringBuilder displayNameAssembler = new StringBuilder(this.LastName);
                if (!string.IsNullOrWhiteSpace(this.FirstName))
                {
                    displayNameAssembler.Append(" ").Append(this.FirstName[0]).Append(".");
                }
                if (!string.IsNullOrWhiteSpace(this.MiddleName))
                {
                    displayNameAssembler.Append(" ").Append(this.MiddleName[0]).Append(".");
                }
                return displayNameAssembler.ToString();
            }
        }

        #endregion
        
        // документ об обучении и стажировке
        public DocumentRegulation DocumentRegulation { get; set; }

        public virtual Exam Exam{ get; set; }

        public virtual TestType TestType { get; set; }

        public virtual Student Student { get; set; }

        public virtual Instructor Instructor { get; set; }
    }
}
