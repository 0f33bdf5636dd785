/*
 * Serializable copy of an exam row. ReflectionMap copies it to and from the entity by matching
 * property names.
 */
using System;

namespace Dorleria.NetExam.DB.BackupData
{
    public class Exam
    {
        public Guid Id { get; set; }
        public Guid InstructorId { get; set; }
        public DateTime Dt { get; set; }
        public int Metodik { get; set; }
        public int? ErrorCount { get; set; }
        public int TimeLimitInMinutes { get; set; }
        public bool IsRandomAnswersTicket { get; set; }
    }
}
