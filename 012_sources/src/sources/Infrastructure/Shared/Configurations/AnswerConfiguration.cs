/*
 * Maps answers onto the Answers table with Id as the key, marks every mapped column as required
 * and caps the answer text at 1024 characters.
 */
using Dorleria.EF.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Shared.Configurations
{
    internal class AnswerConfiguration : EntityTableConfirugation<Answer>
    {
        public AnswerConfiguration(string schema = "")
            : base("Answers")
        {
            HasKey(x => x.Id);
            RegisterColumn(x => x.QuestionId, "questionId")
                .IsRequired();
            RegisterColumn(x => x.OrdinalNumber, "ordinalNumber")
                .IsRequired();
            RegisterColumn(x => x.Text, "text")
                .IsRequired()
                .HasMaxLength(1024);
            RegisterColumn(x => x.IsCorrect, "isCorrect")
                .IsRequired();
            RegisterColumn(x => x.Id, "id")
                .IsRequired();
            
            // Each answer must reference a question through questionId, and that question lists
            // the answer in its Answers collection.
            HasRequired(a => a.Question)
                .WithMany(b => b.Answers)
                .HasForeignKey(c => c.QuestionId);
        }
    }
}
