/*
 * Maps the link rows between test types and ticket categories to the
 * "TestTypesToTicketCategoriesLinks" table, where each row has its own id key and requires both
 * testType_id and ticketCategory_id.
 */
using Dorleria.EF.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Shared.Configurations
{
    internal class TestTypeToTicketCategoryLinkConfiguration : EntityTableConfirugation<TestTypesToTicketCategoriesLink>
    {
        public TestTypeToTicketCategoryLinkConfiguration(string schema = "")
            : base("TestTypesToTicketCategoriesLinks")
        {
            HasKey(x => x.Id);
            RegisterColumn(x => x.Id, "id").IsRequired();
            RegisterColumn(x => x.TestTypeId, "testType_id").IsRequired();
            RegisterColumn(x => x.TicketCategoryId, "ticketCategory_id").IsRequired();
        }
    }
}
