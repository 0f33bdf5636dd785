/*
 * Maps the TestType entity to the TestType table, keyed by column id. Foreign keys in other
 * configurations point at this key.
 */
using Dorleria.NetExam.DB.Entities;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;

namespace Dorleria.NetExam.DB.Configurations
{
    /// <summary>
    /// Конфигурация сущности TestType
    /// </summary>
    internal class TestTypeConfiguration : EntityTypeConfiguration<TestType>
    {
        public TestTypeConfiguration(string schema = "")
        {
            ToTable("TestType");
            HasKey(x => x.Id);
                        
            Property(x => x.Id)
                .HasColumnName("id")
                .IsRequired();

            // The name cannot be null and is limited to 1024 characters.
            Property(x => x.Name)
                .HasColumnName("name")
                .IsRequired()
                .HasMaxLength(1024);
        }
    }
}
