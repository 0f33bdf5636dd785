/*
 * Holds the record of one exam attempt. The persisted properties are the names, ids, result,
 * attempt number and elapsed ticks. The NotMapped members only compute TimeSpan values and display
 * strings from those properties, so they never reach the database.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text;

namespace NetExam.DataAccess.DB.Entities
{
    public class ExamArchiveEntry
    {
        public Guid Id { get; set; }

        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }

        public string IndividualNumber { get; set; }
        public int VehicleCategory { get; set; }

        public DateTime Birthday { get; set; }

        /// <summary>
        /// Ид сдаваемого экзамена
        /// </summary>
        public Guid ExamId { get; set; }
        /// <summary>
        /// Зачет/незачет по результатам экзамена
        /// </summary>
        public bool ExamResult { get; set; }
        /// <summary>
        /// Попытка сдачи/№ попытки
        /// </summary>
        public int AttemptNumber { get; set; }
        /// <summary>
        /// Ид инструктора(проводившего экзамен)
        /// </summary>
        public Guid InstructorId { get; set; }


        public string InspectorFirstName { get; set; }
        public string InspectorMiddleName { get; set; }
        public string InspectorLastName { get; set; }

        public string JobTitle { get; set; }
        public string JobStatus { get; set; }
        public string Workplace { get; set; }
        public string SchoolName { get; set; }
        public string SchoolInn { get; set; }
        public string SchoolLic { get; set; }

        public Guid StudentId { get; set; }

        /// <summary>
        /// Затраченное время в тиках
        /// </summary>
        public long Elapsed { get; set; }
        /// <summary>
        /// Дополнительное затраченное время в тиках
        /// </summary>
        public long? ElapsedBonus { get; set; }


        /// <summary>
        /// This is a two-way view over Elapsed. For example, setting 90 seconds stores 900,000,000
        /// ticks, and reading it back turns the ticks into a TimeSpan again.
        /// </summary>
        [NotMapped]
        public TimeSpan ElapsedTime { get => TimeSpan.FromTicks(Elapsed); set => Elapsed = value.Ticks; }

        /// <summary>
        /// Null stays null in both directions. TimeSpan.Zero is stored as 0 ticks, so it remains
        /// different from "no bonus".
        /// </summary>
        [NotMapped]
        public TimeSpan? ElapsedBonusTime { get => ElapsedBonus.HasValue ? TimeSpan.FromTicks(ElapsedBonus.Value) : default(TimeSpan?); set => ElapsedBonus = value?.Ticks; }


        /// <summary>
        /// The three parts are joined with single spaces in last, first, middle order. A null part
        /// becomes empty, so a missing middle name leaves a trailing space.
        /// </summary>
        [NotMapped]
        public string InspectorDisplayName => $"{InspectorLastName} {InspectorFirstName} {InspectorMiddleName}";
        [NotMapped]
        public string StudentDisplayName => $"{LastName} {FirstName} {MiddleName}";
        [NotMapped]
        public string StudentDisplayShortName 
        {
            get
            {
                // StringBuilder treats a null LastName as empty, so the result can start with the
                // initials.
                var sb = new StringBuilder(LastName);
                // Only the first character of each non-blank name is added. For example, LastName
                // "Lee", FirstName "Ann" and MiddleName "Marie" give "Lee A. M.".
                if (!string.IsNullOrWhiteSpace(FirstName))
                    sb.Append(" ").Append(FirstName[0]).Append(".");

                if (!string.IsNullOrWhiteSpace(MiddleName))
                    sb.Append(" ").Append(MiddleName[0]).Append(".");

                return sb.ToString();
            }
        }


    }



}
