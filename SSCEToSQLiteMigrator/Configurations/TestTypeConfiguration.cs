/*
 * Maps TestType to the "TestType" table, with a required id key and a required name of at most
 * 1024 characters.
 */
using Dorleria.EF.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Shared.Configurations
{
    internal class TestTypeConfiguration : EntityTableConfirugation<TestType>
    {
        public TestTypeConfiguration(string schema = "")
            : base("TestType")
        {
            HasKey(x => x.Id);
            RegisterColumn(x => x.Id, "id").IsRequired();
            RegisterColumn(x => x.Name, "name").IsRequired().HasMaxLength(1024);
        }
    }
}
