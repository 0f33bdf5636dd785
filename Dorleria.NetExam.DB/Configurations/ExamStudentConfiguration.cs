/*
 * Entity Framework 6 mapping of ExamStudent onto the ExamStudents table, with explicit column
 * names. Every column is required except ExamQuestionId, and the four relations mirror that: Exam,
 * Question and Student are required, while ExamQuestion is optional.
 */
using Dorleria.NetExam.DB.Entities;
using System.Data.Entity.ModelConfiguration;

namespace Dorleria.NetExam.DB.Configurations
{
    internal class ExamStudentConfiguration : EntityTypeConfiguration<ExamStudent>
    {
        public ExamStudentConfiguration(string schema = "")
        {
            ToTable("ExamStudents");
            HasKey(x => x.Id);

            Property(x => x.Id).HasColumnName("id").IsRequired();
            Property(x => x.ExamId).HasColumnName("exam_id").IsRequired();
            Property(x => x.TestingNum).HasColumnName("testing_num").IsRequired();
            Property(x => x.StudentId).HasColumnName("student_id").IsRequired();
            Property(x => x.QuestionId).HasColumnName("question_id").IsRequired();
            Property(x => x.IsBonus).HasColumnName("isBonus").IsRequired();
            Property(x => x.IsCorrect).HasColumnName("isCorrect").IsRequired();
            // answerNumber is text limited to 100 characters, not a numeric column.
            Property(x => x.AnswerNumber).HasColumnName("answerNumber").IsRequired().HasMaxLength(100);
            Property(x => x.ExamQuestionId).HasColumnName("ExamQuestionId").IsOptional();
            Property(x => x.AcceptedErrorsCount).HasColumnName("AcceptedErrorsCount").IsRequired();
            // Foreign keys
            HasRequired(a => a.Exam).WithMany(b => b.ExamStudents).HasForeignKey(c => c.ExamId);
            // Each of these foreign keys must point to an existing row, and the other side lists
            // the rows in its ExamStudents collection.
            HasRequired(a => a.Question).WithMany(b => b.ExamStudents).HasForeignKey(c => c.QuestionId);
            HasRequired(a => a.Student).WithMany(b => b.ExamStudents).HasForeignKey(c => c.StudentId);
            // A null ExamQuestionId leaves the row with no exam question.
            HasOptional(a => a.ExamQuestion).WithMany(b => b.ExamStudents).HasForeignKey(c => c.ExamQuestionId);
        }
    }
}
