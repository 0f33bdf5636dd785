/*
 * Adds to IService for instructor-to-group link records a deletion keyed by group id.
 */
using System;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Services
{
    public interface IInstructorsToGroupsLinkService : IService<InstructorsToGroupsLink>
    {
        void DeleteByGroupId(Guid groupId);
    }
}
