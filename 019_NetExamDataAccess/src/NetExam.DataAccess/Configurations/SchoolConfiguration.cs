/*
 * Maps the School entity onto a table named School, singular unlike the other tables; every column
 * except the id may be null, and no relationships are configured.
 */
using Dorleria.NetExam.DB.Entities;
using System.Data.Entity.ModelConfiguration;

namespace Dorleria.NetExam.DB.Configurations
{
	internal class SchoolConfiguration : EntityTypeConfiguration<School>
    {
        public SchoolConfiguration(string schema = "")
        {
            ToTable("School");
            HasKey(x => x.Id);

            Property(x => x.Id).HasColumnName("id").IsRequired();
            Property(x => x.Name).HasColumnName("name").IsOptional().HasMaxLength(1024);
            // Inn and Lic are text columns capped at 1024 characters, not numeric ones.
            Property(x => x.Inn).HasColumnName("inn").IsOptional().HasMaxLength(1024);
            Property(x => x.Lic).HasColumnName("lic").IsOptional().HasMaxLength(1024);
            Property(x => x.LicDtBegin).HasColumnName("lic_dt_begin").IsOptional();
            Property(x => x.LicDtEnd).HasColumnName("lic_dt_end").IsOptional();
        }
    }

}
