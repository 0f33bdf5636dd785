/*
 * Maps Group to the Groups table with Id as the key. Name is required and capped at 1024
 * characters, and the two dates and TicketCategoriesId are optional.
 */
using Dorleria.EF.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Shared.Configurations
{
    internal class GroupConfiguration : EntityTableConfirugation<Group>
    {
        public GroupConfiguration(string schema = "")
            : base("Groups")
        {
            HasKey(x => x.Id);
            RegisterColumn(x => x.Id, "id").IsRequired();
            RegisterColumn(x => x.Name, "name").IsRequired().HasMaxLength(1024);
            RegisterColumn(x => x.Created, "created").IsRequired();
            RegisterColumn(x => x.FromDate, "fromDate").IsOptional();
            RegisterColumn(x => x.ToDate, "toDate").IsOptional();
            RegisterColumn(x => x.TicketCategoriesId, "TicketCategories_id").IsOptional();
            RegisterColumn(x => x.IsArchive, "IsArchive").IsRequired();

            // A group may have no ticket category. When it has one, the category lists the group
            // in its Groups collection, joined by TicketCategoriesId.
            HasOptional(a => a.TicketCategory)
                .WithMany(b => b.Groups)
                .HasForeignKey(c => c.TicketCategoriesId);
        }
    }
}
