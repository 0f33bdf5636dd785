/*
 * Builds the subject list shown for exams by combining two sources: official categories read from
 * the catalogizer, then the user's own categories from the user database. Official categories are
 * requested for every test type id that the official tickets service reports. That service is
 * created lazily, on the first call to GetSubjectList, because the id list is fetched before the
 * official-content flag is checked. Catalogizer calls are awaited synchronously, so the method
 * blocks until they finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;
using Dorleria.NetExam.Infrastructure.Extensions;
using Dorleria.NetExam.Shared;
using Dorleria.Utilities.Catalogizer.Data;
using Dorleria.Utilities.Catalogizer.SelfPropelled.Catalogizer.MultiDatabaseReadOnlyCatalogizer;
using ZLinq;

namespace Dorleria.NetExam.Infrastructure.Services.Impl
{
    public class QuestionCategoryService : IQuestionCategoryService
    {
        private readonly IRepository<QuestionCategory> _questionCategoryRepository;

        private readonly IRepository<Image> _imagesRepository;
        private readonly Lazy<IOfficialTicketsService> _officialTicketsService;
        private readonly ISelfPropelledMultiDatabaseReadOnlyCatalogizer _catalogizer;

        public QuestionCategoryService(
            IRepository<QuestionCategory> questionCategoryRepository, Toolkit.Patterns.IFactory<IOfficialTicketsService> officialTicketsService,
            IRepository<Image> imagesRepository,
            ISelfPropelledMultiDatabaseReadOnlyCatalogizer catalogizer)
        {
            _questionCategoryRepository = questionCategoryRepository;
            _imagesRepository = imagesRepository;
            _catalogizer = catalogizer;
            // The factory is only invoked on the first access to Value, so constructing this
            // service does not create the tickets service.
            _officialTicketsService = new Lazy<IOfficialTicketsService>(officialTicketsService.Create);
        }

        public List<QuestionCategory> GetSubjectList()
        {
            var subjectList = new List<QuestionCategory>();
            var testTypes = GetTestTypesIdList();

            // Official categories go in first and user categories are appended after them, so
            // callers see that order.
            subjectList.AddRange(GetOfficialQuestionCategories(testTypes));
            subjectList.AddRange(GetUserOwnedQuestionCategories());

            return subjectList;
        }

        private IOrderedQueryable<QuestionCategory> GetUserOwnedQuestionCategories()
        {
            // The query is returned unexecuted; it runs when AddRange enumerates it.
            return _questionCategoryRepository.SelectAllFromUserDatabase().OrderBy(item => item.Ordinal);
        }

        private IEnumerable<QuestionCategory> GetOfficialQuestionCategories(Guid[] testTypes)
        {
            // Without official content, only user categories are returned and the catalogizer is
            // never called.
            if (!CommonConfiguration.HasOfficialContent)
            {
                return Enumerable.Empty<QuestionCategory>();
            }

            // Deduplication is disabled, so each section's original theme data is kept as is.
            var sectionsTask = _catalogizer.GetAggregateSectionListWithAggregateThemesAsync(testTypes.ToList(), Dorleria.Utilities.Catalogizer.SelfPropelled.Models.EDeduplicationMode.DisableDeduplicationAndUseOriginalData);
            // Themes are flattened with their index within their section, a null Tests list counts
            // as empty, and the result is sorted by that index, so the first themes of all
            // sections come before the second ones. For sections A(a0, a1) and B(b0), the order is
            // a0, b0, a1, and the running number i becomes 0, 1, 2. Nulls are removed only after
            // numbering, so if b0 converts to null, a1 still gets 2.
            var themes = sectionsTask.GetAwaiter().GetResult().AsValueEnumerable()
                .SelectMany(section => (section.Tests ?? Enumerable.Empty<Dorleria.Utilities.Catalogizer.Data.Aggregate.AggregateTheme>()).Select((test, testIndex) => new { Test = test, Index = testIndex, SectionId = section.StableId }))
                .OrderBy(test => test.Index)
                .Select((test, i) => test.Test.ToQuestionCategory(test.SectionId, i))
                .Where(theme => theme != null)
                .ToList();
            return themes;
        }

        private Guid[] GetTestTypesIdList()
        {
            var testTypes = _officialTicketsService.Value.GetTestTypeList().Select(tt => tt.Id).ToArray();
            return testTypes;
        }
    }
}
