/*
 * Extends IService over TestResult with queries by date, group and student, a count and an
 * existence check.
 */
using System;
using System.Collections.Generic;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Services
{
    public interface ITestResultService : IService<TestResult>
    {
        List<TestResult> SelectByDate(DateTime dt);

        IEnumerable<TestResult> SelectByGroupId(Guid groupId);

        int StudentsCount(DateTime dateTime);

        bool ExistsByGroupId(Guid groupId);

        /// <summary>
        /// Filters by date, Group and Student together, taking entities rather than ids.
        /// </summary>
        List<TestResult> SelectByDateAndGroupAndStudent(DateTime dt, Group group, Student student);
    }
}
