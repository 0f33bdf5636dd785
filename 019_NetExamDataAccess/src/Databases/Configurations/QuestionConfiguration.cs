/*
 * Maps questions to the Questions table with required text and flags and an optional category,
 * image, ticket, comments and edit time. The ExamStudents collection is ignored, as
 * ExamStudentConfiguration ignores Question, so no mapped relationship joins questions to answer
 * rows.
 */
using NetExam.DataAccess.DB.Entities;
using System.Data.Entity.ModelConfiguration;

namespace NetExam.DataAccess.DB.Configurations
{
    public class QuestionConfiguration : EntityTypeConfiguration<Question>
    {
        public QuestionConfiguration()
        {
            ToTable("Questions");
            HasKey(x => x.id);
            Property(x => x.id).HasColumnName("id").IsRequired();
            Property(x => x.text).HasColumnName("text").IsRequired().HasMaxLength(1024);
            Property(x => x.isReadOnly).HasColumnName("isReadOnly").IsRequired();
            Property(x => x.categoryId).HasColumnName("categoryId").IsOptional();
            Property(x => x.imageId).HasColumnName("imageId").IsOptional();
            Property(x => x.comments).HasColumnName("comments").IsOptional().HasMaxLength(4000);
            Property(x => x.ticket_id).HasColumnName("ticket_id").IsOptional();
            Property(x => x.OriginalNum).HasColumnName("OriginalNum").IsOptional();
            Property(x => x.LastEdited).HasColumnName("LastEdited").IsOptional();
            Property(x => x.isArchive).HasColumnName("isArchive").IsRequired();

            // Очень важно, игнорируем, а то ругаться будет
            Ignore(x => x.ExamStudents);

            // All three parents cascade, so deleting an image, a question category or a ticket
            // also deletes the questions that point at it; a null foreign key simply leaves a
            // question without that parent.
            HasOptional(x => x.Image).WithMany(x => x.Questions).HasForeignKey(x => x.imageId).WillCascadeOnDelete(true);
            HasOptional(x => x.QuestionCategory).WithMany(x => x.Questions).HasForeignKey(x => x.categoryId).WillCascadeOnDelete(true);
            HasOptional(x => x.Ticket).WithMany(x => x.Questions).HasForeignKey(x => x.ticket_id).WillCascadeOnDelete(true);
        }
    }
}
