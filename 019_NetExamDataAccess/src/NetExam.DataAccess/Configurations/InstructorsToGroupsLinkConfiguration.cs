/*
 * Maps the join entity that links instructors to groups onto the InstructorsToGroupsLinks table;
 * each row carries both foreign keys and is keyed by its own id rather than by the pair.
 */
using Dorleria.NetExam.DB.Entities;
using System.Data.Entity.ModelConfiguration;

namespace Dorleria.NetExam.DB.Configurations
{
    internal class InstructorsToGroupsLinkConfiguration : EntityTypeConfiguration<InstructorsToGroupsLink>
    {
        public InstructorsToGroupsLinkConfiguration(string schema = "")
        {
            ToTable("InstructorsToGroupsLinks");
            HasKey(x => x.Id);

            Property(x => x.GroupsId).HasColumnName("Groups_id").IsRequired();
            Property(x => x.InstructorsId).HasColumnName("Instructors_id").IsRequired();
            Property(x => x.Id).HasColumnName("id").IsRequired();
            // Foreign keys
            HasRequired(a => a.Group).WithMany(b => b.InstructorsToGroupsLinks).HasForeignKey(c => c.GroupsId);
            // Both relationships are required, so a link row cannot exist without a group and an
            // instructor.
            HasRequired(a => a.Instructor).WithMany(b => b.InstructorsToGroupsLinks).HasForeignKey(c => c.InstructorsId);
        }
    }

}
