/*
 * Read-only queries across several databases, each addressed by a section or category pack id.
 * They return image info, tickets, a ticket's questions and the sections of a category pack. They
 * also return sections aggregated with their themes, each theme holding its questions.
 */
using Dorleria.Utilities.Catalogizer.Data;
using Dorleria.Utilities.Catalogizer.Data.Aggregate;
using Dorleria.Utilities.Catalogizer.SelfPropelled.Models;

namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Catalogizer.MultiDatabaseReadOnlyCatalogizer
{
    public interface ISelfPropelledMultiDatabaseReadOnlyCatalogizer
    {
        Task<ImageInfo?> GetImageInfoBySectionIdAsync(Guid sectionId, Guid id);

        /// <summary>
        /// Both the list result and the single results here and below are nullable.
        /// </summary>
        Task<List<ImageInfo>?> GetImageInfoListBySectionIdAsync(Guid sectionId, List<Guid> ids);

        Task<Ticket?> GetTicketBySectionAsync(Guid sectionId, Guid ticketId);

        Task<IReadOnlyList<Question>> GetQuestionListFromTicketBySectionIdAsync(Guid sectionId, Guid ticketId, string? search = null);

        Task<IReadOnlyList<Section>> GetSectionListByCategoryPackStableIdAsync(Guid categoryPackId, string? search = null);

        /// <summary>
        /// Takes section stable ids and a deduplication mode; the search text is optional.
        /// </summary>
        Task<IReadOnlyList<AggregateSection<AggregateTheme>>> GetAggregateSectionListWithAggregateThemesAsync(
            List<Guid> sectionStableIds, EDeduplicationMode deduplicationMode, string? search = null);
    }
}
