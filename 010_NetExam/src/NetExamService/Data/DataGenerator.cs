/*
 * Generates seed data with Bogus fakers under the "ru" locale and adds the entities to the sets of
 * Database.DbEntity. GroupDefinition creates a group and then its students, each linked to that
 * group. ExamDefinition creates one exam, and for a given student it adds one ExamStudent row per
 * question per attempt, plus a single StudentToExam link. The questions come from the ticket
 * category assigned to the student's group, so groups must be seeded before exam students.
 */
using Bogus;
using Catel.IoC;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Dorleria.Toolkit.Extensions;
using Database = Dorleria.NetExam.DB.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Dorleria.NetExam.Service
{
    public class ExamDefinition
    {
        private static readonly Faker<Exam> s_examFaker;
        private readonly IQuestionService m_questionService;

        public Exam Exam { get; }

        /// <summary>
        /// The static constructor builds the faker once per type, and every generated exam gets the
        /// same fixed limits and settings.
        /// </summary>
        static ExamDefinition()
        {
            s_examFaker = new Faker<Exam>("ru")
                .Rules((faker, exam) =>
                {
                    exam.Id = Guid.NewGuid();
                    exam.Metodik = 1;
                    exam.ErrorCount = 2;
                    exam.TimeLimitInMinutes = 20;
                    exam.IsRandomAnswersTicket = false;
                });
        }

        public ExamDefinition(ExamSeederOptions options, DateTime dateTime)
        {
            m_questionService = ServiceLocator.Default.ResolveType<IQuestionService>();
            Exam = s_examFaker.Generate();
            // дату экзамена проставляем искусственно
            Exam.Dt = dateTime;
        }

        public void SeedExamStudents(ExamStudentSeederOptions options, StudentDefinition studentDefinition)
        {
            // Questions are taken from ticket 1 of the group's ticket category; the call to .Value
            // throws InvalidOperationException when the group has no category.
            var ids = m_questionService.GetQuestionsByTicketId(studentDefinition.Student.Group.TicketCategoriesId.Value, 1).Select(q => q.ID).ToList();
            var questions = m_questionService.GetQuestionsByIds(ids).ToList();
            var count = options.StudentTestCountPerExam;//студент может сдавать экзамен 2 раза и более
            foreach (int testnum in Enumerable.Range(0, count))
            {
                // Each attempt records questions 0 to 19. With StudentTestCountPerExam at 2, this
                // adds 40 rows, tagged with TestingNum 0 and 1.
                var questionscount = 20;
                foreach (int num in Enumerable.Range(0, questionscount))
                {
                    var examStudentDefinition = new ExamStudentDefinition(options);
                    examStudentDefinition.ExamStudent.Student = studentDefinition.Student;
                    examStudentDefinition.ExamStudent.Exam = Exam;

                    examStudentDefinition.ExamStudent.QuestionId =
                        questions.First(q => q.OriginalNum == num).PrivateId;
                    examStudentDefinition.ExamStudent.TestingNum = testnum;
                    Database.DbEntity.ExamStudents.Add(examStudentDefinition.ExamStudent);
                }
            }

            // Exactly one link is added per call, however many attempts were seeded.
            Database.DbEntity.StudentToExams.Add(new StudentToExam()
            {
                Id = Guid.NewGuid(),
                Student = studentDefinition.Student,
                Exam = Exam
            });
        }
    }

    public class ExamStudentDefinition
    {
        private static readonly Faker<ExamStudent> s_examStudentFaker;

        public ExamStudent ExamStudent { get; }

        static ExamStudentDefinition()
        {
            // Every seeded answer row starts with answer "0" and is marked neither correct nor
            // bonus.
            s_examStudentFaker = new Faker<ExamStudent>("ru")
                .Rules((faker, examStudent) =>
                {
                    examStudent.Id = Guid.NewGuid();
                    examStudent.AnswerNumber = "0";
                    examStudent.IsBonus = false;
                    examStudent.IsCorrect = false;
                });
        }

        public ExamStudentDefinition(ExamStudentSeederOptions options)
        {
            ExamStudent = s_examStudentFaker.Generate();
        }
    }

    public class GroupDefinition
    {
        private static readonly Faker<Group> s_groupFaker;

        public Group Group { get; }
        public IList<StudentDefinition> Students { get; }

        static GroupDefinition()
        {
            // Take(2) builds a deferred query, so it runs again each time the rule reads it, that
            // is, once for each generated group.
            var categories = Database.DbEntity.TicketCategories.Take(2);
            s_groupFaker = new Faker<Group>("ru")
                .Rules((faker, group) =>
                {
                    group.Name = $"Группа {faker.IndexFaker}";
                    group.FromDate = DateTime.Now;
                    group.ToDate = faker.Date.Future();
                    group.Created = DateTime.Now;
                    group.Id = Guid.NewGuid();
                    group.IsArchive = false;
                    // The categories are shuffled and one of them becomes the group's category;
                    // the random Take count only limits how many remain before First.
                    group.TicketCategoriesId = categories.AsEnumerable().Shuffle().Take(faker.Random.Number(1, categories.Count())).First().Id;
                });
        }

        public GroupDefinition(GroupSeederOptions options)
        {
            Group = s_groupFaker.Generate();
            // ToList runs the iterator right away, so the students are added to DbEntity once.
            // Enumerating the lazy sequence again would add them again.
            Students = SeedStudents(options.StudentSeederOptions).ToList();
        }

        private IEnumerable<StudentDefinition> SeedStudents(StudentSeederOptions options)
        {
            var count = options.StudentCountPerGroup;
            foreach (int _ in Enumerable.Range(0, count))
            {
                var studentDefinition = new StudentDefinition(options);
                // The Group must already be generated at this point, which the constructor ensures
                // by calling Generate before SeedStudents.
                studentDefinition.Student.Group = Group;
                Database.DbEntity.Students.Add(studentDefinition.Student);
                yield return studentDefinition;
            }
        }
    }

    public class RestAnswer
    {
        public HttpStatusCode StatusCode;
        public WebExceptionStatus StatusException;
        public String Data;
    }
}
