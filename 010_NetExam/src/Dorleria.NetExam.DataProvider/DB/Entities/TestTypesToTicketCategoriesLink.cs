/*
 * Join entity linking one test type to one ticket category; ExamSettingsManager matches settings
 * to test types through these links.
 */
using System;

namespace Dorleria.NetExam.DB.Entities
{
    public class TestTypesToTicketCategoriesLink
    {
        public Guid Id { get; set; }
        public Guid TestTypeId { get; set; }
        public Guid TicketCategoryId { get; set; }
        public virtual TestType TestType { get; set; }
        public virtual TicketCategory TicketCategory { get; set; }
    }
}
