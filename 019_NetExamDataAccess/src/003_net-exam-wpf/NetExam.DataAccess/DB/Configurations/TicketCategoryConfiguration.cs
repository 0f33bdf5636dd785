/*
 * Maps TicketCategory entities to the TicketCategories table, keyed by id; Ticket rows reference
 * it through categoryId.
 */
using System.Data.Entity.ModelConfiguration;
using NetExam.DataAccess.DB.Entities;

namespace NetExam.DataAccess.DB.Configurations
{
    public class TicketCategoryConfiguration : EntityTypeConfiguration<TicketCategory>
    {
        public TicketCategoryConfiguration()
        {
            ToTable("TicketCategories");

            HasKey(x => x.id);

            Property(x => x.id).HasColumnName("id").IsRequired();
            Property(x => x.name).HasColumnName("name").IsRequired().HasMaxLength(1024);
            // Nullable column, so a category may have no ordinalNum.
            Property(x => x.ordinalNum).HasColumnName("ordinalNum").IsOptional();
        }
    }
}
