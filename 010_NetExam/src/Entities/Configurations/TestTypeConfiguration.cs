/*
 * Maps the TestType entity to the "TestType" table, keyed on id, with a required name of up to
 * 1024 characters.
 */
using System.Data.Entity.ModelConfiguration;
using Dorleria.NetExam.DB.Entities;


namespace Dorleria.NetExam.DB.Configurations
{
    internal class TestTypeConfiguration : EntityTypeConfiguration<TestType>
    {
        public TestTypeConfiguration(string schema = "")
        {
            ToTable("TestType");
            HasKey(x => x.Id);

            Property(x => x.Id).HasColumnName("id").IsRequired();
            Property(x => x.Name).HasColumnName("name").IsRequired().HasMaxLength(1024);

        }
    }
}
