/*
 * Maps InstructorsToGroupsLink to the InstructorsToGroupsLinks table: its own Id key plus required
 * GroupsId and InstructorsId, with no relationship declared between them.
 */
using Dorleria.EF.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Shared.Configurations
{
    internal class InstructorsToGroupsLinkConfiguration : EntityTableConfirugation<InstructorsToGroupsLink>
    {
        public InstructorsToGroupsLinkConfiguration(string schema = "")
            : base("InstructorsToGroupsLinks")
        {
            HasKey(x => x.Id);
            RegisterColumn(x => x.Id, "id").IsRequired();
            RegisterColumn(x => x.GroupsId, "Groups_id").IsRequired();
            RegisterColumn(x => x.InstructorsId, "Instructors_id").IsRequired();
        }
    }
}
