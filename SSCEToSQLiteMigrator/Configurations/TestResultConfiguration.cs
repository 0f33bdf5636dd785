/*
 * Maps TestResult to the "TestResults" table, and only Ticket_id, Question_Id and AnswerTime may
 * be null, matching the nullable properties of the entity.
 */
using Dorleria.EF.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Shared.Configurations
{
    internal class TestResultConfiguration : EntityTableConfirugation<TestResult>
    {
        public TestResultConfiguration(string schema = "")
            : base("TestResults")
        {
            HasKey(x => x.Id);
            RegisterColumn(x => x.Id, "id").IsRequired();
            // Column names are given exactly as written here, with mixed case and underscores
            // (Ticket_id, Question_Id, AnwserNumber).
            RegisterColumn(x => x.TicketId, "Ticket_id").IsOptional();
            RegisterColumn(x => x.QuestionId, "Question_Id").IsOptional();
            RegisterColumn(x => x.StudentId, "Student_id").IsRequired();
            RegisterColumn(x => x.AnwserNumber, "AnwserNumber").IsRequired();
            RegisterColumn(x => x.IsRightAnswer, "isRightAnswer").IsRequired();
            RegisterColumn(x => x.TestDt, "test_dt").IsRequired();
            RegisterColumn(x => x.AnswerTime, "AnswerTime").IsOptional();
        }
    }
}
