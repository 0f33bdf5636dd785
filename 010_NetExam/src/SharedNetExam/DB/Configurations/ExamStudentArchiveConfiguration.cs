/*
 * Maps per-question archive rows onto the ExamStudentsArchive table. For one exam, testing number,
 * student and question, each row records whether the question was a bonus one, whether the answer
 * was correct, and the answer number as text of up to 100 characters.
 */
using	Dorleria.NetExam.DB.Entities;
using	System.Data.Entity;
using	System.Data.Entity.ModelConfiguration;

namespace	Dorleria.NetExam.DB.Configurations
{
	using System.ComponentModel.DataAnnotations.Schema;

	/// <summary>
	/// Конфигурирует сущность <see cref="ExamStudentArchive"/>.
	/// </summary>
	internal class ExamStudentArchiveConfiguration : EntityTypeConfiguration<ExamStudentArchive>
	{
		/// <summary>
		/// Создает экземпляр класса <see cref="ExamStudentArchiveConfiguration"/>.
		/// </summary>
		/// <param name="schema">База данных.</param>
		public ExamStudentArchiveConfiguration(string schema = "")
		{
			ToTable("ExamStudentsArchive");
			HasKey(x => x.Id);
			// All columns are required, and the ids are mapped as plain values, with no navigation
			// or foreign key declared in this class.
			Property(x => x.Id)
				.HasColumnName("id")
				.IsRequired();
			Property(x => x.ExamId)
				.HasColumnName("exam_id")
				.IsRequired();
			Property(x => x.TestingNum)
				.HasColumnName("testing_num")
				.IsRequired();
			Property(x => x.StudentId)
				.HasColumnName("student_id")
				.IsRequired();
			Property(x => x.QuestionId)
				.HasColumnName("question_id")
				.IsRequired();
			Property(x => x.IsBonus)
				.HasColumnName("isBonus")
				.IsRequired();
			Property(x => x.IsCorrect)
				.HasColumnName("isCorrect")
				.IsRequired();
			Property(x => x.AnswerNumber)
				.HasColumnName("answerNumber")
				.HasMaxLength(100)
				.IsRequired();
			
		}
	}
}
