namespace Dorleria.Utilities.Catalogizer.Dopog.Catalogizer
{
	using System;
	using System.Collections.Generic;
	using Dorleria.Utilities.Catalogizer.Data.Catalog;
	/// <summary>
	/// Internal catalog seed description for one dopog workspace category.
	/// </summary>
	internal sealed class DopogCategoryEntry
	{
		/// <summary>
		/// Initializes a category seed entry.
		/// </summary>
		/// <param name="category">Workspace category derived from the official HTML ticket source group.</param>
		/// <param name="officialTicketsGroupStableId">Official HTML ticket source group stable identifier to attach to the category.</param>
		/// <param name="ticketLeafGroupStableIds">Additional existing leaf groups that should also contain and publish the category tickets.</param>
		public DopogCategoryEntry(CatalogGroup category, Guid officialTicketsGroupStableId, IReadOnlyList<Guid> ticketLeafGroupStableIds)
		{
			this.Category = category;
			this.OfficialTicketsGroupStableId = officialTicketsGroupStableId;
			this.TicketLeafGroupStableIds = ticketLeafGroupStableIds;
		}

		/// <summary>Workspace category derived from the official source group.</summary>
		public CatalogGroup Category { get; }

		/// <summary>Stable identifier of the group imported from the official HTML ticket listing.</summary>
		public Guid OfficialTicketsGroupStableId { get; }

		/// <summary>Stable identifiers of existing manual leaf groups that also contain and publish these category tickets.</summary>
		public IReadOnlyList<Guid> TicketLeafGroupStableIds { get; }
	}
}
