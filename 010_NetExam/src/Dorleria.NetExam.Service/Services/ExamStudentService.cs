/*
 * Answers queries about exam-student records by filtering the full sequence from the user database
 * service's SelectExamStudents, and hands adds and archiving straight to that service. Every
 * lookup starts from the same unfiltered sequence and narrows it with a LINQ predicate, so the
 * filtering runs wherever the returned sequence is evaluated. GetTestingNum builds on
 * GetExamStudentsByExamId to work out a student's next attempt number. A comparer that treats
 * records with the same QuestionId as equal is declared alongside.
 */
using Dorleria.NetExam.DB.Entities;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorleria.NetExam.Service
{
    /// <summary>
    /// Two records count as equal when their QuestionId values match, whatever their other fields;
    /// the hash code also comes from QuestionId, so equal records always share a hash.
    /// </summary>
    internal class ExamAnswerEqualityComparer : IEqualityComparer<ExamStudent>
    {
        public bool Equals(ExamStudent x, ExamStudent y)
        {
            return x.QuestionId.Equals(y.QuestionId);
        }

        public int GetHashCode(ExamStudent obj)
        {
            return obj.QuestionId.GetHashCode();
        }
    }

    public class ExamStudentService : IExamStudentService
    {

        private readonly IUserDbService _userDbService;

        public ExamStudentService(IUserDbService userDbService)
        {
            _userDbService = userDbService;
        }

        public void AddExamStudent(ExamStudent examStudent)
        {
            _userDbService.AddExamStudent(examStudent);
        }

        public IEnumerable<ExamStudent> GetExamStudentsByExamId(Guid examId)
        {
            return _userDbService.SelectExamStudents().Where(w => w.ExamId == examId);
        }

        public IEnumerable<ExamStudent> GetExamStudentsByExamIds(IEnumerable<Guid> examsId)
        {
            // An empty examsId list returns nothing, since Contains is false for every record.
            return _userDbService.SelectExamStudents().Where(s => examsId.Contains(s.ExamId));
        }

        public IEnumerable<ExamStudent> GetExamStudentsByIds(IEnumerable<Guid> ids)
        {
            return _userDbService.SelectExamStudents().Where(s => ids.Contains(s.Id));
        }

        public IEnumerable<ExamStudent> GetExamStudentsByExamIdsAndStudentIds(IEnumerable<Guid> examsId, IEnumerable<Guid> studentsId)
        {
            // A record must match both lists; if either list is empty, nothing is returned.
            return _userDbService.SelectExamStudents().Where(s => examsId.Contains(s.ExamId) && studentsId.Contains(s.StudentId));
        }

        public IEnumerable<ExamStudent> GetExamStudentsByInstructorId(Guid instructorId)
        {
            // The predicate goes through the Exam navigation property, so each record's Exam must
            // be reachable when the filter runs.
            return _userDbService.SelectExamStudents().Where(e => e.Exam.InstructorId == instructorId);
        }

        public IEnumerable<ExamStudent> GetExamStudentsByStudentAndInstructorId(Guid studentId, Guid instructorId)
        {
            return _userDbService.SelectExamStudents().Where(e => e.Exam.InstructorId == instructorId && e.StudentId == studentId);
        }

        public IEnumerable<ExamStudent> GetExamStudentsByStudentAndInstructorIdAndMetodik(Guid studentId, Guid instructorId, int metodik)
        {
            return _userDbService.SelectExamStudents().Where(e => e.Exam.InstructorId == instructorId && e.StudentId == studentId && e.Exam.Metodik == metodik);
        }

        public IEnumerable<Guid> GetStudentsWithExamStudentsByGroupIdAndInstructorId(Guid groupId, Guid instructorId)
        {
            // Each record is projected to group, student and instructor before filtering, and one
            // StudentId is returned per matching record, so a student with several such exams
            // appears several times.
            return _userDbService.SelectExamStudents().Select(e => new {e.Student.GroupId, e.StudentId, e.Exam.InstructorId })
                                                     .Where(e => e.GroupId == groupId && e.InstructorId == instructorId)
                                                     .Select(s => s.StudentId);
        }


        public IEnumerable<ExamStudent> GetExamStudentsByStudentId(Guid studentId)
        {
            return _userDbService.SelectExamStudents().Where(es => es.StudentId == studentId);
        }

        public int GetMethodik(Guid examId, Guid studentId, int testingNum)
        {
            // First throws InvalidOperationException when no record matches the exam, student and
            // attempt number, and this method does not catch it.
            ExamStudent examStudent = _userDbService.SelectExamStudents().First(e => e.ExamId == examId && e.Student.Id == studentId && e.TestingNum == testingNum);
            return examStudent.Exam.Metodik;
        }

        /// <summary>
        /// Returns one more than the highest TestingNum already recorded for this student on this
        /// exam, or 1 when there is none; for example, attempts 1 and 2 on record give 3.
        /// </summary>
        public int GetTestingNum(Guid studId, Guid examId)
        {
            int result;
            try
            {
                // Max over an empty sequence throws InvalidOperationException, which is how a
                // student with no attempts on this exam is detected.
                result = GetExamStudentsByExamId(examId).Where(s => s.Student.Id == studId).Select(x => x.TestingNum).Max();
            }
            catch (InvalidOperationException)
            {
                // The increment below turns this 0 into 1 for a first attempt.
                result = 0;
            }
            catch (System.Reflection.TargetException)
            {
                // On TargetException the fallback uses the highest TestingNum across every record
                // of any exam and student, or 0 when there are no records at all.
                result = _userDbService.SelectExamStudents().Any() ? _userDbService.SelectExamStudents().Max(x => x.TestingNum) : 0;
            }
            result++;
            return result;
        }

        public bool IsReexamination(Exam exam, Student student)
        {
            // The Id test excludes the exam being checked, so a student whose only records are on
            // this exam gets false.
            return _userDbService.SelectExamStudents().Any(es => es.ExamId != exam.Id &&
                                                                 es.Exam.Dt < exam.Dt &&
                                                                 es.Student.Id == student.Id &&
                                                                 es.Exam.Instructor.UserType == (int)UserType.Admin);
        }

        public void RemoveExamStudentsByStudentId(Guid studentId)
        {
            // Passes the student id to the service's archive call; no records are selected or
            // filtered in this class.
            _userDbService.SqlArchiveExamStudents(studentId);
        }
    }
}
