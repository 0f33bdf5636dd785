/*
 * Decides whether a student passed an exam, lists exams and archived students, and writes archive
 * records to NetExam.DB.Database.Entity. Pass or fail is judged from ExamStudents answer rows.
 * Duplicate rows for the same question are collapsed by ExamAnswerEqualityComparer before errors
 * are counted. AddArchiveEntry builds one ExamArchive record from the current user, the school
 * info, the student and the exam. It rounds the times, computes the attempt number and pass
 * result, and hands the record to AddToExamArchive.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dorleria.Toolkit.Extensions;

using NetExam.DataAccess.DB.Entities;
using NetExam.DB;

namespace NetExam.Service
{
    public static class ExamService
    {
        public static List<ExamArchive> ExamArchiveEntries { get; } = new List<ExamArchive>();

        public static bool ExamIsCorrect(Exam exam, Student student, int testingNum = 1)
        {
            // Loads the student's answer rows for this exam and attempt number, then judges them
            // with the list overload.
            return ExamIsCorrect(NetExam.DB.Database.Entity.ExamStudents.Where(x => x.exam_id == exam.id && x.student_id == student.id && x.testing_num == testingNum).ToList(), exam);
        }

        public static bool ExamIsCorrect(IList<ExamStudent> examStudents, Exam exam)
        {
            // If any bonus answers exist, only the bonus answers decide the result, and all of
            // them must be correct.
            if (examStudents.Any(e => e.isBonus))
            {
                // Distinct keeps the first row it meets for each question_id, so only that row's
                // isCorrect counts for a repeated question.
                return examStudents.Where(s => s.isBonus).Distinct(new ExamAnswerEqualityComparer()).Count(e => !e.isCorrect) == 0;
            }
            else
            {
                int examErrorCount = examStudents.Where(s => !s.isBonus).Distinct(new ExamAnswerEqualityComparer()).Count(s => !s.isCorrect);
                // Methodology 1 allows no errors. Any other methodology passes up to
                // exam.errorCount errors, e.g. 3 wrong questions against a limit of 2 fails.
                if (exam.metodik == 1) return examErrorCount == 0;
                else return examErrorCount <= exam.errorCount;
            }
        }

        public static IEnumerable<Exam> GetNotEmptyExams()
        {
            // Returns distinct exams that have at least one answer row and whose instructor is an
            // Admin user.
            return NetExam.DB.Database.Entity.ExamStudents.Where(es => es.Exam.Instructor.UserType == (int)UserType.Admin).Select(s => s.Exam).Distinct().Wrap();
        }

        public static IEnumerable<Exam> GetExamsByUserId(Guid userId)
        {
            return NetExam.DB.Database.Entity.Exam.Where(es => es.Instructor.id == userId).Wrap();
        }

        private static int GetExamCount(Guid studId, Guid examId)
        {
            // Counts the other Admin-run exams the student has answers in and adds one for this
            // exam. Two earlier exams give attempt 3.
            return (NetExam.DB.Database.Entity.ExamStudents.Where(t => t.student_id == studId && t.exam_id != examId && t.Exam.Instructor.UserType == (int)UserType.Admin)
                    .Select(s => s.exam_id)
                    .Distinct().Count()) + 1;
        }

        private static TimeSpan RoundTimeSpan(TimeSpan t)
        {
            // There are 10,000,000 ticks in one second, so this rounds to whole seconds.
            // Math.Round rounds halves to even, so 2.5 s becomes 2 s and 3.5 s becomes 4 s.
            int mult = (int)Math.Pow(10, 7); // 10000000
            return new TimeSpan(((long)Math.Round(1.0 * t.Ticks / mult)) * mult);
        }

        private static TimeSpan? RoundTimeSpan(TimeSpan? t)
        {
            // A null value is treated as a zero TimeSpan, so this overload never returns null.
            return RoundTimeSpan(t ?? new TimeSpan());
        }

        public static ExamArchive GetExamArchive(Exam exam, Student student)
        {
            ExamArchive archiveEntry = NetExam.DB.Database.Entity.ExamArchive.FirstOrDefault(e => e.Exam_id == exam.id && e.Student_id == student.id);
            return archiveEntry;
        }

        public static IList<Student> GetExamArchiveStudentList(Exam exam, string searchName = null)
        {
            // A null exam makes res null, and the method then returns null. Each candidate student
            // needs a separate archive lookup.
            var res = exam?.ExamStudents.Select(s => s.Student).Distinct().Where(student => GetExamArchive(exam, student) != null);

            if (!string.IsNullOrEmpty(searchName))
                res = res?.Where(s => s.FullName != null && s.FullName.ToUpper().Contains(searchName.ToUpper()));
            return res?.OrderBy(s => s.FullName).ToList();
        }

        public static void AddArchiveEntry(TimeSpan timeout, TimeSpan? bonusTimeout, Exam exam, Student stud, int bonusCount, int testingNum)
        {
            var inspector = DB.Database.CurrentUser;
            var school = DB.Database.SchoolInfo;

            // Names, job details and school data are stored as separate fields in the archive
            // record as well as the entity references.
            var archiveEntry = new ExamArchive
            {
                Id = Guid.NewGuid(),
                Instructor = inspector,
                Inspector_id = inspector.id,
                InspFirstName = inspector?.first_name ?? null,
                InspLastName = inspector?.last_name ?? null,
                InspMidName = inspector?.mid_name ?? null,
                JobStatus = inspector?.JobStatus ?? null,
                JobTitle = inspector?.JobTitle ?? null,
                Workplace = inspector?.WorkPlace ?? null,

                Student = stud,
                Student_id = stud?.id ?? new Guid(),
                FirstName = stud?.firstName ?? null,
                LastName = stud?.lastName ?? null,
                MidName = stud?.middleName ?? "",
                Birthday = stud?.birthday.GetValueOrDefault(new DateTime(1901, 1, 1)) ?? default(DateTime),
                Code = stud?.code.ToString() ?? null,
                Category = stud?.category_type ?? 0,

                SchoolInn = school?.inn ?? "",
                SchoolLic = school?.lic ?? "",
                SchoolName = school?.name ?? "",

                Exam_id = exam?.id ?? new Guid(),
                Exam = exam,
                ElapsedTime = RoundTimeSpan(TimeSpan.FromMinutes(exam.timeLimit) - timeout),
                ElapsedBonusTime = bonusCount != 0 || bonusTimeout == null ? RoundTimeSpan(TimeSpan.FromMinutes(bonusCount) - bonusTimeout) : null,
                Attempt = GetExamCount(stud?.id ?? new Guid(), exam?.id ?? new Guid()),
                Result = ExamIsCorrect(exam, stud, testingNum)
            };

            // The record is added to the entity context here; this method does not save it.
            Database.Entity.AddToExamArchive(archiveEntry);
        }
    }

    /// <summary>
    /// Treats two answer rows as equal when they share a question_id, whatever the answer or
    /// correctness.
    /// </summary>
    internal class ExamAnswerEqualityComparer : IEqualityComparer<ExamStudent>
    {
        public bool Equals(ExamStudent x, ExamStudent y)
        {
            return x.question_id.Equals(y.question_id);
        }
        public int GetHashCode(ExamStudent obj)
        {
            return obj.question_id.GetHashCode();
        }
    }
}
