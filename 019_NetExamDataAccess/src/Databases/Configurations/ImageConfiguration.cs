/*
 * Maps stored images to the Images table with optional big and small image data and name, a
 * required category and an owner flag.
 */
using NetExam.DataAccess.DB.Entities;
using System.Data.Entity.ModelConfiguration;

namespace NetExam.DataAccess.DB.Configurations
{
    public class ImageConfiguration : EntityTypeConfiguration<Image>
    {
        public ImageConfiguration()
        {
            ToTable("Images");
            HasKey(x => x.id);
            Property(x => x.id).HasColumnName("id").IsRequired();
            Property(x => x.bigImage).HasColumnName("bigImage").IsOptional();
            Property(x => x.smallImage).HasColumnName("smallImage").IsOptional();
            Property(x => x.name).HasColumnName("name").IsOptional().HasMaxLength(1024);
            // categoryId is required and the category relationship below does not cascade, so a
            // question category that still has images cannot be deleted until they are moved or
            // removed.
            Property(x => x.categoryId).HasColumnName("categoryId").IsRequired();
            Property(x => x.IsUserOwner).HasColumnName("IsUserOwner").IsRequired();

            // Связи
            HasRequired(x => x.QuestionCategory).WithMany(x => x.Images).HasForeignKey(x => x.categoryId).WillCascadeOnDelete(false);
        }
    }
}
