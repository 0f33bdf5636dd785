/*
 * Image record adding three file names (preview, large, small) to the versioning fields inherited
 * from VersioningElementBase.
 */
using RalveVex.SharedDTO.Versioning;

namespace RalveVex.SharedDTO
{
	[CollectionName("imagesInfo")]
	public class ImageInfo : VersioningElementBase
	{
		public string PreviewName { get; set; }
		public string LargeName { get; set; }
		public string SmallName { get; set; }
	}
}
