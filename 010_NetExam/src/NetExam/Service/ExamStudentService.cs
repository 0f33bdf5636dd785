/*
 * Contract for ExamStudent records: adding them, querying by exam, student, instructor, group and
 * metodik in single or batch form, and removing a student's records. It also answers questions
 * about one exam and student: the methodik of a given attempt, the testing number, and whether the
 * exam is a reexamination.
 */
using System;
using System.Collections.Generic;
using Catel.IoC;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;

namespace Dorleria.NetExam.Service
{
    public interface IExamStudentService
    {
        void AddExamStudent(ExamStudent examStudent);

        IEnumerable<ExamStudent> GetExamStudentsByExamId(Guid examId);

        IEnumerable<ExamStudent> GetExamStudentsByExamIds(IEnumerable<Guid> examsId);

        IEnumerable<ExamStudent> GetExamStudentsByIds(IEnumerable<Guid> ids);

        IEnumerable<ExamStudent> GetExamStudentsByExamIdsAndStudentIds(IEnumerable<Guid> examsId, IEnumerable<Guid> studentsId);

        IEnumerable<ExamStudent> GetExamStudentsByInstructorId(Guid instructorId);

        IEnumerable<ExamStudent> GetExamStudentsByStudentAndInstructorId(Guid studentId, Guid instructorId);

        /// <summary>
        /// Returns only student ids, not the ExamStudent rows themselves.
        /// </summary>
        IEnumerable<Guid> GetStudentsWithExamStudentsByGroupIdAndInstructorId(Guid groupId, Guid instructorId);

        IEnumerable<ExamStudent> GetExamStudentsByStudentAndInstructorIdAndMetodik(Guid studentId, Guid instructorId, int metodik);

        IEnumerable<ExamStudent> GetExamStudentsByStudentId(Guid studentId);
        int GetMethodik(Guid examId, Guid studentId, int testingNum);
        int GetTestingNum(Guid studId, Guid examId);
        bool IsReexamination(Exam exam, Student student);
        void RemoveExamStudentsByStudentId(Guid studentId);
    }
}
