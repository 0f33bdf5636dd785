/*
 * Returns the school record from the user database, first inserting an empty one with a new id
 * when none exists.
 */
using System;
using System.Linq;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Services.Impl
{
    internal class SchoolService : ServiceBase<School>, ISchoolService
    {
        public SchoolService(IRepository<School> repository, IUnitOfWork unitOfWork)
            : base(repository, unitOfWork)
        {
        }

        public School GetSchoolInfo()
        {
            if (!Repository.SelectAllFromUserDatabase().Any())
            {
                var school = new School { Id = Guid.NewGuid() };
                Insert(school);
            }

            // There is no ordering, so if several rows exist, which one FirstOrDefault returns is
            // not specified.
            return SelectAllFromUserDatabase().FirstOrDefault();
        }
    }
}
