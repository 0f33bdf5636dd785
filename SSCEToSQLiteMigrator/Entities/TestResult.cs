/*
 * Records a student's answer number, whether it was right, when it was given and an optional
 * answer time, and the ticket and question may be null.
 */
using System;
using Dorleria.NetExam.Infrastructure.Common;

namespace Dorleria.NetExam.Infrastructure.Entities
{
    public class TestResult : IEntity, IEntity<Guid>
    {
        public Guid Id { get; set; }
        public Guid? TicketId { get; set; }
        public Guid? QuestionId { get; set; }
        public Guid StudentId { get; set; }
        public int AnwserNumber { get; set; }
        public bool IsRightAnswer { get; set; }
        public DateTime TestDt { get; set; }
        public int? AnswerTime { get; set; }
    }
}
