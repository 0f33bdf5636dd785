/*
 * Handles students in the user database. Deleting a student first removes all of its test results,
 * and the other members read distinct document organizations or expose the raw student query.
 */
using System.Linq;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;
using System.Collections.Generic;

namespace Dorleria.NetExam.Infrastructure.Services.Impl
{
    public class StudentService : ServiceBase<IRepository<Student>, Student>, IStudentService
    {
        private readonly ITestResultService _testResultService;

        public StudentService(IRepository<Student> repository, IUnitOfWork unitOfWork, ITestResultService testResultService)
            : base(repository, unitOfWork)
        {
            _testResultService = testResultService;
        }

        public override void Delete(Student student, bool saveAutomatically = true)
        {
            // The results are copied to a list so that the deletions do not act on the collection
            // being iterated.
            var testResults = student.TestResults.ToList();
            foreach (var testResult in testResults)
            {
                // Passing false defers saving, so all of the student's results are committed
                // together below.
                _testResultService.Delete(testResult, false);
            }

            if (saveAutomatically)
            {
                // When the caller defers saving, the result deletions stay uncommitted along with
                // the student deletion.
                _testResultService.UnitOfWork.CommitTransaction();
            }

            base.Delete(student, saveAutomatically);
        }

        public List<string> GetDocumentOrganizationsList()
        {
            // Null and empty values are excluded before Distinct, and the query runs when ToList
            // is called.
            var query = SelectAllFromUserDatabase()
                .Select(s => s.DocOrg)
                .Where(s => !string.IsNullOrEmpty(s))
                .Distinct();
            return query.ToList();
        }

        public IQueryable<Student> GetStudents() => Repository.SelectAllFromUserDatabase();
    }
}
