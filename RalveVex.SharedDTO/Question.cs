using System;
using RalveVex.SharedDTO.Versioning;

namespace RalveVex.SharedDTO
{
	// Missing from the first commit: a question document; CorrectAnswer is 1-based (collection name: see Group.cs).
	[CollectionName("questions")]
	public class Question : VersioningElementBase
	{
		public string Text { get; set; }
		public string Comment { get; set; }
		public string[] Answers { get; set; }
		public int CorrectAnswer { get; set; }
		public Guid? ImageInfoId { get; set; }
		public Guid? ImageInfoStableId { get; set; }
	}
}
