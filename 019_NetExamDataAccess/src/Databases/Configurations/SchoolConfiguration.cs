/*
 * Maps the school record to the singular School table, where every column except id is nullable:
 * name, inn, lic and the two lic_dt dates.
 */
using NetExam.DataAccess.DB.Entities;
using System.Data.Entity.ModelConfiguration;

namespace NetExam.DataAccess.DB.Configurations
{
    public class SchoolConfiguration : EntityTypeConfiguration<School>
    {
        public SchoolConfiguration()
        {
            ToTable("School");
            HasKey(x => x.id);
            Property(x => x.id).HasColumnName("id").IsRequired();
            Property(x => x.name).HasColumnName("name").IsOptional().HasMaxLength(1024);
            Property(x => x.inn).HasColumnName("inn").IsOptional().HasMaxLength(1024);
            Property(x => x.lic).HasColumnName("lic").IsOptional().HasMaxLength(1024);
            // Nothing here ties lic_dt_begin to lic_dt_end, so the order of the two dates is left
            // to the code that saves them.
            Property(x => x.lic_dt_begin).HasColumnName("lic_dt_begin").IsOptional();
            Property(x => x.lic_dt_end).HasColumnName("lic_dt_end").IsOptional();
        }
    }
}
