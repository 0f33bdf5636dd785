/*
 * Reads and writes Exam entities through the shared service base: queries walk the ExamStudents
 * link rows of all exams to relate students to exams, and Upsert chooses insert or update by
 * looking up the exam's Id.
 */
using System.Linq;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;
using System.Data.Entity;
using System.Data.SqlClient;
using Dorleria.Toolkit.Extensions;
using Dorleria.Toolkit.Patterns;
using System;

namespace Dorleria.NetExam.Infrastructure.Services.Impl
{
    internal class ExamService : ServiceBase<Exam>, IExamService
    {
        private readonly Lazy<IExamStudentService> _examStudentServiceLazy;

        public ExamService(IRepository<Exam> repository, 
                           IUnitOfWork unitOfWork,
                           IFactory<IExamStudentService> examStudentServiceFactory)
            : base(repository, unitOfWork)
        {
            // Lazy defers calling the factory's Create until Value is first read, not at
            // construction.
            _examStudentServiceLazy = new Lazy<IExamStudentService>(examStudentServiceFactory.Create);
        }

        public bool IsReexamination(Exam exam, Student student)
        {
            // True when the same student sits on another exam dated strictly earlier whose
            // instructor has the Instructor user type; the lambda ignores the exam fetched by Get.
            return Get(exam.Id).Return(x => SelectAll().SelectMany(s => s.ExamStudents).Any(es => es.Exam.Id != exam.Id && es.Exam.Dt < exam.Dt && es.Student.Id == student.Id && es.Exam.Instructor.UserType == (int)UserType.Instructor), false);
        }

        public IQueryable<Exam> SelectByStudentAndId(Student student, Exam exam)
        {
            return SelectAll().SelectMany(s => s.ExamStudents.Where(x => x.Student.Id == student.Id && x.Exam.Id == exam.Id)).Select(x => x.Exam).OrderBy(x => x.Dt);
        }

        public Exam Upsert(Exam exam, bool saveAutomatically = true)
        {
            var e = Get(exam.Id);
            if (e != null)
            {
                // Only an exact Exam runtime type is updated; any subclass instance throws
                // instead.
                if (exam.GetType() == typeof(Exam))
                    Repository.Update(exam, saveAutomatically);
                else
                    throw new NotImplementedException();
            }
            else
            {
                e = exam;
                Insert(exam, saveAutomatically);
            }

            return e;
        }
    }
}
