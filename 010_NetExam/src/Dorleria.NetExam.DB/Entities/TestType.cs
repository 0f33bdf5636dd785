/*
 * Entity for a kind of test, tied through its collections to question categories, tickets, ticket
 * categories, archive entries and results. ToString returns Name, so lists showing test types
 * display their names.
 */
using System;
using System.Collections.Generic;

namespace Dorleria.NetExam.DB.Entities
{
    public class TestType
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public virtual ICollection<QuestionCategory> QuestionCategories { get; set; }

        public virtual ICollection<Ticket> Tickets { get; set; }

        public virtual ICollection<TestTypesToTicketCategoriesLink> TestTypesToTicketCategoriesLinks { get; set; }

        public virtual ICollection<ExamArchiveEntry> ExamArchiveEntries { get; set; }

        public virtual ICollection<TestResult> TestResults { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
