using	Dorleria.NetExam.DB.Entities;
using	System.Data.Entity;
using	System.Data.Entity.ModelConfiguration;

namespace	Dorleria.NetExam.DB.Configurations
{
	using System.ComponentModel.DataAnnotations.Schema;

	/// <summary>
	/// Конфигурирует сущность <see cref="StudentToExamArchive"/>.
	/// </summary>
	internal class StudentToExamsArchiveConfiguration : EntityTypeConfiguration<StudentToExamArchive>
	{
		/// <summary>
		/// Создает экземпляр класса <see cref="StudentToExamsArchiveConfiguration"/>.
		/// </summary>
		/// <param name="schema">База данных.</param>
		public StudentToExamsArchiveConfiguration(string schema = "")
		{
			ToTable("StudentsToExamsLinksArchive");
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
