/*
 * Maps Ticket rows to the Tickets table, linking each ticket to a required TicketCategory and an
 * optional Instructor; TestResult rows in turn point at tickets.
 */
using System.Data.Entity.ModelConfiguration;
using NetExam.DataAccess.DB.Entities;

namespace NetExam.DataAccess.DB.Configurations
{
    public class TicketConfiguration : EntityTypeConfiguration<Ticket>
    {
        public TicketConfiguration()
        {
            ToTable("Tickets");

            HasKey(x => x.id);

            Property(x => x.id).HasColumnName("id").IsRequired();
            Property(x => x.name).HasColumnName("name").IsRequired().HasMaxLength(1024);
            Property(x => x.categoryId).HasColumnName("categoryId").IsRequired();
            Property(x => x.isReadOnly).HasColumnName("isReadOnly").IsRequired();
            Property(x => x.instructors_id).HasColumnName("instructors_id").IsOptional();
            Property(x => x.TestKind).HasColumnName("TestKind").IsOptional();
            Property(x => x.isArchive).HasColumnName("isArchive").IsRequired();

            // Deleting an instructor cascades to their tickets; instructors_id is nullable, so a
            // ticket may have no instructor.
            HasOptional(x => x.Instructor).WithMany(x => x.Tickets).HasForeignKey(x => x.instructors_id).WillCascadeOnDelete();
            // Deleting a category also deletes all of its tickets.
            HasRequired(x => x.TicketCategory).WithMany(x => x.Tickets).HasForeignKey(x => x.categoryId).WillCascadeOnDelete();
        }
    }
}
