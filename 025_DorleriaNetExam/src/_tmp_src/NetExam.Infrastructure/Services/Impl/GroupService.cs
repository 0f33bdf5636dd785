/*
 * Group service over the generic repository: it deletes a group along with its students and
 * instructor links, looks groups up by instructor, student, name or category, and generates unused
 * group names. The Select methods return unexecuted IQueryable queries, while
 * GetGroupsByInstructor runs its query into a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Repositories;
using Dorleria.Toolkit.Extensions;

namespace Dorleria.NetExam.Infrastructure.Services.Impl
{
    public class GroupService:ServiceBase<IRepository<Group>, Group>, IGroupService
    {
        private readonly IInstructorService _instructorService;
        private readonly IStudentService _studentService;
        private readonly IInstructorsToGroupsLinkService _instructorsToGroupsLinkService;
        public GroupService(IRepository<Group> repository, IUnitOfWork unitOfWork, IStudentService studentService, IInstructorService instructorService, IInstructorsToGroupsLinkService instructorsToGroupsLinkService)
            : base(repository, unitOfWork)
        {
            _instructorService = instructorService;
            _studentService = studentService;
            _instructorsToGroupsLinkService = instructorsToGroupsLinkService;
        }

        public void DeleteSafe(Group entity)
        {
            // Students are copied with ToList before deleting, so the loop does not enumerate a
            // collection that the deletes could alter; the instructor links and then the group
            // itself are deleted afterwards.
            foreach (var s in entity.Students.ToList())
            {
                _studentService.Delete(s, true);
            }
            _instructorsToGroupsLinkService.DeleteByGroupId(entity.Id);

            Delete(entity, true);
        }

        public IEnumerable<Group> GetGroupsByInstructor(Guid instructorId)
        {
            // Keeps groups that have any InstructorsToGroupsLinks row for this instructor, then
            // sorts them by TicketCategory.OrdinalNum and, within a category, by upper-cased Name,
            // so case does not affect the name order.
            return SelectAll()
                .Where(g => g.InstructorsToGroupsLinks.Any(i => i.InstructorsId == instructorId))
                .OrderBy(o => o.TicketCategory.OrdinalNum)
                .ThenBy(o => o.Name.ToUpper()).ToList();
        }

        public Group GetGroupByStudentId(Guid studentId)
        {
            return _studentService.Get(studentId).Return(x => x.Group, null);
        }

        public string GenerateGroupName(string prefix)
        {
            // All existing names are loaded once, then prefix1, prefix2 and so on are tried until
            // one is free; with prefix "A" and A1 and A2 taken, the result is A3. Contains
            // compares case-sensitively, and a null prefix gives bare numbers such as "1".
            var presentNames = SelectAll().Select(x => x.Name).Distinct().ToList();
            int num = 1;
            while (true)
            {
                string s = prefix + num;
                if (presentNames.Contains(s))
                {
                    num++;
                    continue;
                }
                return s;
            }
        }

        public IQueryable<Group> SelectByInstructorIdAndNameAndTicketCategoryId(Guid instructorId, string groupName, Guid ticketCategoryId)
        {
            return SelectAll().Where(g => g.InstructorsToGroupsLinks.Any(i => i.InstructorsId == instructorId) &&
                g.Name == groupName && g.TicketCategoriesId == ticketCategoryId)
                .OrderBy(x => x.Name);
        }

        public IQueryable<Group> SelectActiveGroupsWithStudents(Instructor instructor, Guid? ticketCategoryId = new Guid?())
        {
            // Starts from non-archived groups that have at least one non-archived student, adds
            // the instructor filter only when an instructor is given and the category filter only
            // when ticketCategoryId has a value, and orders the result by Name.
            var groups = SelectAll().Where(g => !g.IsArchive && g.Students.Any(s=>!s.IsArchive));

            if (instructor != null)
                groups = groups.Where(g => g.InstructorsToGroupsLinks.Any(x => x.GroupsId == g.Id && x.InstructorsId == instructor.Id));
            if (ticketCategoryId.HasValue)
                groups = groups.Where(g => g.TicketCategoriesId == ticketCategoryId.Value);

            groups = groups.OrderBy(x => x.Name);

            return groups;
        }

        public IQueryable<Group> SelectActiveGroups(Instructor instructor)
        {
            // Works like SelectActiveGroupsWithStudents but has no student condition or category
            // filter, so active groups without students are included.
            var groups = SelectAll().Where(g => !g.IsArchive);

            if (instructor != null)
                groups = groups.Where(g => g.InstructorsToGroupsLinks.Any(x => x.GroupsId == g.Id && x.InstructorsId == instructor.Id));

            groups = groups.OrderBy(x => x.Name);

            return groups;
        }

    }
}
