/*
 * Maps the link entity that joins test types to ticket categories. It is keyed by its own id, with
 * a foreign key to each side.
 */
using System.Data.Entity.ModelConfiguration;
using Dorleria.NetExam.DB.Entities;


namespace Dorleria.NetExam.DB.Configurations
{
    internal class TestTypeToTicketCategoryLinkConfiguration : EntityTypeConfiguration<TestTypesToTicketCategoriesLink>
    {
            public TestTypeToTicketCategoryLinkConfiguration(string schema = "")
            {
                ToTable("TestTypesToTicketCategoriesLinks");
                HasKey(x => x.Id);

                Property(x => x.Id).HasColumnName("id").IsRequired();
                Property(x => x.TestTypeId).HasColumnName("testType_id").IsRequired();
                Property(x => x.TicketCategoryId).HasColumnName("ticketCategory_id").IsRequired();

                // Each link must point to one test type and one ticket category. Both sides expose
                // their links as a collection, so through this table a test type can have many
                // categories and a category many test types.
                HasRequired(a => a.TestType).WithMany(b => b.TestTypesToTicketCategoriesLinks).HasForeignKey(c => c.TestTypeId);
                HasRequired(a => a.TicketCategory).WithMany(b => b.TestTypesToTicketCategoriesLinks).HasForeignKey(c => c.TicketCategoryId);
            }
    }
}
