/*
 * Links one group to one instructor by storing both ids beside its own Id key, with navigations to
 * each side.
 */
namespace Dorleria.NetExam.DB.Entities
{
    using System;

    public class InstructorsToGroupsLink
    {
        #region Public Properties

        public Guid GroupsId { get; set; }

        public Guid InstructorsId { get; set; }

        /// <summary>
        /// Primary Key
        /// </summary>
        public Guid Id { get; set; }

        public virtual Group Group { get; set; }

        public virtual Instructor Instructor { get; set; }

        #endregion
    }
}
