/*
 * Record for one database version: a LiteDB ObjectId key, a version number, its release date and a
 * Guid for the releaser.
 */
using LiteDB;
using System;

namespace RalveVex.SharedDTO.Versioning
{
	[CollectionName("dbVersionsInfo")]
	public class DbVersionInfo
	{
		public ObjectId Id { get; set; }
		public int VersionNumber { get; set; }
		public DateTime ReleaseDate { get; set; }
		public Guid ReleaserInfo { get; set; }
	}
}
