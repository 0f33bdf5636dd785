/*
 * Maps the TestResult entity onto the TestResults table for Entity Framework's Code First model
 * builder. When the configuration is built, the constructor names each column, sets which values
 * may be null and wires foreign keys to Ticket, TestType, Student, StudentCategory and Exam. Only
 * the ticket link is optional, so a result row can exist without a ticket but needs the other four
 * references.
 */
using Dorleria.NetExam.DB.Entities;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;

namespace Dorleria.NetExam.DB.Configurations
{
    /// <summary>
    /// Конфигурация сущности TestResult
    /// </summary>
    internal class TestResultConfiguration : EntityTypeConfiguration<TestResult>
    {
        public TestResultConfiguration(string schema = "")
        {
            ToTable("TestResults");
            HasKey(x => x.Id);
                        
            Property(x => x.Id)
                .HasColumnName("id")
                .IsRequired();

            // TicketId is optional, so it maps to a nullable column. It is the same key that the
            // HasOptional(Ticket) relationship below uses, so the two settings have to agree.
            Property(x => x.TicketId)
                .HasColumnName("Ticket_id")
                .IsOptional();

            // StudentId, TestTypeId, StudentCategoryId and ExamId are required here and also back
            // HasRequired relationships below, so a change to one needs the matching change in
            // both places.
            Property(x => x.StudentId)
                .HasColumnName("Student_id")
                .IsRequired();

            Property(x => x.TestTypeId)
                .HasColumnName("TestType_id")
                .IsRequired();

            Property(x => x.StudentCategoryId)
                .HasColumnName("StudentCategory_id")
                .IsRequired();

            Property(x => x.ExamId)
                .HasColumnName("ExamI_id")
                .IsRequired();

            // test_dt is required, so each saved result must carry a value for it.
            Property(x => x.TestDt)
                .HasColumnName("test_dt")
                .IsRequired();

            // relationship: FK__TestResults__Ticket_id

            HasOptional(a => a.Ticket)
                .WithMany(b => b.TestResults)
                .HasForeignKey(c => c.TicketId);
            
            // relationship: FK__TestResults__TestType_id
            
            HasRequired(a => a.TestType)
                .WithMany(b => b.TestResults)
                .HasForeignKey(c => c.TestTypeId);

            // relationship: FK__TestResults__Student_id
            HasRequired(a => a.Student)
                .WithMany(b => b.TestResults)
                .HasForeignKey(c => c.StudentId);

            // relationship: FK__TestResults__StudentCategory_id
            HasRequired(a => a.Category)
                .WithMany(b => b.TestResults)
                .HasForeignKey(c => c.StudentCategoryId);

            // relationship: FK__TestResults__Exam_id
            HasRequired(a => a.Exam)
                .WithMany(b => b.TestResults)
                .HasForeignKey(c => c.ExamId);
        }
    }
}
