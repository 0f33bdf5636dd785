/*
 * Maps StudentCategory to the StudentCategories table. It has a caller-assigned key, a required
 * ordinal, a required name of at most 10 characters and a required link to a ticket category.
 */
namespace Dorleria.NetExam.Infrastructure.SqlCE.Configurations
{
	using Entities;
	using System.ComponentModel.DataAnnotations.Schema;

	internal class StudentCategoriesConfiguration : EntityTableConfirugation<StudentCategory>, IDbSchemaProvider
	{
		#region Constructors

		public StudentCategoriesConfiguration(string schema = "") : base("StudentCategories")
		{
			this.HasKey(x => x.Id);
			// With DatabaseGeneratedOption.None the database does not generate Id, so each new row
			// needs its Id set before insert.
			this.RegisterColumn(x => x.Id, "Id").IsRequired().HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
			this.RegisterColumn(x => x.Ordinal, "Ordinal").IsRequired();
			this.RegisterColumn(x => x.Name, "name").IsRequired().HasMaxLength(10); 
			this.RegisterColumn(x => x.TicketCategoryId, "TicketCategoryId").IsRequired();

			this.HasRequired(a => a.TicketCategory)
				.WithMany(b => b.StudentCategories)
				.HasForeignKey(c => c.TicketCategoryId);
		}

		#endregion
	}
}
