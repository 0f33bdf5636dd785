using System;
using System.Collections.Generic;
using RalveVex.SharedDTO.Versioning;

namespace RalveVex.SharedDTO
{
	// Missing from the first commit: the group document of the content DB, with the fields the converters
	// (011), OfficialDbService/WeltetorDbService and GimsCatalogizer read. The collection name is not
	// found in the repository; it follows the pattern of "imagesInfo" and "dbVersionsInfo".
	[CollectionName("groups")]
	public class Group : VersioningElementBase
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public List<Guid> ChildGroups { get; set; }
		public List<Guid> ChildLeafGroups { get; set; }
	}
}
