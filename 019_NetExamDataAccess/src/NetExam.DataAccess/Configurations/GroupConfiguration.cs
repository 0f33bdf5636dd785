/*
 * Maps the Group entity onto the Groups table for Entity Framework code-first, setting column
 * names, which columns may hold null, a 1024-character name limit and an optional many-to-one link
 * to a ticket category.
 */
using Dorleria.NetExam.DB.Entities;
using System.Data.Entity.ModelConfiguration;

namespace Dorleria.NetExam.DB.Configurations
{
    internal class GroupConfiguration : EntityTypeConfiguration<Group>
    {
        public GroupConfiguration(string schema = "")
        {
            ToTable("Groups");
            HasKey(x => x.Id);

            Property(x => x.Id).HasColumnName("id").IsRequired();
            Property(x => x.Name).HasColumnName("name").IsRequired().HasMaxLength(1024);
            Property(x => x.Created).HasColumnName("created").IsRequired();
            Property(x => x.FromDate).HasColumnName("fromDate").IsOptional();
            Property(x => x.ToDate).HasColumnName("toDate").IsOptional();
            // TicketCategoriesId stays nullable to match HasOptional, so a group with no category
            // keeps it null, and each category lists its groups in Groups.
            Property(x => x.TicketCategoriesId).HasColumnName("TicketCategories_id").IsOptional();
            Property(x => x.IsArchive).HasColumnName("IsArchive").IsRequired();

            // Relationships
            HasOptional(a => a.TicketCategory).WithMany(b => b.Groups).HasForeignKey(c => c.TicketCategoriesId);
        }
    }

}
