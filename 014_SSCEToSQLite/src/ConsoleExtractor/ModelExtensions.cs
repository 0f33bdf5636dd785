/*
 * Loads every exam-student answer row together with its student, exam and the question's ticket,
 * test type and category links, then folds the rows into one test result per exam, student and
 * testing number. The grouping nests by exam, then student, then testing number, so each innermost
 * group is one sitting. Each result takes its fields from the first row of its group and gets a
 * new identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using Dorleria.NetExam.DB.Entities;

namespace SSCEToSQLiteMigrator
{
	public static class Extensions
	{
		public static IEnumerable<TestResult> ExtractTestResults(this IDbSet<ExamStudent> set) {
			// AsNoTracking keeps the context from tracking the loaded entities, and ToArray runs
			// the query once, so the grouping below runs in memory on the loaded rows.
			var results = set
				.AsNoTracking()
				.Include(it => it.Student)
				.Include(it => it.Exam)
				.Include(it => it.Question.Ticket.TestType.TestTypesToTicketCategoriesLinks.Select(link => link.TicketCategory.StudentCategories))
				.ToArray();
			var res = results
				.GroupBy(it => it.ExamId)
				.SelectMany(exams =>
					exams
						.GroupBy(it => it.StudentId)
						.SelectMany(students =>
							students
								.GroupBy(it => it.TestingNum)
								.Select(result =>
								{
									var sampleEntity = result.First();
									// If exactly one student category is reachable through the
									// test type's category links, its id is used. Zero or two or
									// more matches fall back to the student's CategoryType.
									var studentCategory = sampleEntity.Question.Ticket.TestType.TestTypesToTicketCategoriesLinks
										.SelectMany(it => it.TicketCategory.StudentCategories).ToArray();
									return new TestResult
									{
										Id = Guid.NewGuid(),
										StudentCategoryId = studentCategory.Length == 1 ? studentCategory[0].Id : sampleEntity.Student.CategoryType,
										StudentId = sampleEntity.StudentId,
										ExamId = sampleEntity.ExamId,
										TicketId = sampleEntity.Question.TicketId,
										TestingNum = sampleEntity.TestingNum,
										TestTypeId = sampleEntity.Question.Ticket.TestTypeId,
										TestDt = sampleEntity.Exam.Dt
									};
								})
						)
				);

			// The returned sequence is lazy: each enumeration reruns the grouping and creates new
			// Guid values.
			return res;
		}
	}
}
