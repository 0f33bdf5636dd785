/*
 * Adds ExamStudentGims records and finds them by exam-student ids, by sets of exam and student
 * ids, or by one exam archive id.
 */
using System;
using System.Collections.Generic;
using NetExam.DataAccess.DB.Entities;

namespace Dorleria.NetExam.Service
{
    public interface IExamStudentGimsService
    {
        void AddExamStudent(ExamStudentGims examStudentGims);

        IEnumerable<ExamStudentGims> GetExamStudentsGimsByExamStudentIds(IEnumerable<Guid> ids);

        IEnumerable<ExamStudentGims> GetExamStudentsGimsByExamIdsAndStudentIds(IEnumerable<Guid> examsId, IEnumerable<Guid> studentsId);

        IEnumerable<ExamStudentGims> GetExamStudentsGimsByExamArchiveId(Guid examArchiveId);
    }
}
