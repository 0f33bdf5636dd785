/*
 * Base class giving versioned records an Id that satisfies IIdObject. It adds a second Guid, an
 * optional replacing id, the creating user, a change date and a commit flag.
 */
using System;

namespace RalveVex.SharedDTO.Versioning
{
	public class VersioningElementBase : IIdObject
	{
		public Guid Id { get; set; }
		public Guid StableId { get; set; }
		public Guid? ReplacedById { get; set; }
		public Guid CreatedByUser { get; set; }
		public DateTime ChangingDate { get; set; }
		public bool IsCommited { get; set; }
	}
}
