/*
 * Holds a link row pairing an instructor (InstructorsId) with a group (GroupsId), each a required
 * Guid.
 */
using System;
using Dorleria.NetExam.Infrastructure.Common;

namespace Dorleria.NetExam.Infrastructure.Entities
{
    public class InstructorsToGroupsLink : IEntity, IEntity<Guid>
    {
        public Guid Id { get; set; }
        public Guid InstructorsId { get; set; }
        public Guid GroupsId { get; set; }
    }
}
