using System;
using System.Collections.Generic;
using RalveVex.SharedDTO.Versioning;

namespace RalveVex.SharedDTO
{
	// Missing from the first commit: a ticket or theme document (collection name: see Group.cs).
	[CollectionName("leafGroups")]
	public class LeafGroup : VersioningElementBase
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public List<Guid> QuestionList { get; set; }
	}
}
