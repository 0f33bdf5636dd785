/*
 * Maps the QuestionCategory entity onto the QuestionCategories table, with a required name of up
 * to 1024 characters, a required ordinal and a required test type that each category belongs to.
 */
using Dorleria.NetExam.DB.Entities;
using System.Data.Entity.ModelConfiguration;

namespace Dorleria.NetExam.DB.Configurations
{
	internal class QuestionCategoryConfiguration : EntityTypeConfiguration<QuestionCategory>
    {
        public QuestionCategoryConfiguration(string schema = "")
        {
            ToTable("QuestionCategories");
            HasKey(x => x.Id);

            Property(x => x.Id).HasColumnName("id").IsRequired();
            Property(x => x.Name).HasColumnName("name").IsRequired().HasMaxLength(1024);
            Property(x => x.Ordinal).HasColumnName("ordinal").IsRequired();
            // This key is non-nullable to back the required test type relationship below.
            Property(x => x.TestTypeId).HasColumnName("testType_id").IsRequired();
            // Foreign keys
            HasRequired(a => a.TestType).WithMany(b => b.QuestionCategories).HasForeignKey(c => c.TestTypeId);
        }
    }

}
