/*
 * Turns the official catalog's read-only catalogizer into answer-ready content: category packs,
 * tickets, questions as QuestionContract/TicketContract, and their image bytes. Public methods are
 * synchronous and block on the async catalog calls. Results are cached in several places: ticket
 * lists per pack, questions per source key, ticket names, image metadata, and at most 100 image
 * files. The cached loads are Lazy entries in concurrent dictionaries, so concurrent callers share
 * one load, and a failed load is removed so the next call retries. Question-to-ticket lookups only
 * answer for questions whose tickets have already passed through GetTicketContract, block
 * generation, FindTicketName or a source-key build.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dorleria.Utilities.Catalogizer.Data;
using Dorleria.Utilities.Catalogizer.GibddLikeProducts.Catalogizer.ReadOnlyCatalogizer;
using Dorleria.Utilities.Catalogizer.GibddLikeProducts.Catalogizer.ReadOnlyCatalogizer.MultiSource;
using Dorleria.Utilities.DataAccessKit.LiteDb;
using SharedNetExam;

namespace NetExam.DB
{
    /// <summary>
    /// Holds no per-request state; every cache below lives as long as the instance and is shared by
    /// all callers.
    /// </summary>
    public sealed class CatalogContentService
    {
        /// <summary>
        /// Pairs the cached bytes with their own node in the usage list, so a hit can move that
        /// node to the front without searching the list.
        /// </summary>
        private sealed class ImageBytesCacheEntry
        {
            public ImageBytesCacheEntry(byte[] bytes, LinkedListNode<string> usageNode)
            {
                Bytes = bytes;
                UsageNode = usageNode;
            }

            public byte[] Bytes { get; private set; }

            public LinkedListNode<string> UsageNode { get; private set; }
        }

        /// <summary>
        /// Counts file entries, not images: the key is image id plus file name, so one image can
        /// fill up to three slots (small, preview, large).
        /// </summary>
        private const int ImageBytesCacheCapacity = 100;

        private readonly OfficialCatalogService _officialCatalog;
        private readonly IGibddLikeReadOnlyCatalogizer _catalogizer;
        /// <summary>
        /// The whole image-info table is loaded once, on the first image lookup. If that load
        /// fails, the faulted task stays in the Lazy and later lookups use the per-id query
        /// instead.
        /// </summary>
        private readonly Lazy<Task<IReadOnlyDictionary<Guid, ImageInfo>>> _imageInfoById;
        private readonly Random _random = new Random();
        /// <summary>
        /// Maps a source key to a map of question id to question. It is built by scanning every
        /// pack of that source, and keys ignore case.
        /// </summary>
        private readonly ConcurrentDictionary<string, Lazy<Dictionary<Guid, Question>>> _questionsBySourceKey =
            new ConcurrentDictionary<string, Lazy<Dictionary<Guid, Question>>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Filled by CacheQuestionTicket. If a question appears in several loaded tickets, the
        /// ticket loaded last wins.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Guid> _questionTicketIds = new ConcurrentDictionary<Guid, Guid>();
        private readonly ConcurrentDictionary<Guid, string> _questionTicketNames = new ConcurrentDictionary<Guid, string>();
        /// <summary>
        /// Keys look like "normalizedSourceKey:ticketId", and a known ticket is stored under both
        /// its source key and the empty one.
        /// </summary>
        private readonly ConcurrentDictionary<string, Lazy<string>> _ticketNames =
            new ConcurrentDictionary<string, Lazy<string>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds only the unsearched ticket list for each pack; searched lists are never cached.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Lazy<IReadOnlyList<Ticket>>> _ticketsByCategoryPackId =
            new ConcurrentDictionary<Guid, Lazy<IReadOnlyList<Ticket>>>();
        private readonly ConcurrentDictionary<Guid, ImageInfo> _imageInfoCache = new ConcurrentDictionary<Guid, ImageInfo>();
        /// <summary>
        /// One lock guards both the dictionary and the usage list, so they always hold the same
        /// keys.
        /// </summary>
        private readonly object _imageBytesCacheSync = new object();
        private readonly Dictionary<string, ImageBytesCacheEntry> _imageBytesCache =
            new Dictionary<string, ImageBytesCacheEntry>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Ordered from most recently used (first) to least recently used (last). Eviction takes
        /// from the tail.
        /// </summary>
        private readonly LinkedList<string> _imageBytesCacheUsage = new LinkedList<string>();

        public CatalogContentService(OfficialCatalogService officialCatalog)
        {
            if (officialCatalog == null) throw new ArgumentNullException("officialCatalog");

            _officialCatalog = officialCatalog;
            // The catalogizer is read once; multi-source calls later cast this same instance.
            _catalogizer = officialCatalog.Catalogizer;
            // Only wraps the loader; nothing is fetched until the first image-info lookup misses
            // the per-id cache.
            _imageInfoById = new Lazy<Task<IReadOnlyDictionary<Guid, ImageInfo>>>(LoadImageInfoByIdAsync);
        }

        public IReadOnlyList<CategoryPack> GetCategoryPacks()
        {
            // Not cached, so every caller of this method, including the name lookups below, issues
            // a fresh catalog query.
            return RunSync(() => _catalogizer.GetCategoryPackListAsync());
        }

        public CategoryPack GetCategoryPack(Guid categoryPackId)
        {
            // First throws InvalidOperationException when no pack has the id.
            return GetCategoryPacks().First(categoryPack => categoryPack.Id == categoryPackId);
        }

        /// <summary>
        /// Tries three passes in order: exact id, then equal normalized name, then a normalized
        /// name that contains or is contained in an expected one. Within a pass, the first pack in
        /// catalog order wins.
        /// </summary>
        public CategoryPack GetCategoryPack(Guid categoryPackId, IEnumerable<string> categoryPackNames)
        {
            var categoryPacks = GetCategoryPacks();
            var exactMatch = categoryPacks.FirstOrDefault(pack => pack.Id == categoryPackId);
            if (exactMatch != null)
                return exactMatch;

            var normalizedPacks = categoryPacks
                .Select(pack => new { Pack = pack, Name = NormalizeCategoryPackName(pack.Name) })
                .ToList();
            // Null names act as an empty list. Names that normalize to empty are dropped, so a
            // blank expected name cannot match a pack whose own name normalizes to empty.
            var expectedNames = new HashSet<string>((categoryPackNames ?? Enumerable.Empty<string>())
                .Select(NormalizeCategoryPackName)
                .Where(name => !string.IsNullOrEmpty(name)));

            CategoryPack namedMatch = normalizedPacks
                .Where(pack => expectedNames.Contains(pack.Name))
                .Select(pack => pack.Pack)
                .FirstOrDefault();
            if (namedMatch != null)
                return namedMatch;

            // For example, expected "catab" matches a pack named "Cat AB 2", which normalizes to
            // "catab2", because one contains the other.
            CategoryPack compatibleMatch = normalizedPacks
                .Where(pack => expectedNames.Any(expectedName => IsCompatibleCategoryPackName(pack.Name, expectedName)))
                .Select(pack => pack.Pack)
                .FirstOrDefault();
            if (compatibleMatch != null)
                return compatibleMatch;

            // Reports the names as the caller passed them, before normalization.
            throw new InvalidOperationException(string.Format(
                "Catalog category pack was not found. Expected id: {0}. Expected names: {1}.",
                categoryPackId,
                string.Join(", ", categoryPackNames ?? Enumerable.Empty<string>())));
        }

        public IReadOnlyList<Ticket> GetTickets(Guid categoryPackId, string search = null)
        {
            // A search query always goes to the catalog and never touches or fills the per-pack
            // cache.
            if (search != null)
            {
                return RunSync(() => _catalogizer.GetTicketListAsync(categoryPackId, search));
            }

            // GetOrAdd may run the factory twice under a race, but only one Lazy is kept, so the
            // catalog is queried once per pack. ToArray keeps a fixed snapshot.
            var lazyTickets = _ticketsByCategoryPackId.GetOrAdd(
                categoryPackId,
                id => new Lazy<IReadOnlyList<Ticket>>(() =>
                    RunSync(() => _catalogizer.GetTicketListAsync(id, null)).ToArray()));

            try
            {
                return lazyTickets.Value;
            }
            catch
            {
                Lazy<IReadOnlyList<Ticket>> removed;
                _ticketsByCategoryPackId.TryRemove(categoryPackId, out removed);
                throw;
            }
        }

        public Ticket GetTicket(Guid categoryPackId, Guid ticketId)
        {
            // Looks only in the cached full list of the pack. First throws when the ticket is not
            // in it.
            return GetTickets(categoryPackId).First(ticket => ticket.Id == ticketId);
        }

        public IReadOnlyList<Question> GetQuestions(Guid testId, Guid categoryPackId)
        {
            // Not cached; each call queries the catalog for the ticket's questions.
            return RunSync(() => _catalogizer.GetQuestionsListByTestIdAsync(testId, categoryPackId));
        }

        public IReadOnlyList<QuestionContract> GetQuestionContracts(Guid testId, Guid categoryPackId)
        {
            // The numbering and image loading come from CreateQuestionContracts.
            return new ReadOnlyCollection<QuestionContract>(CreateQuestionContracts(GetQuestions(testId, categoryPackId)));
        }

        public QuestionContract GetQuestionContract(Guid testId, Guid categoryPackId, Guid questionId)
        {
            // Builds every contract of the ticket, images included, and then picks one. First
            // throws when the id is absent.
            return GetQuestionContracts(testId, categoryPackId).First(question => question.ID == questionId);
        }

        public QuestionContract TryGetQuestionContract(Guid questionId, string sourceKey)
        {
            // The key is required because questions are looked up only within one catalog source.
            if (string.IsNullOrWhiteSpace(sourceKey)) throw new ArgumentException("Catalog source key is required.", "sourceKey");

            var questions = GetQuestionsBySourceKey(sourceKey);
            Question question;
            // Returns null when the source has no such question, and also when building that
            // source failed earlier. In the second case the exception still propagates.
            if (!questions.TryGetValue(questionId, out question)) return null;

            // Zero-based numbering is decided across every question of the source, not just this
            // question's ticket. If any ordinal is 0, a question with ordinal 4 becomes number 5.
            var hasZeroBasedOrdinals = questions.Values.Any(catalogQuestion => catalogQuestion.Ordinal == 0);
            return CreateQuestionContract(question, GetQuestionNumber(question, hasZeroBasedOrdinals));
        }

        /// <summary>
        /// Returns null until some ticket containing the question has been loaded through one of
        /// the caching paths.
        /// </summary>
        public string TryGetQuestionTicketName(Guid questionId)
        {
            string ticketName;
            return _questionTicketNames.TryGetValue(questionId, out ticketName) ? ticketName : null;
        }

        public Guid? TryGetQuestionTicketId(Guid questionId)
        {
            Guid ticketId;
            return _questionTicketIds.TryGetValue(questionId, out ticketId) ? ticketId : (Guid?)null;
        }

        public string TryGetTicketName(Guid ticketId, string sourceKey)
        {
            // An empty id returns null at once and adds nothing to the cache.
            if (ticketId == Guid.Empty) return null;

            // A blank source key turns into the ":id" key. FindTicketName then searches packs of
            // every source.
            var cacheKey = CreateTicketNameCacheKey(ticketId, sourceKey);
            // A null result from FindTicketName is cached like a name, until CacheTicketName
            // replaces the entry for that key.
            var lazyName = _ticketNames
                .GetOrAdd(cacheKey, key => new Lazy<string>(() => FindTicketName(ticketId, sourceKey)));

            try
            {
                return lazyName.Value;
            }
            catch
            {
                Lazy<string> removed;
                _ticketNames.TryRemove(cacheKey, out removed);
                throw;
            }
        }

        public IReadOnlyList<TicketContract> GetTicketContracts(Guid categoryPackId, string search = null)
        {
            // Runs one question query per ticket, one after another. Each GetTicketContract also
            // records which ticket its questions belong to.
            return new ReadOnlyCollection<TicketContract>(GetTickets(categoryPackId, search)
                .Select(ticket => GetTicketContract(categoryPackId, ticket.Id))
                .ToList());
        }

        public TicketContract GetTicketContract(Guid categoryPackId, Guid ticketId)
        {
            // GetTicket looks in the unsearched list, so a ticket must belong to the pack's full
            // list.
            var ticket = GetTicket(categoryPackId, ticketId);
            var questions = GetQuestions(ticket.Id, categoryPackId);
            // Records which ticket owns each question before the contract is built, so
            // TryGetQuestionTicketId and TryGetQuestionTicketName can answer afterwards.
            CacheQuestionTicket(questions, ticket, GetSourceKeyByCategoryPackId(categoryPackId));

            return CreateTicketContract(questions);
        }

        /// <summary>
        /// The chosen ticket id is appended to the caller's list through ref, so repeated calls
        /// with the same list never pick a ticket twice.
        /// </summary>
        public TicketContract GenerateTicketContract(Guid categoryPackId, ref IList<Guid> ticketsExclude)
        {
            var ticket = GetRandomTicket(categoryPackId, ref ticketsExclude);
            return GetTicketContract(categoryPackId, ticket.Id);
        }

        /// <summary>
        /// Draws four distinct random tickets. Ticket i supplies block i of five questions, so the
        /// result holds 20 questions numbered 1 to 20.
        /// </summary>
        public TicketContract GenerateTicketContractByBlocks(Guid categoryPackId, ref IList<Guid> ticketsExclude)
        {
            var tickets = new Ticket[4];
            for (int i = 0; i < tickets.Length; i++)
            {
                tickets[i] = GetRandomTicket(categoryPackId, ref ticketsExclude);
            }

            // The async builder runs on the thread pool while this thread blocks, so its awaits do
            // not need the caller's synchronization context.
            return Task.Run(() => CreateTicketContractByBlocksAsync(tickets, categoryPackId)).GetAwaiter().GetResult();
        }

        private async Task<TicketContract> CreateTicketContractByBlocksAsync(IReadOnlyList<Ticket> tickets, Guid categoryPackId)
        {
            // Fetches the four question lists at once. WhenAll returns them in the same order as
            // the tickets.
            var ticketQuestions = await Task.WhenAll(tickets.Select(ticket => _catalogizer.GetQuestionsListByTestIdAsync(ticket.Id, categoryPackId)).ToArray()).ConfigureAwait(false);
            var sourceKey = GetSourceKeyByCategoryPackId(categoryPackId);
            var contractTasks = new List<Task<QuestionContract>>();
            for (int i = 0; i < tickets.Count; i++)
            {
                int blockNum = i + 1;
                // Blocks 1, 2, 3 and 4 start at numbers 1, 6, 11 and 16.
                int startOrdinal = GetBlockStartNumber(blockNum);
                // Sorting by ordinal makes the positional fallback in GetQuestionsBlock take the
                // right questions.
                var orderedQuestions = ticketQuestions[i].OrderBy(question => question.Ordinal).ToList();
                CacheQuestionTicket(orderedQuestions, tickets[i], sourceKey);

                // The end number is start plus four, so each block asks for exactly five
                // questions.
                var block = GetQuestionsBlock(orderedQuestions, startOrdinal, startOrdinal + 4, blockNum);
                for (int j = 0; j < block.Count; j++)
                {
                    // Numbers come from the block position, not the catalog ordinal. The contracts
                    // are built concurrently, and WhenAll keeps the order they were added.
                    contractTasks.Add(CreateQuestionContractAsync(block[j], startOrdinal + j));
                }
            }

            var questionContracts = await Task.WhenAll(contractTasks).ConfigureAwait(false);
            return new TicketContract
            {
                Questions = new ObservableCollection<QuestionContract>(questionContracts)
            };
        }

        public Ticket GetRandomTicket(Guid categoryPackId, ref IList<Guid> ticketsExclude)
        {
            // A null list is replaced by a new one, and the caller sees that new list through ref.
            if (ticketsExclude == null) ticketsExclude = new List<Guid>();

            var excludedTicketIds = new HashSet<Guid>(ticketsExclude);
            var availableTickets = GetTickets(categoryPackId)
                .Where(ticket => !excludedTicketIds.Contains(ticket.Id))
                .ToList();

            // Thrown once every ticket of the pack is in the excluded list.
            if (availableTickets.Count == 0) throw new InvalidOperationException("No available catalog tickets were found for the requested category.");

            // Next(n) returns 0 to n-1, so every available ticket has an equal chance.
            var selectedTicket = availableTickets[_random.Next(availableTickets.Count)];
            ticketsExclude.Add(selectedTicket.Id);
            return selectedTicket;
        }

        public QuestionContract CreateQuestionContract(Question question)
        {
            if (question == null) throw new ArgumentNullException("question");
            // This public overload always adds one to the ordinal, unlike GetQuestionNumber, which
            // adds one only when the set contains a zero ordinal.
            return CreateQuestionContract(question, question.Ordinal + 1);
        }

        private QuestionContract CreateQuestionContract(Question question, int questionNumber)
        {
            // On this synchronous path, metadata and both image files are loaded one after
            // another.
            var contract = CreateQuestionContractWithoutImages(question, questionNumber);
            ApplyQuestionImages(contract, question);
            return contract;
        }

        private async Task<QuestionContract> CreateQuestionContractAsync(Question question, int questionNumber)
        {
            var questionContract = CreateQuestionContractWithoutImages(question, questionNumber);
            await ApplyQuestionImagesAsync(questionContract, question).ConfigureAwait(false);
            return questionContract;
        }

        private static QuestionContract CreateQuestionContractWithoutImages(Question question, int questionNumber)
        {
            if (question == null) throw new ArgumentNullException("question");

            var contract = new QuestionContract
            {
                ID = question.Id,
                QuestionText = question.Text,
                Comments = question.Comment,
                Num = questionNumber
            };

            // Answers are added in ordinal order. Num keeps the raw answer ordinal without
            // renumbering, and a null text becomes an empty string.
            foreach (var catalogAnswer in question.AnswersList.OrderBy(a => a.Ordinal))
            {
                contract.Answers.Add(new AnswerContract
                {
                    QuestionID = question.Id,
                    Num = catalogAnswer.Ordinal,
                    IsCurrect = catalogAnswer.IsCorrect,
                    AnswerText = (catalogAnswer.Text ?? string.Empty).Trim()
                });
            }

            return contract;
        }

        public TicketContract CreateTicketContract(IEnumerable<Question> questions)
        {
            if (questions == null) throw new ArgumentNullException("questions");

            // The questions are numbered and given images by CreateQuestionContracts.
            return new TicketContract
            {
                Questions = new ObservableCollection<QuestionContract>(CreateQuestionContracts(questions))
            };
        }

        public ILiteDatabaseProvider GetDatabaseProviderByImageId(Guid imageId)
        {
            return _officialCatalog.GetDatabaseProviderByImageId(imageId);
        }

        private Dictionary<Guid, Question> GetQuestionsBySourceKey(string sourceKey)
        {
            // Uses the same Lazy-and-remove-on-failure pattern as GetTickets, so a failed build is
            // retried on the next call.
            var lazyQuestions = _questionsBySourceKey
                .GetOrAdd(sourceKey, key => new Lazy<Dictionary<Guid, Question>>(() => BuildQuestionsBySourceKey(key)));

            try
            {
                return lazyQuestions.Value;
            }
            catch
            {
                Lazy<Dictionary<Guid, Question>> removed;
                _questionsBySourceKey.TryRemove(sourceKey, out removed);
                throw;
            }
        }

        private Dictionary<Guid, Question> BuildQuestionsBySourceKey(string sourceKey)
        {
            var result = new Dictionary<Guid, Question>();
            // Requires the catalogizer to implement the multi-source interface; otherwise this
            // cast throws InvalidCastException.
            var multiSourceCatalogizer = (IMultiSourceReadOnlyCatalogizer)_catalogizer;

            foreach (var categoryPack in GetCategoryPacks())
            {
                var categorySourceKey = multiSourceCatalogizer.GetSourceKeyByCategoryId(categoryPack.Id);
                if (!string.Equals(categorySourceKey, sourceKey, StringComparison.OrdinalIgnoreCase)) continue;

                // As a side effect, this walk fills the question-to-ticket maps and ticket names
                // for every ticket of the source.
                foreach (var ticket in GetTickets(categoryPack.Id))
                {
                    var questions = GetQuestions(ticket.Id, categoryPack.Id);
                    CacheQuestionTicket(questions, ticket, categorySourceKey);
                    foreach (var question in questions)
                    {
                        // A question shared by several tickets keeps its first copy here, while
                        // the ticket maps keep the last ticket.
                        if (!result.ContainsKey(question.Id)) result.Add(question.Id, question);
                    }
                }
            }

            return result;
        }

        private void ApplyQuestionImages(QuestionContract questionContract, Question question)
        {
            // With no image id, Image and BigImage are left as they were.
            if (!question.ImageInfoId.HasValue) return;

            var imageInfo = TryGetImageInfo(question.ImageInfoId.Value);
            if (imageInfo == null) return;

            // The thumbnail prefers small, then preview, then large. The big image prefers large,
            // then small, then preview. Each is null if no file could be read.
            questionContract.Image = GetImageBytes(imageInfo.Id, imageInfo.SmallName, imageInfo.PreviewName, imageInfo.LargeName);
            questionContract.BigImage = GetImageBytes(imageInfo.Id, imageInfo.LargeName, imageInfo.SmallName, imageInfo.PreviewName);
        }

        private async Task ApplyQuestionImagesAsync(QuestionContract questionContract, Question question)
        {
            if (!question.ImageInfoId.HasValue) return;

            var imageInfo = await TryGetImageInfoAsync(question.ImageInfoId.Value).ConfigureAwait(false);
            if (imageInfo == null) return;

            // Both fallback chains run concurrently. WhenAll returns results in argument order, so
            // images[0] is the thumbnail.
            var thumbnailTask = GetImageBytesAsync(imageInfo.Id, imageInfo.SmallName, imageInfo.PreviewName, imageInfo.LargeName);
            var fullImageTask = GetImageBytesAsync(imageInfo.Id, imageInfo.LargeName, imageInfo.SmallName, imageInfo.PreviewName);

            var images = await Task.WhenAll(thumbnailTask, fullImageTask).ConfigureAwait(false);
            questionContract.Image = images[0];
            questionContract.BigImage = images[1];
        }

        private ImageInfo TryGetImageInfo(Guid imageInfoId)
        {
            return RunSync(() => TryGetImageInfoAsync(imageInfoId));
        }

        private async Task<ImageInfo> TryGetImageInfoAsync(Guid imageInfoId)
        {
            ImageInfo cachedImageInfo;
            // A per-id hit skips both the preload and the catalog query.
            if (_imageInfoCache.TryGetValue(imageInfoId, out cachedImageInfo))
            {
                return cachedImageInfo;
            }

            try
            {
                ImageInfo preloadedImageInfo;
                // The first caller to get here starts the full table load; later callers await the
                // same task.
                if ((await _imageInfoById.Value.ConfigureAwait(false)).TryGetValue(imageInfoId, out preloadedImageInfo))
                {
                    _imageInfoCache.TryAdd(imageInfoId, preloadedImageInfo);
                    return preloadedImageInfo;
                }
            }
            catch
            {
            }

            try
            {
                var imageInfo = await _catalogizer.GetImageInfoAsync(imageInfoId).ConfigureAwait(false);
                // Null results are not cached, so a missing image is queried again on every later
                // lookup.
                if (imageInfo != null) _imageInfoCache.TryAdd(imageInfoId, imageInfo);
                return imageInfo;
            }
            catch
            {
                // A failed query is treated as "no image", so building the contract goes on
                // without pictures.
                return null;
            }
        }

        private async Task<IReadOnlyDictionary<Guid, ImageInfo>> LoadImageInfoByIdAsync()
        {
            var imagesInfo = await _catalogizer.GetImagesInfoListAsync(null).ConfigureAwait(false);
            var result = new Dictionary<Guid, ImageInfo>();
            foreach (var imageInfo in imagesInfo)
            {
                // Null entries are skipped. For duplicate ids the table keeps the last one, while
                // TryAdd keeps whichever reached the per-id cache first.
                if (imageInfo == null) continue;

                result[imageInfo.Id] = imageInfo;
                _imageInfoCache.TryAdd(imageInfo.Id, imageInfo);
            }

            return result;
        }

        private byte[] GetImageBytes(Guid imageInfoId, params string[] fileNames)
        {
            // Blank names are skipped. The first name whose file reads successfully wins, and null
            // means none could be read.
            foreach (var fileName in fileNames.Where(name => !string.IsNullOrWhiteSpace(name)))
            {
                var result = TryReadImageBytes(imageInfoId, fileName);
                if (result != null) return result;
            }

            return null;
        }

        private async Task<byte[]> GetImageBytesAsync(Guid imageInfoId, params string[] fileNames)
        {
            foreach (var fileName in fileNames.Where(name => !string.IsNullOrWhiteSpace(name)))
            {
                var result = await TryReadImageBytesAsync(imageInfoId, fileName).ConfigureAwait(false);
                if (result != null) return result;
            }

            return null;
        }

        private byte[] TryReadImageBytes(Guid imageInfoId, string fileName)
        {
            // Flow: cache lookup, existence check, download into memory, then cache. A missing
            // file returns null and is not cached, so it is checked again next time.
            var cacheKey = GetImageBytesCacheKey(imageInfoId, fileName);

            byte[] cachedBytes;
            if (TryGetCachedImageBytes(cacheKey, out cachedBytes)) return cachedBytes;

            try
            {
                var provider = GetDatabaseProviderByImageId(imageInfoId);
                var fileStorage = provider.GetDatabase().FileStorage;
                if (!RunSync(() => fileStorage.ExistsAsync(fileName))) return null;

                using (var stream = new MemoryStream())
                {
                    // Each storage call blocks through RunSync, so this path makes two blocking
                    // round trips per uncached file.
                    RunSync(() => fileStorage.DownloadAsync(fileName, stream));
                    var bytes = stream.ToArray();
                    // If another thread cached the same key during the download, that earlier
                    // array is returned and this one is dropped.
                    return CacheImageBytes(cacheKey, bytes);
                }
            }
            catch
            {
                return null;
            }
        }

        private async Task<byte[]> TryReadImageBytesAsync(Guid imageInfoId, string fileName)
        {
            var cacheKey = GetImageBytesCacheKey(imageInfoId, fileName);

            byte[] cachedBytes;
            if (TryGetCachedImageBytes(cacheKey, out cachedBytes)) return cachedBytes;

            try
            {
                var provider = GetDatabaseProviderByImageId(imageInfoId);
                var fileStorage = provider.GetDatabase().FileStorage;
                if (!await fileStorage.ExistsAsync(fileName).ConfigureAwait(false)) return null;

                using (var stream = new MemoryStream())
                {
                    await fileStorage.DownloadAsync(fileName, stream).ConfigureAwait(false);
                    var bytes = stream.ToArray();
                    return CacheImageBytes(cacheKey, bytes);
                }
            }
            catch
            {
                return null;
            }
        }

        private static string GetImageBytesCacheKey(Guid imageInfoId, string fileName)
        {
            // "N" prints the guid as 32 hex digits without hyphens. The cache dictionary compares
            // keys ignoring case, so file-name case does not split entries.
            return imageInfoId.ToString("N") + "|" + fileName;
        }

        private bool TryGetCachedImageBytes(string cacheKey, out byte[] bytes)
        {
            lock (_imageBytesCacheSync)
            {
                ImageBytesCacheEntry entry;
                if (!_imageBytesCache.TryGetValue(cacheKey, out entry))
                {
                    bytes = null;
                    return false;
                }

                // Moving the node to the head marks it most recently used, which keeps it away
                // from eviction.
                _imageBytesCacheUsage.Remove(entry.UsageNode);
                _imageBytesCacheUsage.AddFirst(entry.UsageNode);
                bytes = entry.Bytes;
                return true;
            }
        }

        private byte[] CacheImageBytes(string cacheKey, byte[] bytes)
        {
            lock (_imageBytesCacheSync)
            {
                ImageBytesCacheEntry existingEntry;
                // Two readers can miss on the same key and both download it; the second keeps the
                // first one's entry so the dictionary and list never hold duplicates.
                if (_imageBytesCache.TryGetValue(cacheKey, out existingEntry))
                {
                    _imageBytesCacheUsage.Remove(existingEntry.UsageNode);
                    _imageBytesCacheUsage.AddFirst(existingEntry.UsageNode);
                    return existingEntry.Bytes;
                }

                // Evicts from the tail until there is room. With 100 entries already present,
                // exactly one is removed before the new key is added.
                while (_imageBytesCache.Count >= ImageBytesCacheCapacity)
                {
                    var leastUsedNode = _imageBytesCacheUsage.Last;
                    // Breaks only if the list is empty while the dictionary is not, so the loop
                    // cannot spin.
                    if (leastUsedNode == null) break;

                    _imageBytesCacheUsage.RemoveLast();
                    _imageBytesCache.Remove(leastUsedNode.Value);
                }

                var usageNode = _imageBytesCacheUsage.AddFirst(cacheKey);
                _imageBytesCache.Add(cacheKey, new ImageBytesCacheEntry(bytes, usageNode));
                return bytes;
            }
        }

        private void AddQuestionsBlock(ObservableCollection<QuestionContract> result, IEnumerable<Question> questions, int blockNum)
        {
            // Block numbers are checked before the null check, so an out-of-range block throws
            // ArgumentOutOfRangeException even when questions is null.
            int startNum = GetBlockStartNumber(blockNum);
            int endNum = startNum + 4;

            if (questions == null) throw new ArgumentNullException("questions");

            var block = GetQuestionsBlock(questions.OrderBy(question => question.Ordinal).ToList(), startNum, endNum, blockNum);
            for (int i = 0; i < block.Count; i++)
            {
                // Builds contracts synchronously, one at a time. They are numbered by position,
                // for example 6 to 10 for block 2.
                result.Add(CreateQuestionContract(block[i], startNum + i));
            }
        }

        private void AddQuestionsBlockFromTicket(ObservableCollection<QuestionContract> result, Ticket ticket, Guid categoryPackId, int blockNum)
        {
            if (ticket == null) throw new ArgumentNullException("ticket");

            var questions = GetQuestions(ticket.Id, categoryPackId);
            // Records ownership before adding, so question-to-ticket lookups work for the
            // questions added here.
            CacheQuestionTicket(questions, ticket, GetSourceKeyByCategoryPackId(categoryPackId));
            AddQuestionsBlock(result, questions, blockNum);
        }

        private void CacheQuestionTicket(IEnumerable<Question> questions, Ticket ticket, string sourceKey)
        {
            // Null questions or a null ticket make this a no-op, and null question entries are
            // skipped below.
            if (questions == null || ticket == null) return;

            CacheTicketName(ticket, sourceKey);

            foreach (var question in questions)
            {
                if (question == null) continue;

                // Plain assignment overwrites, so a question seen in a later ticket moves to that
                // ticket.
                _questionTicketIds[question.Id] = ticket.Id;
                _questionTicketNames[question.Id] = ticket.Name;
            }
        }

        private void CacheTicketName(Ticket ticket, string sourceKey)
        {
            if (ticket == null) return;

            // One shared Lazy holds the known name, so TryGetTicketName returns it without
            // searching any packs.
            var ticketName = new Lazy<string>(() => ticket.Name);
            // The empty-source key lets callers that pass no source key hit the same entry.
            _ticketNames[CreateTicketNameCacheKey(ticket.Id, null)] = ticketName;
            _ticketNames[CreateTicketNameCacheKey(ticket.Id, sourceKey)] = ticketName;
        }

        /// <summary>
        /// Walks packs of the matching source using their cached ticket lists. The first pack
        /// containing the ticket wins, and null means no pack has it.
        /// </summary>
        private string FindTicketName(Guid ticketId, string sourceKey)
        {
            foreach (var categoryPack in GetCategoryPacks())
            {
                if (!IsSourceKeyMatch(categoryPack.Id, sourceKey)) continue;

                var ticket = GetTickets(categoryPack.Id).FirstOrDefault(t => t.Id == ticketId);
                if (ticket != null)
                {
                    CacheTicketName(ticket, sourceKey);
                    return ticket.Name;
                }
            }

            return null;
        }

        private bool IsSourceKeyMatch(Guid categoryPackId, string sourceKey)
        {
            // A blank source key matches every pack, which turns the search into a walk over the
            // whole catalog.
            if (string.IsNullOrWhiteSpace(sourceKey)) return true;

            return string.Equals(
                GetSourceKeyByCategoryPackId(categoryPackId),
                sourceKey,
                StringComparison.OrdinalIgnoreCase);
        }

        private string GetSourceKeyByCategoryPackId(Guid categoryPackId)
        {
            return ((IMultiSourceReadOnlyCatalogizer)_catalogizer).GetSourceKeyByCategoryId(categoryPackId);
        }

        private static string CreateTicketNameCacheKey(Guid ticketId, string sourceKey)
        {
            // For example, source " Main " with a ticket id gives "main:" followed by the id in
            // default guid format.
            return string.Format("{0}:{1}", NormalizeSourceKey(sourceKey), ticketId);
        }

        private static string NormalizeSourceKey(string sourceKey)
        {
            // Trimming and lowercasing make keys that differ only in case or surrounding spaces
            // share one cache entry.
            return string.IsNullOrWhiteSpace(sourceKey) ? string.Empty : sourceKey.Trim().ToLowerInvariant();
        }

        private List<QuestionContract> CreateQuestionContracts(IEnumerable<Question> questions)
        {
            if (questions == null) throw new ArgumentNullException("questions");

            return Task.Run(() => CreateQuestionContractsAsync(questions)).GetAwaiter().GetResult();
        }

        private async Task<List<QuestionContract>> CreateQuestionContractsAsync(IEnumerable<Question> questions)
        {
            // Sorting first means the final list is in ordinal order, because WhenAll keeps the
            // array order.
            var orderedQuestions = questions.OrderBy(question => question.Ordinal).ToList();
            // If any ordinal is 0, ordinals 0 to 19 become numbers 1 to 20; otherwise ordinals 1
            // to 20 are used as they are.
            bool hasZeroBasedOrdinals = orderedQuestions.Any(question => question.Ordinal == 0);

            return (await Task.WhenAll(orderedQuestions
                .Select(question => CreateQuestionContractAsync(question, GetQuestionNumber(question, hasZeroBasedOrdinals)))
                .ToArray()).ConfigureAwait(false)).ToList();
        }

        private static int GetBlockStartNumber(int blockNum)
        {
            // Only blocks 1 to 4 exist; this matches the four tickets drawn for a block-based
            // contract.
            if (blockNum < 1 || blockNum > 4) throw new ArgumentOutOfRangeException("blockNum");

            // Five questions per block: 1 gives 1, 2 gives 6, 3 gives 11, and 4 gives 16.
            return ((blockNum - 1) * 5) + 1;
        }

        private static int GetQuestionNumber(Question question, bool hasZeroBasedOrdinals)
        {
            return hasZeroBasedOrdinals ? question.Ordinal + 1 : question.Ordinal;
        }

        private static IReadOnlyList<Question> GetQuestionsBlock(IReadOnlyList<Question> questions, int startNum, int endNum, int blockNum)
        {
            // Picks a block in three tries: by ordinal range, then by list position, then the
            // whole list if it holds exactly one block. With start 6 and end 10 the size is 5.
            int blockSize = endNum - startNum + 1;
            // If the ticket contains ordinal 0, the range shifts down by one, so block 2 looks for
            // ordinals 5 to 9 instead of 6 to 10.
            int blockZeroOffset = questions.Any(question => question.Ordinal == 0) ? 1 : 0;
            int startOrdinal = startNum - blockZeroOffset;
            int endOrdinal = endNum - blockZeroOffset;

            var block = questions
                .Where(question => question.Ordinal >= startOrdinal && question.Ordinal <= endOrdinal)
                .OrderBy(question => question.Ordinal)
                .ToList();

            if (block.Count == blockSize) return block;

            // The positional fallback takes list items at indexes (block - 1) * size onwards, for
            // example indexes 5 to 9 for block 2. It assumes the list is sorted.
            block = questions.Skip((blockNum - 1) * blockSize).Take(blockSize).ToList();
            if (block.Count == blockSize) return block;

            // A ticket that holds exactly five questions supplies them as whichever block was
            // asked for.
            if (questions.Count == blockSize) return questions;

            // The message lists the actual ordinals so a ticket whose numbering fits none of the
            // strategies can be identified.
            throw new InvalidOperationException(string.Format(
                "Catalog ticket does not contain enough questions for block {0}. Expected numbers {1}-{2}, actual ordinals: {3}.",
                blockNum,
                startNum,
                endNum,
                string.Join(", ", questions.Select(question => question.Ordinal))));
        }

        private static string NormalizeCategoryPackName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return string.Empty;

            // Lowercases, folds ё into е, and keeps only letters and digits. For example, "Cat. A,
            // B" becomes "catab".
            return new string(name
                .ToLowerInvariant()
                .Replace('ё', 'е')
                .Where(char.IsLetterOrDigit)
                .ToArray());
        }

        private static bool IsCompatibleCategoryPackName(string actualName, string expectedName)
        {
            if (string.IsNullOrEmpty(actualName) || string.IsNullOrEmpty(expectedName)) return false;
            // Both normalized names need at least four characters; shorter names would match
            // inside too many other names.
            if (actualName.Length < 4 || expectedName.Length < 4) return false;

            // Containment is checked both ways, so "catab" and "catabc" are compatible whichever
            // one is expected.
            return actualName.Contains(expectedName) || expectedName.Contains(actualName);
        }

        private static T RunSync<T>(Func<Task<T>> taskFactory)
        {
            // Runs the factory on the thread pool and blocks for the result. GetResult rethrows
            // the task's own exception rather than wrapping it in AggregateException.
            return Task.Run(taskFactory).GetAwaiter().GetResult();
        }
    }
}
