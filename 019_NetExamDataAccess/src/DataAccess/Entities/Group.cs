/*
 * Stores a student group: its name, creation time, optional date range, archive flag and optional
 * ticket category, with its students and, through link rows, its instructors. Identity rests on Id
 * alone: Equals, GetHashCode and both operators all reduce to comparing Id, so two instances
 * loaded separately for the same row count as the same group.
 */
namespace Dorleria.NetExam.DB.Entities
{
    using System;
    using System.Collections.Generic;

    public class Group : IEquatable<Group>
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets Id.
        /// </summary>
        public Guid Id { get; set; }

        public string Name { get; set; }

        public DateTime Created { get; set; }

        public DateTime? FromDate { get; set; }

        public DateTime? ToDate { get; set; }

        public Guid? TicketCategoriesId { get; set; }

        public bool IsArchive { get; set; }

        public virtual ICollection<InstructorsToGroupsLink> InstructorsToGroupsLinks { get; set; }

        public virtual ICollection<Student> Students { get; set; }

        public virtual TicketCategory TicketCategory { get; set; }

        #endregion

        #region Constructors and Destructors


        /// <summary>
        /// Both collections start empty, so members and instructor links can be added to a new
        /// group at once.
        /// </summary>
        public Group()
        {
            this.InstructorsToGroupsLinks = new List<InstructorsToGroupsLink>();
            this.Students = new List<Student>();
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Compares by Id only and ignores every other field. The null check goes through operator
        /// ==, which calls object.Equals and returns false for a non-null other without coming back
        /// here. Two unsaved groups that both hold Guid.Empty count as equal.
        /// </summary>
        public bool Equals(Group other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return this.Id.Equals(other.Id);
        }

        /// <summary>
        /// Requires the exact same runtime type before comparing Id, while Equals(Group) accepts
        /// any Group instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (obj.GetType() != this.GetType())
                return false;

            return this.Equals((Group)obj);
        }

        /// <summary>
        /// The hash comes from Id alone so that it agrees with Equals. Changing Id while the group
        /// sits in a HashSet or serves as a dictionary key leaves it in the wrong bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }

        /// <summary>
        /// object.Equals handles nulls first: both null gives true and one null gives false.
        /// Otherwise it calls the virtual Equals(object).
        /// </summary>
        public static bool operator ==(Group left, Group right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(Group left, Group right)
        {
            return !object.Equals(left, right);
        }

        /// <summary>
        /// Returns Name unchanged, so the result can be null.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        #endregion
    }
}
