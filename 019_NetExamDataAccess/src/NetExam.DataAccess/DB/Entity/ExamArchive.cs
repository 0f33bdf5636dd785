/*
 * Stores a finished exam attempt with its result, timing and attempt number, and keeps the names
 * of the student and inspector and the school details as text alongside their ids. Unmapped
 * properties build full and short display names and expose the tick counts as TimeSpan values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace NetExam.DataAccess.DB.Entities
{
    public class ExamArchive
    {
        public System.Guid Id { get; set; }
        public bool Result { get; set; }
        /// <summary>
        /// Holds the duration in TimeSpan ticks; ElapsedTime reads and writes it.
        /// </summary>
        public long Elapsed { get; set; }
        public Nullable<long> Elapsed_bonus { get; set; }
        public int Attempt { get; set; }
        public int Category { get; set; }
        public Nullable<System.DateTime> Birthday { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string MidName { get; set; }
        public string Code { get; set; }
        public string InspLastName { get; set; }
        public string InspFirstName { get; set; }
        public string InspMidName { get; set; }
        public string JobTitle { get; set; }
        public string JobStatus { get; set; }
        public string Workplace { get; set; }
        public string SchoolName { get; set; }
        public string SchoolInn { get; set; }
        public string SchoolLic { get; set; }
        public System.Guid Exam_id { get; set; }
        public System.Guid Inspector_id { get; set; }
        public System.Guid Student_id { get; set; }
        public virtual Exam Exam { get; set; }
        public virtual Instructor Instructor { get; set; }
        public virtual Student Student { get; set; }

        /// <summary>
        /// The parts are joined with single spaces and a null part becomes empty, so a missing
        /// MidName leaves a trailing space.
        /// </summary>
        [NotMapped]
        public string StudentDisplayName => LastName + " " + FirstName + " " + MidName;
        /// <summary>
        /// Gives the last name plus initials, for example Smith with Anna and Beth gives Smith A.
        /// B.
        /// </summary>
        [NotMapped]
        public string StudentDisplayShortName => LastName + " " + GetInitials(FirstName, MidName);

        [NotMapped]
        public string InspectorDisplayName => InspLastName + " " + InspFirstName + " " + InspMidName;
        [NotMapped]
        public string InspectorDisplayShortName => InspLastName + " " + GetInitials(InspFirstName, InspMidName);

        /// <summary>
        /// One second is 10,000,000 ticks, so an Elapsed of 3,000,000,000 reads as five minutes.
        /// </summary>
        [NotMapped]
        public TimeSpan ElapsedTime
        {
            get => TimeSpan.FromTicks(Elapsed);
            set => Elapsed = value.Ticks;
        }

        /// <summary>
        /// Keeps null distinct from zero in both directions: a null column gives a null TimeSpan,
        /// and setting null clears the column.
        /// </summary>
        [NotMapped]
        public TimeSpan? ElapsedBonusTime
        {
            get => Elapsed_bonus != null ? TimeSpan.FromTicks(Elapsed_bonus.GetValueOrDefault(0)) : (TimeSpan?)null;
            set => Elapsed_bonus = value != null ? value.GetValueOrDefault().Ticks : default(long?);
        }
        /// <summary>
        /// Takes the first character of each part, so Anna and Beth give A. B. A blank name returns
        /// empty even when the patronymic is set, and a blank patronymic leaves only A.
        /// </summary>
        private static string GetInitials(string name, string patronymic)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                return String.Empty;
            }
            var result = String.Format("{0}.", name.First());
            if (String.IsNullOrWhiteSpace(patronymic))
            {
                return result;
            }
            result = String.Format("{0} {1}.", result, patronymic.First());
            return result;
        }
    }
}
