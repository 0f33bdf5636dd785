/*
 * Merges several read-only catalogizers into one and sends each request to the source that owns
 * the given category or image id. InitializeAsync must run first: it loads every source's
 * categories and images in parallel, records which source owns each id, and publishes a routing
 * index with the merged, sorted lists. Calls that take an id look up the owning source in that
 * index and pass the call to it unchanged. Calls without an id either return cached merged lists
 * or query every source and merge the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorleria.Utilities.Catalogizer.Data;

namespace Dorleria.Utilities.Catalogizer.GibddLikeProducts.Catalogizer.ReadOnlyCatalogizer.MultiSource
{
    /// <summary>
    /// Объединяет несколько только для чтения каталогизаторов и маршрутизирует запросы по идентификаторам.
    /// </summary>
    public sealed class MultiSourceCatalogizer : IMultiSourceReadOnlyCatalogizer, IGibddLikeReadOnlyCatalogizer
    {
        #region readonly, private

        /// <summary>
        /// Validated in the constructor as non-empty with unique keys. Its order sets the order of
        /// snapshots and per-source results before they are sorted.
        /// </summary>
        private readonly IReadOnlyList<CatalogSource> m_sources;
        /// <summary>
        /// Lets only one initialization run at a time, so two concurrent InitializeAsync calls do
        /// not build indexes side by side.
        /// </summary>
        private readonly SemaphoreSlim m_initializeSemaphore = new SemaphoreSlim(
            1,
            1);

        /// <summary>
        /// Null until the first InitializeAsync succeeds. It is replaced as a whole by one
        /// reference assignment, so readers see either the old index or the new one, never a
        /// half-built one.
        /// </summary>
        private CatalogRoutingIndex m_routingIndex;

        #endregion

        #region Constructor

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="sources">Источники данных каталога.</param>
        public MultiSourceCatalogizer(
            IEnumerable<CatalogSource> sources)
        {
            // Checked before ToArray, which would throw on null anyway but with a less specific
            // exception.
            if (sources == null)
            {
                throw new ArgumentNullException(nameof(sources));
            }

            // Enumerates the input once, so a lazy sequence is not read again by the checks below.
            CatalogSource[] sourceArray = sources.ToArray();

            if (sourceArray.Length == 0)
            {
                throw new ArgumentException(
                    "Необходимо указать хотя бы один источник.",
                    nameof(sources));
            }

            // Keys are compared ordinally, so "a" and "A" are different keys. For keys "a", "b",
            // "a" this gives ["a"], and the message lists each duplicated key once.
            String[] duplicatedSourceKeyArray = sourceArray
                .GroupBy(
                    source => source.Key,
                    StringComparer.Ordinal)
                .Where(group => group.Count() > 1)
                .Select(group => group.Key)
                .ToArray();

            if (duplicatedSourceKeyArray.Length > 0)
            {
                throw new ArgumentException(
                    "Ключи источников должны быть уникальны: " +
                    String.Join(", ", duplicatedSourceKeyArray) +
                    ".",
                    nameof(sources));
            }

            m_sources = sourceArray;
        }

        #endregion

        #region Public interface

        /// <inheritdoc/>
        public async Task InitializeAsync()
        {
            await m_initializeSemaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                // Loads every source at the same time; if any load fails, WhenAll rethrows and the
                // current index stays unchanged.
                SourceSnapshot[] snapshotArray = await Task.WhenAll(
                    m_sources.Select(LoadSourceSnapshotAsync)
                ).ConfigureAwait(false);

                Dictionary<Guid, CatalogSource> categorySourceMap =
                    new Dictionary<Guid, CatalogSource>();

                Dictionary<Guid, CatalogSource> imageSourceMap =
                    new Dictionary<Guid, CatalogSource>();

                // Builds both ownership maps before publishing anything. A category or image id
                // found in two sources throws here, so a conflicting catalog never becomes
                // visible.
                foreach (SourceSnapshot snapshot in snapshotArray)
                {
                    foreach (CategoryPack category in snapshot.Categories)
                    {
                        AddOwnerOrThrow(
                            categorySourceMap,
                            category.Id,
                            snapshot.Source,
                            "категории");
                    }

                    foreach (ImageInfo image in snapshot.Images)
                    {
                        AddOwnerOrThrow(
                            imageSourceMap,
                            image.Id,
                            snapshot.Source,
                            "изображения");
                    }
                }

                // Categories are sorted by name using ordinal comparison, and Id breaks ties, so
                // the order stays the same whatever order the sources finish loading in.
                IReadOnlyList<CategoryPack> categoryArray = snapshotArray
                    .SelectMany(snapshot => snapshot.Categories)
                    .OrderBy(category => category.Name, StringComparer.Ordinal)
                    .ThenBy(category => category.Id)
                    .ToArray();

                // Uses the same ordering as the search path of GetImagesInfoListAsync, so cached
                // and searched image lists are sorted alike.
                IReadOnlyList<ImageInfo> sortedImageArray = SortImages(
                    snapshotArray.SelectMany(
                        snapshot => snapshot.Images));

                m_routingIndex = new CatalogRoutingIndex(
                    categoryArray,
                    sortedImageArray,
                    categorySourceMap,
                    imageSourceMap);
            }
            finally
            {
                // Released in finally so that a failed load or an id collision does not leave
                // later InitializeAsync calls waiting forever.
                m_initializeSemaphore.Release();
            }
        }

        /// <inheritdoc/>
        public Task<IReadOnlyList<CategoryPack>> GetCategoryPackListAsync()
        {
            // Throws at once if the catalogizer is not initialized; otherwise returns the cached
            // merged list without calling any source.
            CatalogRoutingIndex routingIndex = GetRoutingIndex();

            return Task.FromResult<IReadOnlyList<CategoryPack>>(
                routingIndex.Categories);
        }

        /// <inheritdoc/>
        public async Task<IReadOnlyList<Theme>> GetThemesListAsync(
            String search = null)
        {
            // The result is not used; the call only makes this method fail before initialization,
            // like the others. Themes are always read live from every source.
            GetRoutingIndex();

            IReadOnlyList<Theme>[] themeArrayBySource = await Task.WhenAll(
                m_sources.Select(source => source.Catalogizer.GetThemesListAsync(search))
            ).ConfigureAwait(false);

            // Sorts by name, then StableId, then Id, so themes with the same name from different
            // sources have a fixed order.
            return themeArrayBySource
                .SelectMany(themes => themes)
                .OrderBy(theme => theme.Name, StringComparer.Ordinal)
                .ThenBy(theme => theme.StableId)
                .ThenBy(theme => theme.Id)
                .ToArray();
        }

        /// <inheritdoc/>
        public Task<IReadOnlyList<Theme>> GetThemesListAsync(
            Guid categoryPackId,
            String search = null)
        {
            // An unknown id throws KeyNotFoundException right away, as the call itself fails
            // rather than as a faulted task, and no source is called.
            CatalogSource source =
                GetSourceByCategoryId(categoryPackId);

            return source.Catalogizer.GetThemesListAsync(
                categoryPackId,
                search);
        }

        /// <inheritdoc/>
        public Task<IReadOnlyList<Ticket>> GetTicketListAsync(
            Guid categoryPackId,
            String search = null)
        {
            CatalogSource source =
                GetSourceByCategoryId(categoryPackId);

            return source.Catalogizer.GetTicketListAsync(
                categoryPackId,
                search);
        }

        /// <inheritdoc/>
        public Task<IReadOnlyList<Question>> GetQuestionsListByTestIdAsync(
            Guid testId,
            Guid categoryPackId)
        {
            CatalogSource source =
                GetSourceByCategoryId(categoryPackId);

            return source.Catalogizer.GetQuestionsListByTestIdAsync(
                testId,
                categoryPackId);
        }

        /// <inheritdoc/>
        public async Task<IReadOnlyList<ImageInfo>> GetImagesInfoListAsync(
            String search = null)
        {
            CatalogRoutingIndex routingIndex =
                GetRoutingIndex();

            // A null or empty search returns the cached list built at initialization. Any other
            // text, including whitespace only, is sent live to every source.
            if (String.IsNullOrEmpty(search))
            {
                return routingIndex.Images;
            }

            IReadOnlyList<ImageInfo>[] imageArrayBySource =
                await Task.WhenAll(
                    m_sources.Select(source => source.Catalogizer.GetImagesInfoListAsync(search))
                ).ConfigureAwait(false);

            return SortImages(
                imageArrayBySource.SelectMany(images => images));
        }

        /// <inheritdoc/>
        public Task<ImageInfo> GetImageInfoAsync(Guid id)
        {
            // The id must be one seen at initialization; images added to a source later are not
            // routed until InitializeAsync runs again.
            CatalogSource source = GetSourceByImageId(id);

            return source.Catalogizer.GetImageInfoAsync(id);
        }

        /// <summary>
        /// Получает ключ источника, которому принадлежит категория.
        /// </summary>
        /// <param name="categoryId">Идентификатор категории.</param>
        /// <returns>Ключ источника.</returns>
        public String GetSourceKeyByCategoryId(Guid categoryId)
        {
            return GetSourceByCategoryId(categoryId).Key;
        }

        /// <summary>
        /// Получает ключ источника, которому принадлежит изображение.
        /// </summary>
        /// <param name="imageId">Идентификатор изображения.</param>
        /// <returns>Ключ источника.</returns>
        public String GetSourceKeyByImageId(Guid imageId)
        {
            return GetSourceByImageId(imageId).Key;
        }

        #endregion

        #region Private

        private async Task<SourceSnapshot> LoadSourceSnapshotAsync(
            CatalogSource source)
        {
            // Both requests start before either is awaited, so categories and images load at the
            // same time. The later awaits only read results that are already complete.
            Task<IReadOnlyList<CategoryPack>> categoriesTask = source.Catalogizer.GetCategoryPackListAsync();
            Task<IReadOnlyList<ImageInfo>> imagesTask = source.Catalogizer.GetImagesInfoListAsync(null);

            await Task.WhenAll(categoriesTask, imagesTask).ConfigureAwait(false);

            return new SourceSnapshot(
                source,
                await categoriesTask.ConfigureAwait(false),
                await imagesTask.ConfigureAwait(false));
        }

        private static void AddOwnerOrThrow(
            IDictionary<Guid, CatalogSource> ownerMap,
            Guid id,
            CatalogSource source,
            String entityName)
        {
            // The first source to claim an id is kept. A second claim throws with both source
            // keys, for example the keys of sources "x" and "y" for the same category id.
            if (!ownerMap.TryGetValue(id, out CatalogSource existingSource))
            {
                ownerMap.Add(id, source);
                return;
            }

            throw new InvalidOperationException(
                $"Коллизия идентификатора {entityName} {id} в источниках " +
                $"«{existingSource.Key}» и «{source.Key}».");
        }

        /// <summary>
        /// Newest ChangingDate first, then StableId and Id ascending. For two images with the same
        /// date, the one with the smaller StableId comes first.
        /// </summary>
        private static IReadOnlyList<ImageInfo> SortImages(
            IEnumerable<ImageInfo> images)
        {
            return images
                .OrderByDescending(image => image.ChangingDate)
                .ThenBy(image => image.StableId)
                .ThenBy(image => image.Id)
                .ToArray();
        }

        private CatalogSource GetSourceByCategoryId(Guid categoryId)
        {
            if (!GetRoutingIndex().CategorySourceMap.TryGetValue(
                categoryId,
                out CatalogSource source))
            {
                throw new KeyNotFoundException(
                    $"Не найден источник категории {categoryId}.");
            }

            return source;
        }

        private CatalogSource GetSourceByImageId(Guid imageId)
        {
            if (!GetRoutingIndex().ImageSourceMap.TryGetValue(
                imageId,
                out CatalogSource source))
            {
                throw new KeyNotFoundException(
                    $"Не найден источник изображения {imageId}.");
            }

            return source;
        }

        /// <summary>
        /// Reads the field once, so each caller works with one consistent index even if a new
        /// initialization replaces it.
        /// </summary>
        private CatalogRoutingIndex GetRoutingIndex()
        {
            return m_routingIndex ??
                throw new InvalidOperationException(
                    "Композитный каталогизатор не инициализирован. " +
                    "Вызовите InitializeAsync().");
        }

        /// <summary>
        /// Keeps one source's loaded categories and images together with the source they came from,
        /// so ownership can be recorded after all loads finish.
        /// </summary>
        private sealed class SourceSnapshot
        {
            public SourceSnapshot(
                CatalogSource source,
                IReadOnlyList<CategoryPack> categories,
                IReadOnlyList<ImageInfo> images)
            {
                Source = source;
                Categories = categories;
                Images = images;
            }

            public CatalogSource Source { get; }

            public IReadOnlyList<CategoryPack> Categories { get; }

            public IReadOnlyList<ImageInfo> Images { get; }
        }

        /// <summary>
        /// Holds everything produced by one initialization: the sorted category and image lists and
        /// the id-to-source maps used for routing. It is never changed after it is built.
        /// </summary>
        private sealed class CatalogRoutingIndex
        {
            public CatalogRoutingIndex(
                IReadOnlyList<CategoryPack> categories,
                IReadOnlyList<ImageInfo> images,
                IReadOnlyDictionary<Guid, CatalogSource> categorySourceMap,
                IReadOnlyDictionary<Guid, CatalogSource> imageSourceMap)
            {
                Categories = categories;
                Images = images;
                CategorySourceMap = categorySourceMap;
                ImageSourceMap = imageSourceMap;
            }

            public IReadOnlyList<CategoryPack> Categories { get; }

            public IReadOnlyList<ImageInfo> Images { get; }

            public IReadOnlyDictionary<Guid, CatalogSource> CategorySourceMap { get; }

            public IReadOnlyDictionary<Guid, CatalogSource> ImageSourceMap { get; }
        }

        #endregion
    }
}
