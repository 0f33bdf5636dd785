/*
 * Maps students to the Students table, each belonging to one group through the required groupId.
 * The group relationship cascades, and ExamStudentConfiguration cascades from Student, so deleting
 * one group removes its students and then all of their exam answer rows.
 */
using NetExam.DataAccess.DB.Entities;
using System.Data.Entity.ModelConfiguration;

namespace NetExam.DataAccess.DB.Configurations
{
    public class StudentConfiguration : EntityTypeConfiguration<Student>
    {
        public StudentConfiguration()
        {
            ToTable("Students");
            HasKey(x => x.id);
            Property(x => x.id).HasColumnName("id").IsRequired();
            // groupId is required, so a student cannot be saved without a group.
            Property(x => x.groupId).HasColumnName("groupId").IsRequired();
            Property(x => x.code).HasColumnName("code").IsRequired();
            Property(x => x.birthday).HasColumnName("birthday").IsOptional();
            Property(x => x.doc_serial).HasColumnName("doc_serial").IsOptional().HasMaxLength(1024);
            Property(x => x.doc_number).HasColumnName("doc_number").IsOptional().HasMaxLength(1024);
            Property(x => x.doc_dt).HasColumnName("doc_dt").IsOptional();
            Property(x => x.doc_org).HasColumnName("doc_org").IsOptional().HasMaxLength(1024);
            Property(x => x.category_type).HasColumnName("category_type").IsRequired();
            // card_number is limited to 100 characters, shorter than the 1024 allowed for the
            // document and name fields.
            Property(x => x.card_number).HasColumnName("card_number").IsOptional().HasMaxLength(100);
            Property(x => x.IsArchive).HasColumnName("IsArchive").IsRequired();
            Property(x => x.jobPlace).HasColumnName("jobPlace").IsOptional().HasMaxLength(256);
            Property(x => x.firstName).HasColumnName("firstName").IsOptional().HasMaxLength(1024);
            Property(x => x.middleName).HasColumnName("middleName").IsOptional().HasMaxLength(1024);
            Property(x => x.lastName).HasColumnName("lastName").IsOptional().HasMaxLength(1024);

            // Связи
            HasRequired(x => x.Group).WithMany(x => x.Students).HasForeignKey(x => x.groupId).WillCascadeOnDelete(true);
        }
    }
}
