/*
 * Treats the school as a single record: GetSchoolInfo creates a School with a new Guid when none
 * exists, then returns the first stored one.
 */
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;
using System;
using System.Linq;


namespace Dorleria.NetExam.Infrastructure.Services.Impl
{
    internal class SchoolService : ServiceBase<School>, ISchoolService
    {
        public SchoolService(IRepository<School> repository, IUnitOfWork unitOfWork)
            : base(repository, unitOfWork)
        { }

        public School GetSchoolInfo()
        {
            if (!this.Any())
            {
                var school = new School
                    {
                        Id = Guid.NewGuid()
                    };

                Insert(school);
            }

            // When two or more schools are stored, whichever one SelectAll yields first is
            // returned.
            return SelectAll().FirstOrDefault();
        }
    }
}
