/*
 * Holds a link row pairing a TestType with a TicketCategory by their Guid ids, with its own Id.
 */
using System;
using Dorleria.NetExam.Infrastructure.Common;

namespace Dorleria.NetExam.Infrastructure.Entities
{
    public class TestTypesToTicketCategoriesLink : IEntity, IEntity<Guid>
    {
        public Guid Id { get; set; }
        public Guid TestTypeId { get; set; }
        public Guid TicketCategoryId { get; set; }
    }
}
