/*
 * Maps the ExamStudent entity to the ExamStudents table, mostly with snake_case column names. Each
 * row has required links to an exam, a student and a question, and an optional link to an exam
 * question.
 */
using Dorleria.EF.Common;

namespace Dorleria.NetExam.Infrastructure.Shared.Configurations
{
	using System;
	using Entities;

	internal class ExamStudentConfiguration : EntityTableConfirugation<ExamStudent>, IDbSchemaProvider
	{
		#region Constructors

		public ExamStudentConfiguration(String schema = "")
			: base("ExamStudents")
		{
			this.HasKey(x => x.Id);

			// The key column is lower-case id, in line with the snake_case names that follow.
			this.RegisterColumn(x => x.Id, "id").IsRequired();
			this.RegisterColumn(x => x.ExamId, "exam_id").IsRequired();
			this.RegisterColumn(x => x.TestingNum, "testing_num").IsRequired();
			this.RegisterColumn(x => x.StudentId, "student_id").IsRequired();
			this.RegisterColumn(x => x.QuestionId, "question_id").IsOptional();

			this.RegisterColumn(x => x.IsBonus, "isBonus").IsRequired();
			// AnswerNumber is required and limited to a length of 100.
			this.RegisterColumn(x => x.AnswerNumber, "AnswerNumber").HasMaxLength(100).IsRequired();
			this.RegisterColumn(x => x.IsCorrect, "isCorrect").IsRequired();

			this.RegisterColumn(x => x.ExamQuestionId, "ExamQuestionId").IsOptional();

			// Foreign Keys
			this.HasRequired(x => x.Exam).WithMany(x => x.ExamStudents).HasForeignKey(x => x.ExamId);
            this.HasRequired(x => x.Student).WithMany(x => x.ExamStudents).HasForeignKey(x => x.StudentId);
            this.HasRequired(x => x.Question).WithMany(x => x.ExamStudents).HasForeignKey(x => x.QuestionId);
			// Both ExamQuestionId and the link are optional, so a row need not reference an exam
			// question.
			this.HasOptional(x => x.ExamQuestion).WithMany(x => x.ExamStudents).HasForeignKey(x => x.ExamQuestionId);
		}

		#endregion
	}
}
