/*
 * Keeps one current group shared by the whole process in a static field and handles the current
 * instructor's groups through the user database service. Setting the current group raises
 * GroupChanged. Group queries filter instructor-to-group links by the user that the instructor
 * service returns. ArchiveGroup only sets flags; SaveChanges forwards to the database service.
 */
using Dorleria.NetExam.DB.Entities;

using Dorleria.Toolkit.Extensions;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorleria.NetExam.Service
{
    public class GroupService : IGroupService
    {
        /// <summary>
        /// Static, so every GroupService instance reads and replaces the same current group; it
        /// starts as a new Group rather than null, so GetCurrentGroupId returns that group's Id
        /// before any group is set.
        /// </summary>
        static Group _group = new Group();

        private readonly IInstructorService _instructorService;

        private readonly IStudentService _studentService;

        private readonly IUserDbService _userDbService;

        public GroupService(IUserDbService userDbService, IInstructorService instructorService, IStudentService studentService)
        {
            _userDbService = userDbService;
            _instructorService = instructorService;
            _studentService = studentService;
        }

        private Group Group
        {
            get
            {
                return _group;
            }
            set
            {
                // Assigning the group that is already current raises no event; assigning null over
                // a group raises one with a null argument.
                if (_group != value)
                {
                    _group = value;
                    GroupChanged?.Invoke(this, _group);
                }
            }
        }

        public void AddGroup(Group group)
        {
            _userDbService.AddGroup(group, _instructorService.GetCurrentUser());
        }

        public Group GetCurrentGroup()
        {
            return Group;
        }

        public Guid? GetCurrentGroupId()
        {
            return Group != null ? Group.Id : (Guid?)null;
        }

        public Group GetGroupById(Guid groupId)
        {
            return _userDbService.SelectGroups().FirstOrDefault(g => g.Id == groupId);
        }

        public IEnumerable<Group> GetGroups()
        {
            // With no current instructor this returns null rather than an empty sequence; Groups
            // turns that into an empty one.
            if (_instructorService.GetCurrentUser() == null)
                return null;

            Guid currentUserId = _instructorService.GetCurrentUser().Id;
            return _userDbService.SelectInstructorsToGroupsLinks()
                                 .Where(l => !l.Group.IsArchive && l.InstructorsId == currentUserId)
                                 .Select(s => s.Group)
                                 .OrderBy(g => g.Name)
                                 .Wrap();
        }

        public IEnumerable<Group> GetActiveGroups()
        {
            List<Group> groups = (GetGroups() ?? Enumerable.Empty<Group>()).ToList();
            // Returns null, not an empty sequence, when the instructor has no unarchived groups;
            // otherwise it keeps the groups that have at least one unarchived student.
            return groups.Any() ? groups.Where(g => g.Students.Any(s => !s.IsArchive)) : null;
        }

        public event GroupChangedEventHandler GroupChanged;

        public void SaveChanges()
        {
            _userDbService.SaveChanges();
        }

        public void SetCurrentGroup(Group group)
        {
            Group = group;
        }

        public void ArchiveGroup(Group group)
        {
            // The student list is copied first, so the loop does not enumerate group.Students
            // itself while each student is archived; the group flag is set only after all its
            // students are archived.
            group.Students.ToList().ForEach(s =>
                {
                    _studentService.ArchiveStudent(s);
                });
            group.IsArchive = true;
        }

        public IEnumerable<Group> Groups => GetGroups() ?? Enumerable.Empty<Group>();

        /// <summary>
        /// Deleting removes nothing here; it archives the group and its students.
        /// </summary>
        public void DeleteGroup(Group group) => ArchiveGroup(group);
    }
}
