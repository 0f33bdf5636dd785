/*
 * Serializable copy of an archived exam attempt. Besides the exam, student, instructor and test
 * type ids, it stores the person's names and the inspector and school details as plain strings, so
 * these travel in the backup as text. XmlSerializer writes DocumentRegulation like any other
 * property. Properties are copied to and from the entity by name.
 */
using System;
using Dorleria.NetExam.Templates;

namespace Dorleria.NetExam.DB.BackupData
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
        public Guid ExamId { get; set; }
        public Guid TestTypeId { get; set; }
        public bool ExamResult { get; set; }
        public int AttemptNumber { get; set; }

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
        public long Elapsed { get; set; }
        public long? ElapsedBonus { get; set; }
        public DocumentRegulation DocumentRegulation { get; set; }
    }
}
