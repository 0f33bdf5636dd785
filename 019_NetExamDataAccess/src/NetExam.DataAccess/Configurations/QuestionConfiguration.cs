/*
 * Maps the Question entity onto the Questions table and wires four optional many-to-one links: to
 * a category, an image, a ticket and another question it refers to. Every foreign key here is
 * nullable, so a question can exist without any of them.
 */
using Dorleria.NetExam.DB.Entities;
using System.Data.Entity.ModelConfiguration;

namespace Dorleria.NetExam.DB.Configurations
{
	internal class QuestionConfiguration : EntityTypeConfiguration<Question>
    {
        public QuestionConfiguration(string schema = "")
        {
            ToTable("Questions");
            HasKey(x => x.Id);

            Property(x => x.Id).HasColumnName("id").IsRequired();
            Property(x => x.Text).HasColumnName("text").IsRequired().HasMaxLength(1024);
            Property(x => x.IsReadOnly).HasColumnName("isReadOnly").IsRequired();
            Property(x => x.CategoryId).HasColumnName("categoryId").IsOptional();
            Property(x => x.ImageId).HasColumnName("imageId").IsOptional();
            Property(x => x.Comments).HasColumnName("comments").IsOptional().HasMaxLength(4000);
            Property(x => x.TicketId).HasColumnName("ticket_id").IsOptional();
            Property(x => x.OriginalNum).HasColumnName("OriginalNum").IsOptional();
            Property(x => x.LastEdited).HasColumnName("LastEdited").IsOptional();
            // The column type is set to BIT explicitly rather than left to convention.
            Property(x => x.IsArchive).HasColumnName("isArchive").HasColumnType("BIT").IsRequired();
            Property(x => x.LinkToId).HasColumnName("LinkToId").IsOptional();
            // Foreign keys
            HasOptional(a => a.QuestionCategory).WithMany(b => b.Questions).HasForeignKey(c => c.CategoryId);
            HasOptional(a => a.Image).WithMany(b => b.Questions).HasForeignKey(c => c.ImageId);
            HasOptional(a => a.Ticket).WithMany(b => b.Questions).HasForeignKey(c => c.TicketId);
            // This is a self-reference: LinkToId points at another row of this same table, and
            // that question's LinkQuestions collects every question pointing at it.
            HasOptional(a => a.ReferenceQuestion).WithMany(b => b.LinkQuestions).HasForeignKey(c => c.LinkToId);
        }
    }

}
