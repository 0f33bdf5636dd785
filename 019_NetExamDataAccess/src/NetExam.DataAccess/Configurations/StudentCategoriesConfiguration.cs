/*
 * Maps the StudentCategory entity onto the StudentCategories table, giving each category an
 * ordinal, a short name and a required ticket category.
 */
using Dorleria.NetExam.DB.Entities;
using System.Data.Entity.ModelConfiguration;

namespace Dorleria.NetExam.DB.Configurations
{
	internal class StudentCategoriesConfiguration : EntityTypeConfiguration<StudentCategory>
    {
        public StudentCategoriesConfiguration(string schema = "")
        {
            ToTable("StudentCategories");
            HasKey(x => x.Id);

            Property(x => x.Id).HasColumnName("Id").IsRequired();
            Property(x => x.Ordinal).HasColumnName("Ordinal").IsRequired();
            // The name is limited to 10 characters, much shorter than the other name columns in
            // these mappings.
            Property(x => x.Name).HasColumnName("name").IsRequired().HasMaxLength(10);
            Property(x => x.TicketCategoryId).HasColumnName("TicketCategoryId").IsRequired();
            // Foreign keys
            HasRequired(a => a.TicketCategory).WithMany(b => b.StudentCategories).HasForeignKey(c => c.TicketCategoryId);
        }
    }

}
