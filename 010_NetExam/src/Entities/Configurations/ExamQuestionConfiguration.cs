/*
 * Maps the ExamQuestion entity to the "ExamQuestion" table for Entity Framework. It sets the key,
 * column names, nullability and text length limits.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Dorleria.NetExam.DB.Entities;
using System.Data.Entity.ModelConfiguration;

namespace
    Dorleria.NetExam.DB.Configurations
{
    internal class ExamQuestionConfiguration : EntityTypeConfiguration<ExamQuestion>
    {

        public ExamQuestionConfiguration(string schema = "")
        {
            ToTable("ExamQuestion");
            HasKey(x => x.Id);

            Property(x => x.Id).HasColumnName("id").IsRequired();
            // Question text is required and capped at 1024 characters; comments are optional and
            // capped at 4000.
            Property(x => x.Text).HasColumnName("Text").IsRequired().HasMaxLength(1024);
            Property(x => x.IsReadOnly).HasColumnName("IsReadOnly").IsRequired();
            Property(x => x.CategoryId).HasColumnName("CategoryId").IsOptional();
            Property(x => x.ImageId).HasColumnName("ImageId").IsOptional();
            Property(x => x.Comments).HasColumnName("Comments").IsOptional().HasMaxLength(4000);
            // The property name differs from its column, "Ticket_id".
            Property(x => x.TicketId).HasColumnName("Ticket_id").IsOptional();
            Property(x => x.OriginalNum).HasColumnName("OriginalNum").IsOptional();
            Property(x => x.CreationTime).HasColumnName("CreationTime").IsRequired();
            // Unlike the optional OriginalNum, the original question id and creation time must
            // always be present.
            Property(x => x.OriginalQuestionId).HasColumnName("OriginalQuestionId").IsRequired();
        }
    }
}
