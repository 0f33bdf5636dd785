/*
 * Extension methods on Exam that grade a student's attempt, name its ticket and tell whether the
 * student sat the same kind of test before. Grading and ticket naming filter the exam's loaded
 * ExamStudents by student and attempt number, while the reexamination check queries the database
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Settings;
using Catel.IoC;
using Catel;
using Dorleria.NetExam.Common;
using Dorleria.Toolkit.WPF.Localization;
using SharedNetExam;

namespace Dorleria.NetExam.DB
{
    internal static class DBExtensions
    {
        private static readonly IExamSettingsManager ExamSettingsManager;

        private static readonly ExamAnswerEqualityComparer ExamAnswerEqualityComparerInstance;

        /// <summary>
        /// Two answer records count as the same when they share a question, by the question's own
        /// Equals and GetHashCode, which the shown ExamQuestion does not override.
        /// </summary>
        private class ExamAnswerEqualityComparer : IEqualityComparer<ExamStudent>
        {
            public bool Equals(ExamStudent x, ExamStudent y)
            {
                return x.Question.Equals(y.Question);
            }

            public int GetHashCode(ExamStudent obj)
            {
                return obj.Question.GetHashCode();
            }
        }


        

        /// <summary>
        /// Resolved once through Catel's ServiceLocator on first use of the class, so
        /// IExamSettingsManager must be registered by then.
        /// </summary>
        static DBExtensions()
        {
            ExamSettingsManager = ServiceLocator.Default.ResolveType<IExamSettingsManager>();
            ExamAnswerEqualityComparerInstance = new ExamAnswerEqualityComparer();
        }

        public static bool ExamIsCorrect(this Exam exam, Student student, int testingNum)
        {

            // дополнительная работа
            if (exam.ExamStudents.Where(s => s.Student.Id == student.Id && s.TestingNum == testingNum).Any(e => e.IsBonus))
            {
                return
                    exam.ExamStudents
                        .Where(s => s.Student.Id == student.Id && s.IsBonus && s.TestingNum == testingNum)
                        .Distinct(ExamAnswerEqualityComparerInstance)
                        .Count(e => !e.IsCorrect) == 0;
            }

            // Regular answers are graded by tolerance, and all of them must carry the same
            // AcceptedErrorsCount; an empty attempt yields no value and also throws below.
            var answers = exam.ExamStudents.Where(s => s.Student.Id == student.Id && !s.IsBonus && s.TestingNum == testingNum).ToList();

            var errors = answers.Select(item => item.AcceptedErrorsCount).Distinct().ToList();

            if (errors.Count != 1)
            {
                throw new ArgumentException("Wrong exam error count");
            }

            // For example, 20 answers with AcceptedErrorsCount 2 pass with 2 wrong and fail with
            // 3.
            return answers.Count(item => !item.IsCorrect) <= errors[0];
        }


        /// <summary>
        /// With isDOPOG the ticket comes from the record whose question has OriginalNum 0, and its
        /// name loses its first seven characters; otherwise the attempt's first record names it.
        /// First throws when nothing matches.
        /// </summary>
        public static string ExtractTicketName(this Exam exam, Student student, int testingNum, bool isDOPOG)
        {
            if (isDOPOG)
            {
                return exam.ExamStudents.Where(e => e.Student.Id == student.Id && 
                                                    e.Question.OriginalNum == 0 && 
                                                    e.TestingNum == testingNum)
                                        .Select(e => e.Question.Ticket.Name.Remove(0, 7)).First(); // Убираем ключевое слово "Билет № "
            }

            return exam.ExamStudents.Where(e =>  e.Student.Id == student.Id && e.TestingNum == testingNum)
                                    .Select(item => item.Question.Ticket)
                                    .Select(item => item.Name).First();
        }

        public static bool IsReexamination(this Exam exam, Student student, TestType selectedTestType)
        {
            if (selectedTestType == null)
            {
                return false;
            }

            // Only earlier exams other than this one, run by an Administrator instructor, count;
            // the test types of the tickets the student answered there are collected.
            var examStudentsProvedInThePast = new HashSet<Guid>(Database.Entity.ExamStudents
                                                .Where(es => es.Exam.Id != exam.Id
                                                        && es.Exam.Dt < exam.Dt
                                                        && es.Student.Id == student.Id
                                                        && es.Exam.Instructor.UserType == (int)UserType.Administrator)
                                                .Select(item => item.Question.Ticket.TestType.Id)
                                                .Distinct());

            return examStudentsProvedInThePast.Contains(selectedTestType.Id);
        }
    }
}
