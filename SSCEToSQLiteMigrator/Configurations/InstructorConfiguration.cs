/*
 * Maps Instructor to the Instructors table with Id as the key. Nick is required and capped at 1024
 * characters. The three name parts are optional up to 255, Password is optional up to 50, and the
 * job fields are optional up to 1024.
 */
using Dorleria.EF.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Shared.Configurations
{
    internal class InstructorConfiguration : EntityTableConfirugation<Instructor>
    {
        public InstructorConfiguration(string schema = "")
            : base("Instructors")
        {
            HasKey(x => x.Id);
            RegisterColumn(x => x.Id, "id").IsRequired();
            RegisterColumn(x => x.Nick, "nick").IsRequired().HasMaxLength(1024);
            RegisterColumn(x => x.LastName, "last_name").IsOptional().HasMaxLength(255);
            RegisterColumn(x => x.FirstName, "first_name").IsOptional().HasMaxLength(255);
            RegisterColumn(x => x.MidName, "mid_name").IsOptional().HasMaxLength(255);
            RegisterColumn(x => x.Password, "password").IsOptional().HasMaxLength(50);
            // The property name SavePassword differs from its column, savepasw, so this pairing
            // must be kept if either is renamed.
            RegisterColumn(x => x.SavePassword, "savepasw").IsRequired();
            RegisterColumn(x => x.UserType, "UserType").IsRequired();
            RegisterColumn(x => x.JobTitle, "JobTitle").IsOptional().HasMaxLength(1024);
            RegisterColumn(x => x.JobStatus, "JobStatus").IsOptional().HasMaxLength(1024);
            RegisterColumn(x => x.WorkPlace, "WorkPlace").IsOptional().HasMaxLength(1024);
        }
    }
}
