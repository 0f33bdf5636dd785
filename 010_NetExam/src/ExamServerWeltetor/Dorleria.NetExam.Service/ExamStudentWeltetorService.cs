using System;
using System.Collections.Generic;
using System.Linq;
using NetExam.DataAccess.DB.Entities;

namespace Dorleria.NetExam.Service
{
    public class ExamStudentWeltetorService : IExamStudentWeltetorService
    {
        private readonly IUserDbService _userDbService;

        public ExamStudentWeltetorService(IUserDbService userDbService)
        {
            _userDbService = userDbService;
        }

        public void AddExamStudent(ExamStudentWeltetor examStudentWeltetor)
        {
            _userDbService.AddExamStudentWeltetor(examStudentWeltetor);
        }

        public IEnumerable<ExamStudentWeltetor> GetExamStudentsWeltetorByExamStudentIds(IEnumerable<Guid> ids)
        {
            return _userDbService.SelectExamStudentsWeltetor().Where(w => ids.Contains(w.ExamStudentId));
        }

        public IEnumerable<ExamStudentWeltetor> GetExamStudentsWeltetorByExamIdsAndStudentIds(
            IEnumerable<Guid> examsId,
            IEnumerable<Guid> studentsId)
        {
            return _userDbService.SelectExamStudents()
                .Where(s => examsId.Contains(s.ExamId) && studentsId.Contains(s.StudentId))
                .Join(_userDbService.SelectExamStudentsWeltetor(),
                    examStudent => examStudent.Id,
                    examStudentWeltetor => examStudentWeltetor.ExamStudentId,
                    (examStudent, examStudentWeltetor) => examStudentWeltetor);
        }

        public IEnumerable<ExamStudentWeltetor> GetExamStudentsWeltetorByExamArchiveId(Guid examArchiveId)
        {
            return _userDbService.SelectExamStudentsWeltetor().Where(w => w.ExamArchiveId == examArchiveId);
        }
    }
}
