/*
 * Maps the InstructorsToGroupsLinks join table, where each row ties one instructor to one group.
 */
using NetExam.DataAccess.DB.Entities;
using System.Data.Entity.ModelConfiguration;

namespace NetExam.DataAccess.DB.Configurations
{
    public class InstructorsToGroupsLinkConfiguration : EntityTypeConfiguration<InstructorsToGroupsLink>
    {
        public InstructorsToGroupsLinkConfiguration()
        {
            ToTable("InstructorsToGroupsLinks");
            // The key is the row's own id rather than the pair of foreign keys, so nothing here
            // stops the same pair being linked twice.
            HasKey(x => x.id);
            Property(x => x.Groups_id).HasColumnName("Groups_id").IsRequired();
            Property(x => x.Instructors_id).HasColumnName("Instructors_id").IsRequired();
            Property(x => x.id).HasColumnName("id").IsRequired();

            // Связи
            HasRequired(x => x.Group).WithMany(x => x.InstructorsToGroupsLinks).HasForeignKey(x => x.Groups_id).WillCascadeOnDelete(true);
            // Deleting the group or the instructor deletes its link rows.
            HasRequired(x => x.Instructor).WithMany(x => x.InstructorsToGroupsLinks).HasForeignKey(x => x.Instructors_id).WillCascadeOnDelete(true);
        }
    }
}
