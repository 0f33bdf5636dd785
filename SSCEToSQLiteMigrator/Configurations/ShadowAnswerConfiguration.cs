/*
 * Maps ShadowAnswer to the "ShadowAnswers" table, with every column required and text capped at
 * 1024 characters.
 */
using Dorleria.EF.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Shared.Configurations
{
    internal class ShadowAnswerConfiguration : EntityTableConfirugation<ShadowAnswer>
    {
        public ShadowAnswerConfiguration(string schema = "")
            : base("ShadowAnswers")
        {
            HasKey(x => x.Id);
            RegisterColumn(x => x.Id, "id").IsRequired();
            RegisterColumn(x => x.ExamQuestionId, "examQuestionId").IsRequired();
            RegisterColumn(x => x.OrdinalNumber, "ordinalNumber").IsRequired();
            RegisterColumn(x => x.Text, "text").IsRequired().HasMaxLength(1024);
            RegisterColumn(x => x.IsCorrect, "isCorrect").IsRequired();

            // Each shadow answer must belong to one ExamQuestion through examQuestionId, and
            // ExamQuestion.ShadowAnswers is the reverse side, so a shadow answer cannot be stored
            // without its exam question.
            HasRequired(a => a.ExamQuestion)
                .WithMany(b => b.ShadowAnswers)
                .HasForeignKey(c => c.ExamQuestionId);
        }
    }
}
