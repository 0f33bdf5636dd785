/*
 * Contract for exam data: adding exams, looking them up by id, user, instructor-student pair or
 * metodik value, and reading archive entries. It also judges whether an exam counts as correct,
 * either for one student and attempt number or for a set of ExamStudent rows. It can report a
 * student's last exam date and save a finished test built from WCF ticket and question contracts.
 * SaveChanges persists pending edits.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.ServiceModel;
using Catel.IoC;
using Dorleria.NetExam.Common;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.TestGenerator;
using SharedNetExam.WCF;
using Exam = Dorleria.NetExam.DB.Entities.Exam;

namespace Dorleria.NetExam.Service
{
    public interface IExamService
    {
        void AddExam(Exam exam);

        IEnumerable<Exam> GetExamsByUserId(Guid userId);

        IEnumerable<Exam> GetExamsByIds(IEnumerable<Guid> examIds);

        Exam GetExamById(Guid examId);

        ExamArchiveEntry GetExamArchiveById(Guid examArchiveId);

        bool ExamIsCorrect(Exam exam, Student student, int testingNum = 1);

        bool ExamIsCorrect(IList<ExamStudent> examStudents, Exam exam);
        ExamArchiveEntry GetExamArchive(Exam exam, Student student);

        /// <summary>
        /// Returns the date directly; the exam and its result flag come back through the out
        /// parameters.
        /// </summary>
        DateTime GetLastExamDate(Student curStudent, out bool examResult, out Exam exam);
        IEnumerable<Exam> GetNotEmptyExams();

        IEnumerable<Exam> GetExamsByInstructorStudentMetodik(Guid instructorId, Guid studentId, int metodik);
        bool HasExamsByMetodik(int metodik);

        void SaveChanges();

        /// <summary>
        /// Both overloads return a bool; the second takes a plain question list plus testing blocks
        /// and a test result the caller has already decided.
        /// </summary>
        bool SaveTest(Student stud, TimeSpan timeout, TimeSpan bonusTimeout, Exam exam, TicketContract ticket, List<QuestionContract> bonusTicket);

        bool SaveTest(Student stud, TimeSpan timeout, TimeSpan bonusTimeout, Exam exam, List<QuestionContract> ticket, List<QuestionContract> bonusTicket, IList<TestingBlock> testingBlocks, bool testResult);
        void RemoveStudentToExamsByStudentId(Guid studentId);

        IEnumerable<Guid> GetStudentIdsByInstructorAndGroup(Guid instructorId, Guid currentGroupId);

        bool ExistsExamByInstructorAndStudent(Guid studentId, Guid instructorId);

        bool HasExamArchive(Guid studentId);
    }
}
