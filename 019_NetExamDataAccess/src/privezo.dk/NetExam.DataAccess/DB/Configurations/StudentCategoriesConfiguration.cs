/*
 * Maps StudentCategory onto table StudentCategories. Every column has its property's name except
 * Name, which is stored in a lowercase name column.
 */
using NetExam.DataAccess.DB.Entities;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;

namespace NetExam.DataAccess.DB.Configurations
{
    internal class StudentCategoriesConfiguration : EntityTypeConfiguration<StudentCategory>
    {
        public StudentCategoriesConfiguration(string schema = "")
        {
            ToTable("StudentCategories");

            // A single int key becomes an identity column by EF6 convention, so the database
            // assigns Id on insert.
            HasKey(x => x.Id);
            Property(x => x.Id).HasColumnName("Id").IsRequired();
            Property(x => x.Ordinal).HasColumnName("Ordinal").IsRequired();
            // The category name is required and is capped at 10 characters.
            Property(x => x.Name).HasColumnName("name").HasMaxLength(10).IsRequired();
            Property(x => x.TicketCategoryId).HasColumnName("TicketCategoryId").IsRequired();
        }
    }
}
