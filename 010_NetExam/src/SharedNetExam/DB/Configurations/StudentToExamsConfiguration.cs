using	Dorleria.NetExam.DB.Entities;
using	System.Data.Entity;
using	System.Data.Entity.ModelConfiguration;

namespace	Dorleria.NetExam.DB.Configurations
{
	using System.ComponentModel.DataAnnotations.Schema;

	/// <summary>
	/// Конфигурирует сущность <see cref="StudentToExam"/>.
	/// </summary>
	internal class StudentToExamsConfiguration : EntityTypeConfiguration<StudentToExam>
	{
		/// <summary>
		/// Создает экземпляр класса <see cref="StudentToExamsConfiguration"/>.
		/// </summary>
		/// <param name="schema">База данных.</param>
		public StudentToExamsConfiguration(string schema = "")
		{
			ToTable("StudentsToExamsLinks");
			HasKey(x => x.Id);
			Property(x => x.ExamId)
				.HasColumnName("exams_id")
				.IsRequired();
			Property(x => x.StudentId)
				.HasColumnName("student_id")
				.IsRequired();			
		}
	}
}
