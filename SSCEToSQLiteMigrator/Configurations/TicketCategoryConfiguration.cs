/*
 * Maps TicketCategory to the "TicketCategories" table, with names of at most 30 characters, an
 * optional ordinal and a required archive flag.
 */
using Dorleria.EF.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Shared.Configurations
{
    internal class TicketCategoryConfiguration : EntityTableConfirugation<TicketCategory>
    {
        public TicketCategoryConfiguration(string schema = "")
            : base("TicketCategories")
        {
            HasKey(x => x.Id);
            RegisterColumn(x => x.Id, "id").IsRequired();
            RegisterColumn(x => x.Name, "name").IsRequired().HasMaxLength(30);
            RegisterColumn(x => x.OrdinalNum, "ordinalNum").IsOptional();
            RegisterColumn(x => x.IsArchive, "isArchive").IsRequired();

            // Tickets is left out of the mapping, while ExamQuestions is a one-to-many relation on
            // CategoryId that is optional on the question side.
            Ignore(x => x.Tickets);
            HasMany(a => a.ExamQuestions)
                .WithOptional()
                .HasForeignKey(c => c.CategoryId);
        }
    }
}
