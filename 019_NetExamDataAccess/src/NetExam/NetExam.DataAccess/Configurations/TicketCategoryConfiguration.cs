/*
 * Maps TicketCategory onto the TicketCategories table: a required name of up to 30 characters, an
 * optional description of up to 1024 characters and an optional ordinal number. No relationships
 * are set up in this class.
 */
using Dorleria.NetExam.DB.Entities;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration;

namespace Dorleria.NetExam.DB.Configurations
{
    /// <summary>
    /// Конфигурация сущности TicketCategory
    /// </summary>
    internal class TicketCategoryConfiguration : EntityTypeConfiguration<TicketCategory>
    {
        public TicketCategoryConfiguration(string schema = "")
        {
            ToTable("TicketCategories");
            HasKey(x => x.Id);
                        
            Property(x => x.Id)
                .HasColumnName("id")
                .IsRequired();

            Property(x => x.Name)
                .HasColumnName("name")
                .IsRequired()
                .HasMaxLength(30);

            Property(x => x.Description)
                .HasColumnName("description")
                .IsOptional()
                .HasMaxLength(1024);

            // OrdinalNum is optional, so rows may leave it null.
            Property (x => x.OrdinalNum)
                .HasColumnName("ordinalNum")
                .IsOptional();
        }
    }
}
