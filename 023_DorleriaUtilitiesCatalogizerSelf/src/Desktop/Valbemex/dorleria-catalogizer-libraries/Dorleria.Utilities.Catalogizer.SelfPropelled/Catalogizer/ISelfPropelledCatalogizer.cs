/*
 * Declares the write side of a catalog client on top of the multi-database read-only contract.
 * Every operation is scoped by a section stable id and covers tickets and their order in a
 * section, questions, and batches of image info records.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dorleria.Utilities.Catalogizer.Data;
using Dorleria.Utilities.Catalogizer.SelfPropelled.Catalogizer.MultiDatabaseReadOnlyCatalogizer;

namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Catalogizer
{
	public interface ISelfPropelledCatalogizer : ISelfPropelledMultiDatabaseReadOnlyCatalogizer
	{
		Task AddTicketAsync(Guid sectionId, Ticket ticket, Guid? replaceFor = null);
		Task UpdateTicketAsync(Guid sectionId, Ticket ticket);
		Task UpdateTicketsOrderAsync(Guid sectionId, IReadOnlyList<Ticket> ticketsList);

		/// <summary>
		/// Unlike AddTicketAsync, replaceFor has no default here, so each caller must state whether
		/// the question supersedes another.
		/// </summary>
		Task AddQuestionAsync(Guid sectionId, Question question, Guid? replaceFor);
		Task UpdateQuestionsForTicketAsync(Guid sectionId, Guid testId, IReadOnlyList<Question> questionsList);
		Task UpdateQuestionAsync(Guid sectionId, Question question);

		Task AddImageInfoRangeAsync(Guid sectionId, IReadOnlyList<ImageInfo> infos);
		Task UpdateImageInfoRangeAsync(Guid sectionId, IReadOnlyList<ImageInfo> infos);
		Task RemoveImageInfoRangeAsync(Guid sectionId, IReadOnlyList<Guid> idList);
	}
}
