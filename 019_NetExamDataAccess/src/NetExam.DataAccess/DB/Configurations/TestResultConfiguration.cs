/*
 * Maps TestResult rows to the TestResults table and ties each result to a required Question, a
 * required Student and an optional Ticket through their foreign keys.
 */
using System.Data.Entity.ModelConfiguration;
using NetExam.DataAccess.DB.Entities;

namespace NetExam.DataAccess.DB.Configurations
{
    public class TestResultConfiguration : EntityTypeConfiguration<TestResult>
    {
        public TestResultConfiguration()
        {
            ToTable("TestResults");

            HasKey(x => x.id);

            Property(x => x.id).HasColumnName("id").IsRequired();
            Property(x => x.Ticket_id).HasColumnName("Ticket_id").IsOptional();
            Property(x => x.Question_Id).HasColumnName("Question_Id").IsRequired();
            Property(x => x.Student_id).HasColumnName("Student_id").IsRequired();
            Property(x => x.AnwserNumber).HasColumnName("AnwserNumber").IsRequired();
            Property(x => x.isRightAnswer).HasColumnName("isRightAnswer").IsRequired();
            Property(x => x.test_dt).HasColumnName("test_dt").IsRequired();
            Property(x => x.AnswerTime).HasColumnName("AnswerTime").IsOptional();

            // Deleting a Question or a Student also deletes its test results in the database.
            HasRequired(x => x.Question).WithMany(x => x.TestResults).HasForeignKey(x => x.Question_Id).WillCascadeOnDelete();
            HasRequired(x => x.Student).WithMany(x => x.TestResults).HasForeignKey(x => x.Student_id).WillCascadeOnDelete();
            // Ticket_id is nullable and this link does not cascade, so deleting a ticket does not
            // remove its results.
            HasOptional(x => x.Ticket).WithMany(x => x.TestResults).HasForeignKey(x => x.Ticket_id).WillCascadeOnDelete(false);
        }
    }
}
