/*
 * Maps the Exam entity onto the Exam table, keyed by id. The date, method, time limit and
 * answer-shuffling flag are required columns and the error count is optional. Each exam also has a
 * required link to the instructor who owns it.
 */
using	Dorleria.NetExam.DB.Entities;
using	System.Data.Entity;
using	System.Data.Entity.ModelConfiguration;

namespace	Dorleria.NetExam.DB.Configurations
{
	using System.ComponentModel.DataAnnotations.Schema;

	/// <summary>
	/// Конфигурирует сущность <see cref="Exam"/>.
	/// </summary>
	internal class ExamConfiguration : EntityTypeConfiguration<Exam>
	{
		/// <summary>
		/// Создает экземпляр класса <see cref="ExamConfiguration"/>.
		/// </summary>
		/// <param name="schema">База данных.</param>
		public ExamConfiguration(string schema = "")
		{
			ToTable("Exam");
			HasKey(x => x.Id);
			Property(x => x.Id)
				.HasColumnName("id")
				.IsRequired();
			Property(x => x.InstructorId)
				.HasColumnName("instructor_id")
				.IsRequired();
			Property(x => x.Dt)
				.HasColumnName("dt")
				.IsRequired();
			Property(x => x.Metodik)
				.HasColumnName("metodik")
				.IsRequired();
			// IsOptional lets errorCount hold NULL; it is the only column of this table left
			// nullable here.
			Property(x => x.ErrorCount)
				.HasColumnName("errorCount")
				.IsOptional();
			Property(x => x.TimeLimitInMinutes)
				.HasColumnName("timeLimit")
				.IsRequired();
			Property(x => x.IsRandomAnswersTicket)
				.HasColumnName("isRandomAnswersTicket")
				.IsRequired();
			// Each exam needs an instructor through InstructorId, and Instructor.Exams lists that
			// instructor's exams.
			HasRequired(a => a.Instructor)
				.WithMany(b => b.Exams)
				.HasForeignKey(c => c.InstructorId);
		}
	}
}
