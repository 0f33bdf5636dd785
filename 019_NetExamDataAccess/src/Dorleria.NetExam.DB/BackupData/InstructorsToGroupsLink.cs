/*
 * Serializable copy of one instructor-to-group link row, which has its own Id.
 */
using System;

namespace Dorleria.NetExam.DB.BackupData
{
    public class InstructorsToGroupsLink
    {
        public Guid GroupsId { get; set; }
        public Guid InstructorsId { get; set; }
        public Guid Id { get; set; }
    }
}
