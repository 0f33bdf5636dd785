/*
 * Maps the Image entity onto the Images table, with optional big and small image columns, an
 * optional name of up to 1024 characters and a required category that each image belongs to
 * through CategoryId.
 */
using Dorleria.NetExam.DB.Entities;
using System.Data.Entity.ModelConfiguration;

namespace Dorleria.NetExam.DB.Configurations
{
    internal class ImageConfiguration : EntityTypeConfiguration<Image>
    {
        public ImageConfiguration(string schema = "")
        {
            ToTable("Images");
            HasKey(x => x.Id);

            Property(x => x.Id).HasColumnName("id").IsRequired();
            Property(x => x.BigImage).HasColumnName("bigImage").IsOptional();
            Property(x => x.SmallImage).HasColumnName("smallImage").IsOptional();
            Property(x => x.Name).HasColumnName("name").IsOptional().HasMaxLength(1024);
            Property(x => x.CategoryId).HasColumnName("categoryId").IsRequired();
            Property(x => x.IsUserOwner).HasColumnName("IsUserOwner").IsRequired();
            Property(x => x.IsArchive).HasColumnName("IsArchive").IsRequired();
            // Hash gets no nullability or length here, so Entity Framework conventions decide
            // them; the index declared below is not unique, so several images may share one hash.
            Property(x => x.Hash).HasColumnName("hash");
            // Indexes
            HasIndex(x => x.Hash);
            // Foreign keys
            HasRequired(a => a.QuestionCategory).WithMany(b => b.Images).HasForeignKey(c => c.CategoryId);
        }
    }

}
