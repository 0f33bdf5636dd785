/*
 * Maps the Ticket entity onto the Tickets table, naming each column and setting nullability. Only
 * the instructor link is declared as a relationship here. TestTypeId is a plain required column,
 * and the link from tickets to test results is configured on the TestResult side.
 */
using Dorleria.NetExam.DB.Entities;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;

namespace Dorleria.NetExam.DB.Configurations
{
    /// <summary>
    /// Конфигурация сущности Ticket
    /// </summary>
    internal class TicketConfiguration : EntityTypeConfiguration<Ticket>
    {
        public TicketConfiguration(string schema = "")
        {
            ToTable("Tickets");
            HasKey(x => x.Id);
                        
            Property(x => x.Id)
                .HasColumnName("id")
                .IsRequired();

            Property(x => x.Name)
                .HasColumnName("name")
                .IsRequired()
                .HasMaxLength(1024);

            Property(x => x.IsReadOnly)
                .HasColumnName("isReadOnly")
                .IsRequired();

            // This key is optional, so a ticket may have no instructor. The HasOptional
            // relationship below uses this key.
            Property(x => x.InstructorsId)
                .HasColumnName("instructors_id")
                .IsOptional();

            Property(x => x.TestKind)
                .HasColumnName("TestKind")
                .IsOptional();

            // isArchive is set explicitly to the BIT column type, while isReadOnly keeps the
            // provider's default type.
            Property(x => x.IsArchive)
                .HasColumnName("isArchive")
                .HasColumnType("BIT")
                .IsRequired();

            Property(x => x.TestTypeId)
                .HasColumnName("testType_id")
                .IsRequired();

            // relationship: FK_Tickets_Instructors_Id 
            HasOptional(a => a.Instructor)
             .WithMany(b => b.Tickets)
             .HasForeignKey(c => c.InstructorsId);
        }
    }
}
