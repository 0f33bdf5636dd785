/*
 * Adds student queries to IService: integer codes and Student records for one group id, plus a
 * string list of document organizations.
 */
using System;
using System.Collections.Generic;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Services
{
    public interface IStudentService : IService<Student>
    {
        List<int> GetStudentCodesByGroupId(Guid groupId);

        List<Student> SelectByGroupId(Guid groupId);

        List<string> GetDocumentOrganizationsList();
    }
}
