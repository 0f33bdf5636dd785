/*
 * Maps exam answer rows to the ExamStudents table for Entity Framework; each row ties an exam, a
 * student and a question together with its testing number, answer text and correct and bonus
 * flags.
 */
using NetExam.DataAccess.DB.Entities;
using System.Data.Entity.ModelConfiguration;

namespace NetExam.DataAccess.DB.Configurations
{
    public class ExamStudentConfiguration : EntityTypeConfiguration<ExamStudent>
    {
        public ExamStudentConfiguration()
        {
            ToTable("ExamStudents");
            HasKey(x => x.id);
            Property(x => x.id).HasColumnName("id").IsRequired();
            Property(x => x.exam_id).HasColumnName("exam_id").IsRequired();
            Property(x => x.testing_num).HasColumnName("testing_num").IsRequired();
            Property(x => x.student_id).HasColumnName("student_id").IsRequired();
            Property(x => x.question_id).HasColumnName("question_id").IsRequired();
            Property(x => x.isBonus).HasColumnName("isBonus").IsRequired();
            Property(x => x.isCorrect).HasColumnName("isCorrect").IsRequired();
            Property(x => x.answerNumber).HasColumnName("answerNumber").IsRequired().HasMaxLength(100);
            Property(x => x.catalog_source).HasColumnName("catalog_source").IsOptional().HasMaxLength(16);
            Property(x => x.ExamQuestionId).HasColumnName("ExamQuestionId").IsOptional();

            // The composite index serves lookups by catalog_source and question_id together;
            // question_id gets no foreign key, since the Question navigation is ignored below and
            // no relationship uses that column.
            HasIndex(x => new { x.catalog_source, x.question_id })
                .HasName("IX_ExamStudents_catalog_source_question_id");

            Ignore(x => x.Question);

            // Deleting an exam or a student also deletes its rows here, while deleting an exam
            // question does not cascade to them.
            HasRequired(x => x.Exam).WithMany(x => x.ExamStudents).HasForeignKey(x => x.exam_id).WillCascadeOnDelete(true);
            HasOptional(x => x.ExamQuestion).WithMany(x => x.ExamStudents).HasForeignKey(x => x.ExamQuestionId).WillCascadeOnDelete(false);
            HasRequired(x => x.Student).WithMany(x => x.ExamStudents).HasForeignKey(x => x.student_id).WillCascadeOnDelete(true);
        }
    }
}
