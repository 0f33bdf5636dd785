/*
 * Maps the Question entity to the Questions table through the EntityTableConfirugation base. Each
 * property is bound to a named column with its required or optional flag and any length limit.
 * Three optional many-to-one links (category, image, ticket) are then declared, each using one of
 * the optional key columns registered above.
 */
using Dorleria.EF.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Shared.Configurations
{
    class QuestionConfiguration : EntityTableConfirugation<Question>, IDbSchemaProvider
    {
        public QuestionConfiguration(string schema = "")
            : base("Questions")
        {
            HasKey(x => x.Id);
            RegisterColumn(x => x.Id, "id").IsRequired();
            // Text must be present and is capped at 1024 characters, while Comments below may be
            // null and allows up to 4000.
            RegisterColumn(x => x.Text, "text").IsRequired().HasMaxLength(1024);
            RegisterColumn(x => x.IsReadOnly, "isReadOnly").IsRequired();
            // CategoryId, ImageId and TicketId are optional because they back the optional
            // relationships below; a null value means the question has no category, image or
            // ticket.
            RegisterColumn(x => x.CategoryId, "categoryId").IsOptional();
            RegisterColumn(x => x.ImageId, "imageId").IsOptional();
            RegisterColumn(x => x.Comments,"comments").IsOptional().HasMaxLength(4000);
            RegisterColumn(x => x.TicketId, "ticket_id").IsOptional();
            RegisterColumn(x => x.OriginalNum, "OriginalNum").IsOptional();
            RegisterColumn(x => x.LastEdited, "dtupdate").IsOptional();
            RegisterColumn(x => x.CreateTime, "dtcreate").IsOptional();
            // The column type is forced to BIT here rather than left to the provider's default
            // mapping for the property.
            RegisterColumn(x => x.IsArchive, "isArchive").HasColumnType("BIT").IsRequired();

            // Relationships
            HasOptional(a => a.QuestionCategory)
                .WithMany(b => b.Questions)
                .HasForeignKey(c => c.CategoryId);
            HasOptional(a => a.Image)
                .WithMany(b => b.Questions)
                .HasForeignKey(c => c.ImageId);
            HasOptional(a => a.Ticket)
                .WithMany(b => b.Questions)
                .HasForeignKey(c => c.TicketId);
        }
    }
}
