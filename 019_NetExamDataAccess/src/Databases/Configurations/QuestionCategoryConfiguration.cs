/*
 * Maps question categories to the QuestionCategories table with a required name of up to 1024
 * characters and a required ordinal.
 */
using NetExam.DataAccess.DB.Entities;
using System.Data.Entity.ModelConfiguration;

namespace NetExam.DataAccess.DB.Configurations
{
    public class QuestionCategoryConfiguration : EntityTypeConfiguration<QuestionCategory>
    {
        public QuestionCategoryConfiguration()
        {
            ToTable("QuestionCategories");
            HasKey(x => x.id);
            Property(x => x.id).HasColumnName("id").IsRequired();
            Property(x => x.name).HasColumnName("name").IsRequired().HasMaxLength(1024);
            Property(x => x.ordinal).HasColumnName("ordinal").IsRequired();
        }
    }
}
