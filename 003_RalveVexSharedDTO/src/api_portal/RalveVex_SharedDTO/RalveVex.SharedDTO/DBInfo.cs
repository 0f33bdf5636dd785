/*
 * Record pairing a LiteDB ObjectId key with an array of supported product ids.
 */
using LiteDB;

namespace RalveVex.SharedDTO
{
	[CollectionName("dBInfo")]
	public class DBInfo
	{
		public ObjectId Id { get; set; }
		public int[] SupportedProductIdList { get; set; }
	}
}
