/*
 * Maps School to the "School" table with Id as its key, and the only required column is id.
 */
using Dorleria.EF.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Shared.Configurations
{
    internal class SchoolConfiguration : EntityTableConfirugation<School>
    {
        public SchoolConfiguration(string schema = "")
            : base("School")
        {
            HasKey(x => x.Id);
            RegisterColumn(x => x.Id, "id").IsRequired();
            // Name, inn and lic are optional text of at most 1024 characters, and lic_dt_begin and
            // lic_dt_end may be null.
            RegisterColumn(x => x.Name, "name").IsOptional().HasMaxLength(1024);
            RegisterColumn(x => x.Inn, "inn").IsOptional().HasMaxLength(1024);
            RegisterColumn(x => x.Lic, "lic").IsOptional().HasMaxLength(1024);
            RegisterColumn(x => x.LicDtBegin, "lic_dt_begin").IsOptional();
            RegisterColumn(x => x.LicDtEnd, "lic_dt_end").IsOptional();
        }
    }
}
