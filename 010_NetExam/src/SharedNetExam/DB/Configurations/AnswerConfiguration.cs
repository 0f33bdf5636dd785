/*
 * Maps the Answer entity onto the Answers table through the Entity Framework fluent API. It names
 * each column and marks every one required, so each is NOT NULL in the schema, and it caps the
 * answer text at 1024 characters.
 */
using	Dorleria.NetExam.DB.Entities;
using	System.Data.Entity;
using	System.Data.Entity.ModelConfiguration;

namespace Dorleria.NetExam.DB.Configurations
{
	using System.ComponentModel.DataAnnotations.Schema;

	/// <summary>
	/// Конфигурирует сущность Answer. 
	/// </summary>
	internal class AnswerConfiguration : EntityTypeConfiguration<Answer>
	{
		/// <summary>
		/// Создает экземпляр класса <see cref="AnswerConfiguration"/>.
		/// </summary>
		/// <param name="schema">База данных.</param>
		public AnswerConfiguration(string schema = "")
		{
			ToTable("Answers");
			// Id is the primary key and is mapped to the id column further down.
			HasKey(x => x.Id);
			Property(x => x.QuestionId)
				.HasColumnName("questionId")
				.IsRequired();
			
			Property(x => x.OrdinalNumber)
				.HasColumnName("ordinalNumber")
				.IsRequired();
			Property(x => x.Text)
				.HasColumnName("text")
				.HasMaxLength(1024)
				.IsRequired();
			Property(x => x.IsCorrect)
				.HasColumnName("isCorrect")
				.IsRequired();
			Property(x => x.Id)
				.HasColumnName("id")
				.IsRequired();
		}
	}
}
