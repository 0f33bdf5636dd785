/*
 * Maps the join entity that links test types to ticket categories onto the
 * TestTypesToTicketCategoriesLinks table. Each row carries its own id key and two required foreign
 * keys, each tied to a collection on the entity it references.
 */
using Dorleria.NetExam.DB.Entities;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;

namespace Dorleria.NetExam.DB.Configurations
{
    /// <summary>
    /// Конфигурация сущности TestTypeToTicketCategoryLink
    /// </summary>
    internal class TestTypeToTicketCategoryLinkConfiguration : EntityTypeConfiguration<TestTypesToTicketCategoriesLink>
    {
        public TestTypeToTicketCategoryLinkConfiguration(string schema = "")
        {
            ToTable("TestTypesToTicketCategoriesLinks");
            // The row uses a separate id key rather than the pair of foreign keys, so this mapping
            // alone does not stop duplicate pairs.
            HasKey(x => x.Id);

            Property(x => x.Id)
                .HasColumnName("id")
                .IsRequired();

            Property(x => x.TestTypeId)
                .HasColumnName("testType_id")
                .IsRequired();

            Property(x => x.TicketCategoryId)
                .HasColumnName("ticketCategory_id")
                .IsRequired();

            // relationship: FK_TestTypesToTicketCategoriesLinks_TestType 
            HasRequired(a => a.TestType)
                .WithMany(b => b.TestTypesToTicketCategoriesLinks)
                .HasForeignKey(c => c.TestTypeId);

            // relationship: FK_TestTypesToTicketCategoriesLinks_TicketCategory 
            HasRequired(a => a.TicketCategory)
                .WithMany(b => b.TestTypesToTicketCategoriesLinks)
                .HasForeignKey(c => c.TicketCategoryId);
        }
    }
}
