/*
 * Maps groups to the Groups table with a required name of up to 1024 characters, a creation time,
 * an optional date range and an archive flag.
 */
using NetExam.DataAccess.DB.Entities;
using System.Data.Entity.ModelConfiguration;

namespace NetExam.DataAccess.DB.Configurations
{
    public class GroupConfiguration : EntityTypeConfiguration<Group>
    {
        public GroupConfiguration()
        {
            ToTable("Groups");
            HasKey(x => x.id);
            Property(x => x.id).HasColumnName("id").IsRequired();
            Property(x => x.name).HasColumnName("name").IsRequired().HasMaxLength(1024);
            Property(x => x.created).HasColumnName("created").IsRequired();
            Property(x => x.fromDate).HasColumnName("fromDate").IsOptional();
            Property(x => x.toDate).HasColumnName("toDate").IsOptional();
            // TicketCategories_id is nullable, so a group may have no ticket category, and the
            // relationship declared below does not cascade, so deleting a category leaves its
            // groups in place.
            Property(x => x.TicketCategories_id).HasColumnName("TicketCategories_id").IsOptional();
            Property(x => x.IsArchive).HasColumnName("IsArchive").IsRequired();

            // Связи
            HasOptional(x => x.TicketCategory).WithMany(x => x.Groups).HasForeignKey(x => x.TicketCategories_id).WillCascadeOnDelete(false);
        }
    }
}
