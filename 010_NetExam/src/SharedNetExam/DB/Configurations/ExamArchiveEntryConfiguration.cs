/*
 * Maps an archived exam result onto the ExamArchive table, keyed by Id. Besides the result,
 * elapsed time, attempt and category, each row stores copies of the student's and inspector's
 * names, job and school details as plain columns. The constructor also declares two required
 * many-to-one links, to Exam and to Instructor, whose foreign keys are ExamId and InstructorId.
 */
using	Dorleria.NetExam.DB.Entities;
using	System.Data.Entity;
using	System.Data.Entity.ModelConfiguration;

namespace	Dorleria.NetExam.DB.Configurations
{
	using System.ComponentModel.DataAnnotations.Schema;

	/// <summary>
	/// Конфигурирует сущность <see cref="ExamArchiveEntry"/>.
	/// </summary>
	internal class ExamArchiveEntryConfiguration : EntityTypeConfiguration<ExamArchiveEntry>
	{
		/// <summary>
		/// Создает экземпляр класса <see cref="ExamArchiveEntryConfiguration"/>.
		/// </summary>
		/// <param name="schema">База данных.</param>
		public ExamArchiveEntryConfiguration(string schema = "")
		{
			ToTable("ExamArchive");
			HasKey(x => x.Id);
			Property(x => x.Id)
				.HasColumnName("id")
				.IsRequired();
			Property(x => x.ExamId)
				.HasColumnName("exam_id")
				.IsRequired();
			Property(x => x.ExamResult)
				.HasColumnName("result")
				.IsRequired();
			Property(x => x.Elapsed)
				.HasColumnName("elapsed")
				.IsRequired();
			// No IsRequired is set here or for StudentId and Birthday, so whether these columns
			// accept NULL follows the CLR type of each property.
			Property(x => x.ElapsedBonus)
				.HasColumnName("elapsed_bonus");
			Property(x => x.AttemptNumber)
				.HasColumnName("attempt")
				.IsRequired();
			Property(x => x.VehicleCategory)
				.HasColumnName("category")
				.IsRequired();
			Property(x => x.StudentId)
				.HasColumnName("student_id");
			Property(x => x.Birthday)
				.HasColumnName("birthday");
			Property(x => x.LastName)
				.HasColumnName("lastName")
				.HasMaxLength(150)
				.IsRequired();
			Property(x => x.FirstName)
				.HasColumnName("firstName")
				.HasMaxLength(150)
				.IsRequired();
			Property(x => x.MiddleName)
				.HasColumnName("midName")
				.HasMaxLength(150)
				.IsRequired();
			// The name columns above are required and capped at 150 characters. The individual
			// number and the job, workplace and school fields below are optional strings with
			// their own length limits.
			Property(x => x.IndividualNumber)
				.HasColumnName("code")
				.HasMaxLength(100);
			// InstructorId is stored in the inspector_id column, and the relationship below uses
			// it as the foreign key to Instructor.
			Property(x => x.InstructorId)
				.HasColumnName("inspector_id")
				.IsRequired();
			Property(x => x.InspectorLastName)
				.HasColumnName("inspLastName")
				.HasMaxLength(150)
				.IsRequired();
			Property(x => x.InspectorFirstName)
				.HasColumnName("inspFirstName")
				.HasMaxLength(150)
				.IsRequired();
			Property(x => x.InspectorMiddleName)
				.HasColumnName("inspMidName")
				.HasMaxLength(150)
				.IsRequired();
			
			Property(x => x.JobTitle)
				.HasColumnName("jobTitle")
				.HasMaxLength(200);
			Property(x => x.JobStatus)
				.HasColumnName("jobStatus")
				.HasMaxLength(200);			
			Property(x => x.Workplace)
				.HasColumnName("workplace")
				.HasMaxLength(500);			
			Property(x => x.SchoolName)
				.HasColumnName("schoolName")
				.HasMaxLength(1024);
			Property(x => x.SchoolInn)
				.HasColumnName("schoolInn")
				.HasMaxLength(150);
			Property(x => x.SchoolLic)
				.HasColumnName("schoolLic")
				.HasMaxLength(150);
			
			// Each entry needs an Exam, and an Exam reaches its entries through ArchiveEntries.
			HasRequired(a => a.Exam)
				.WithMany(b => b.ArchiveEntries)
				.HasForeignKey(c => c.ExamId);
			HasRequired(a => a.Instructor)
				.WithMany(b => b.ExamArchiveEntries)
				.HasForeignKey(c => c.InstructorId);
		}
	}
}
