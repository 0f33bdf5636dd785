/*
 * Maps the Student entity onto the Students table: names and code are required, while birthday,
 * identity document fields and card number are optional. Each student must belong to a group
 * through GroupId.
 */
using Dorleria.NetExam.DB.Entities;
using System.Data.Entity.ModelConfiguration;

namespace Dorleria.NetExam.DB.Configurations
{
	internal class StudentConfiguration : EntityTypeConfiguration<Student>
    {
        public StudentConfiguration(string schema = "")
        {
            ToTable("Students");
            HasKey(x => x.Id);

            Property(x => x.Id).HasColumnName("id").IsRequired();
            Property(x => x.LastName).HasColumnName("lastName").IsRequired().HasMaxLength(150);
            Property(x => x.FirstName).HasColumnName("firstName").IsRequired().HasMaxLength(150);
            // MidName is required like the first and last names, so it maps to a non-null column
            // of up to 150 characters.
            Property(x => x.MidName).HasColumnName("midName").IsRequired().HasMaxLength(150);
            Property(x => x.GroupId).HasColumnName("groupId").IsRequired();
            // Code is required but has no length set.
            Property(x => x.Code).HasColumnName("code").IsRequired();
            Property(x => x.Birthday).HasColumnName("birthday").IsOptional();
            Property(x => x.DocSerial).HasColumnName("doc_serial").IsOptional().HasMaxLength(1024);
            Property(x => x.DocNumber).HasColumnName("doc_number").IsOptional().HasMaxLength(1024);
            Property(x => x.DocDt).HasColumnName("doc_dt").IsOptional();
            Property(x => x.DocOrg).HasColumnName("doc_org").IsOptional().HasMaxLength(1024);
            // CategoryType is a required column with no relationship configured here, unlike
            // TicketCategoryId in the student category mapping.
            Property(x => x.CategoryType).HasColumnName("category_type").IsRequired();
            Property(x => x.CardNumber).HasColumnName("card_number").IsOptional().HasMaxLength(100);
            Property(x => x.IsArchive).HasColumnName("IsArchive").IsRequired();
            Property(x => x.JobPlace).HasColumnName("jobPlace").IsOptional().HasMaxLength(256);
            // Foreign keys
            HasRequired(a => a.Group).WithMany(b => b.Students).HasForeignKey(c => c.GroupId);
        }
    }

}
