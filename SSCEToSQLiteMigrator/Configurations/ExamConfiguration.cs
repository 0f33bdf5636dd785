/*
 * Maps the Exam entity to the Exam table column by column, with Id as the key and ErrorCount as
 * the only optional column, and links each exam to its instructor.
 */
using Dorleria.EF.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Shared.Configurations
{
    internal class ExamConfiguration : EntityTableConfirugation<Exam>
    {
        public ExamConfiguration(string schema = "")
            : base("Exam")
        {
            HasKey(x => x.Id);
            RegisterColumn(x => x.Id, "id").IsRequired();
            RegisterColumn(x => x.InstructorId, "instructor_id").IsRequired();
            RegisterColumn(x => x.Dt, "dt").IsRequired();
            RegisterColumn(x => x.Metodik, "metodik").IsRequired();
            RegisterColumn(x => x.ErrorCount, "errorCount").IsOptional();
            RegisterColumn(x => x.TimeLimit, "timeLimit").IsRequired();
            RegisterColumn(x => x.IsRandomAnswersTicket, "isRandomAnswersTicket").IsRequired();

            // Every exam needs exactly one instructor, found through InstructorId. WithMany takes
            // no argument because Instructor exposes no collection of exams.
            HasRequired(a => a.Instructor)
                .WithMany()
                .HasForeignKey(c => c.InstructorId);
        }
    }
}
