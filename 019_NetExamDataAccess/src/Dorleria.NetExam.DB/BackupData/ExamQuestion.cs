/*
 * Serializable copy of a question row. The nullable ids CategoryId, ImageId and TicketId may be
 * null, and properties are copied to and from the entity by name.
 */
using System;

namespace Dorleria.NetExam.DB.BackupData
{
    public class ExamQuestion
    {
        public Guid Id { get; set; }
        public string Text { get; set; }
        public bool IsReadOnly { get; set; }
        public Guid? CategoryId { get; set; }
        public Guid? ImageId { get; set; }
        public string Comments { get; set; }
        public Guid? TicketId { get; set; }
        public int? OriginalNum { get; set; }
        public DateTime CreationTime { get; set; }
        public Guid OriginalQuestionId { get; set; }
    }
}
