/*
 * Maps instructor accounts to the Instructors table; only id, nick, savepasw and UserType are
 * required, and every text column has a length limit. No relationship is set here, because groups
 * reach instructors through InstructorsToGroupsLinkConfiguration.
 */
using NetExam.DataAccess.DB.Entities;
using System.Data.Entity.ModelConfiguration;

namespace NetExam.DataAccess.DB.Configurations
{
    public class InstructorConfiguration : EntityTypeConfiguration<Instructor>
    {
        public InstructorConfiguration()
        {
            ToTable("Instructors");
            HasKey(x => x.id);
            Property(x => x.id).HasColumnName("id").IsRequired();
            Property(x => x.nick).HasColumnName("nick").IsRequired().HasMaxLength(1024);
            Property(x => x.last_name).HasColumnName("last_name").IsOptional().HasMaxLength(255);
            Property(x => x.first_name).HasColumnName("first_name").IsOptional().HasMaxLength(255);
            Property(x => x.mid_name).HasColumnName("mid_name").IsOptional().HasMaxLength(255);
            // password is optional and capped at 50 characters, so a longer value fails validation
            // on save rather than being stored cut short.
            Property(x => x.password).HasColumnName("password").IsOptional().HasMaxLength(50);
            Property(x => x.savepasw).HasColumnName("savepasw").IsRequired();
            Property(x => x.UserType).HasColumnName("UserType").IsRequired();
            Property(x => x.JobTitle).HasColumnName("JobTitle").IsOptional().HasMaxLength(1024);
            Property(x => x.JobStatus).HasColumnName("JobStatus").IsOptional().HasMaxLength(1024);
            Property(x => x.WorkPlace).HasColumnName("WorkPlace").IsOptional().HasMaxLength(1024);
        }
    }
}
