/*
 * Maps DbVersion to the DBVERSION table, with a store-generated key, two required version columns
 * and an optional update time.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.SqlCE.Configurations
{
    internal class DbVersionConfiguration : EntityTableConfirugation<DbVersion>
    {
        public DbVersionConfiguration(string schemaName = null)
            : base("DBVERSION")
        {
            HasKey(x => x.Id);
            // With the Identity option the database assigns Id on insert, so new rows need no key
            // set in code.
            RegisterColumn(x => x.Id, "Id")
                .IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            RegisterColumn(x => x.Version, "DbVersion").IsRequired();
            // ContentVersion is limited to 10 characters.
            RegisterColumn(x => x.ContentVersion, "ContentVersion").IsRequired().HasMaxLength(10);
            RegisterColumn(x => x.UpdateTime, "UpdateTime").IsOptional();
        }
    }
}
