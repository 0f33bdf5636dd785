/*
 * Maps SystemRegistry entities to key/value rows in the SystemRegistry table for Entity Framework
 * code-first.
 */
using System.Data.Entity.ModelConfiguration;
using NetExam.DataAccess.DB.Entities;

namespace NetExam.DataAccess.DB.Configurations
{
    public class SystemRegistryConfiguration : EntityTypeConfiguration<SystemRegistry>
    {
        public SystemRegistryConfiguration()
        {
            ToTable("SystemRegistry");

            HasKey(x => x.KEY);

            // KEY, as primary key, is unique and required; VALUE may be null.
            Property(x => x.KEY).HasColumnName("KEY").IsRequired().HasMaxLength(512);
            Property(x => x.VALUE).HasColumnName("VALUE").IsOptional().HasMaxLength(512);
        }
    }
}
