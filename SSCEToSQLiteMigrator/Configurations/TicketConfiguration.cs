/*
 * Maps Ticket to the "Tickets" table and declares its three relations: a required test type, an
 * optional instructor and a set of test results.
 */
using Dorleria.EF.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Shared.Configurations
{
    internal class TicketConfiguration : EntityTableConfirugation<Ticket>
    {
        public TicketConfiguration(string schema = "")
            : base("Tickets")
        {
            HasKey(x => x.Id);
            RegisterColumn(x => x.Id, "id").IsRequired();
            RegisterColumn(x => x.Name, "name").IsRequired().HasMaxLength(1024);
            RegisterColumn(x => x.TestTypeId, "testType_id").IsRequired();
            RegisterColumn(x => x.IsReadOnly, "isReadOnly").IsRequired();
            RegisterColumn(x => x.InstructorsId, "instructors_id").IsOptional();
            RegisterColumn(x => x.TestKind, "TestKind").IsOptional();
            RegisterColumn(x => x.IsArchive, "isArchive").IsRequired();

            // Each ticket needs a TestType, and WithMany() without an argument gives TestType no
            // collection of tickets.
            HasRequired(a => a.TestType)
                .WithMany()
                .HasForeignKey(c => c.TestTypeId);
            // InstructorsId may be null, so a ticket can be stored without an instructor.
            HasOptional(a => a.Instructor)
                .WithMany()
                .HasForeignKey(c => c.InstructorsId);
            // A test result's TicketId is nullable, so results can exist without a ticket.
            HasMany(a => a.TestResults)
                .WithOptional()
                .HasForeignKey(c => c.TicketId);
        }
    }
}
