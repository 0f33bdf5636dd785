/*
 * Works with the per-student exam records kept by the user database service. Adding a record is
 * passed straight through to that service. Each query narrows one of its full selections: by
 * exam-student id, by exam archive, or by joining the exam-student rows that match the given exams
 * and students to their records. Results are deferred LINQ sequences, so the filtering runs only
 * when the caller enumerates them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetExam.DataAccess.DB.Entities;

namespace Dorleria.NetExam.Service
{
    public class ExamStudentGimsService : IExamStudentGimsService
    {
        private readonly IUserDbService _userDbService;

        public ExamStudentGimsService(IUserDbService userDbService)
        {
            _userDbService = userDbService;
        }

        public void AddExamStudent(ExamStudentGims examStudentGims)
        {
            _userDbService.AddExamStudentGims(examStudentGims);
        }

        public IEnumerable<ExamStudentGims> GetExamStudentsGimsByExamStudentIds(IEnumerable<Guid> ids)
        {
            // Contains is evaluated against ids for each record, so an empty ids collection yields
            // an empty result.
            return _userDbService.SelectExamStudentsGims().Where(w => ids.Contains(w.ExamStudentId));
        }

        public IEnumerable<ExamStudentGims> GetExamStudentsGimsByExamIdsAndStudentIds(
            IEnumerable<Guid> examsId,
            IEnumerable<Guid> studentsId)
        {
            // Keeps only the exam-student rows whose exam is in examsId and whose student is in
            // studentsId, then pairs each with the records whose ExamStudentId equals that row's
            // Id. Only the record side of each pair is returned. For example, one matching row
            // with two records yields both records, and a row with no record yields nothing.
            return _userDbService.SelectExamStudents()
                .Where(s => examsId.Contains(s.ExamId) && studentsId.Contains(s.StudentId))
                .Join(_userDbService.SelectExamStudentsGims(),
                    examStudent => examStudent.Id,
                    examStudentGims => examStudentGims.ExamStudentId,
                    (examStudent, examStudentGims) => examStudentGims);
        }

        public IEnumerable<ExamStudentGims> GetExamStudentsGimsByExamArchiveId(Guid examArchiveId)
        {
            return _userDbService.SelectExamStudentsGims().Where(w => w.ExamArchiveId == examArchiveId);
        }
    }
}
