/*
 * Contract for groups: adding, archiving, deleting, listing all or only active ones, and holding a
 * current group with a GroupChanged event for listeners.
 */
using System;
using System.Collections.Generic;
using Catel.IoC;
using Dorleria.NetExam.DB;
using Dorleria.NetExam.DB.Entities;
using Dorleria.NetExam.Common;

namespace Dorleria.NetExam.Service
{
    public interface IGroupService
    {
        void AddGroup(Group group);
        Group GetCurrentGroup();
        Guid? GetCurrentGroupId();
        Group GetGroupById(Guid groupId);
        IEnumerable<Group> GetGroups();
        IEnumerable<Group> GetActiveGroups();
        event GroupChangedEventHandler GroupChanged;
        void SaveChanges();
        void SetCurrentGroup(Group group);
        void ArchiveGroup(Group group);
        IEnumerable<Group> Groups { get; }
        void DeleteGroup(Group group);
    }

    /// <summary>
    /// Handler shape for GroupChanged; the Group argument carries the group concerned.
    /// </summary>
    public delegate void GroupChangedEventHandler(object sender, Group g);
}
