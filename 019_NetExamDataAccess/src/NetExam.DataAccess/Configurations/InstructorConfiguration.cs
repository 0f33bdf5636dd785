/*
 * Maps the Instructor entity onto the Instructors table, setting column names, which columns may
 * hold null and the maximum length of each text column. It configures no relationships itself: the
 * link to groups is declared from the link entity's side, which fills InstructorsToGroupsLinks
 * here.
 */
using Dorleria.NetExam.DB.Entities;
using System.Data.Entity.ModelConfiguration;

namespace Dorleria.NetExam.DB.Configurations
{
    internal class InstructorConfiguration : EntityTypeConfiguration<Instructor>
    {
        public InstructorConfiguration(string schema = "")
        {
            ToTable("Instructors");
            HasKey(x => x.Id);

            Property(x => x.Id).HasColumnName("id").IsRequired();
            Property(x => x.Nick).HasColumnName("nick").IsRequired().HasMaxLength(1024);
            Property(x => x.LastName).HasColumnName("last_name").IsOptional().HasMaxLength(255);
            Property(x => x.FirstName).HasColumnName("first_name").IsOptional().HasMaxLength(255);
            Property(x => x.MidName).HasColumnName("mid_name").IsOptional().HasMaxLength(255);
            // This column holds at most 50 characters, far fewer than the 1024 allowed for the
            // nick.
            Property(x => x.Password).HasColumnName("password").IsOptional().HasMaxLength(50);
            Property(x => x.Savepasw).HasColumnName("savepasw").IsRequired();
            Property(x => x.UserType).HasColumnName("UserType").IsRequired();
            Property(x => x.JobTitle).HasColumnName("JobTitle").IsOptional().HasMaxLength(1024);
            Property(x => x.JobStatus).HasColumnName("JobStatus").IsOptional().HasMaxLength(1024);
            Property(x => x.WorkPlace).HasColumnName("WorkPlace").IsOptional().HasMaxLength(1024);
        }
    }

}
