/*
 * Serves image bytes from a file repository through an in-memory cache keyed by section id and
 * path, so concurrent callers for one image share a single load. Keys are evicted oldest-first
 * once their count exceeds the configured size, and a failed load is dropped so a later call
 * retries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dorleria.Utilities.Catalogizer.SelfPropelled.Repository;

namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Services.ImageProviderService
{
    public class ImageProviderService : IImageProviderService
    {
        private readonly IFilesRepository m_filesRepository;
        private readonly ImageProviderOptions m_options;
        /// <summary>
        /// Stores lazily started load tasks, so a pending load is shared rather than repeated.
        /// </summary>
        private readonly ConcurrentDictionary<string, Lazy<Task<byte[]>>> m_byteArrayCache;
        private readonly ConcurrentQueue<string> m_cacheOrder;

        public ImageProviderService(IFilesRepository filesRepository, ImageProviderOptions options = null)
        {
            m_filesRepository = filesRepository;
            m_options = options ?? ImageProviderOptions.Default;
            m_byteArrayCache = new ConcurrentDictionary<string, Lazy<Task<byte[]>>>();
            m_cacheOrder = new ConcurrentQueue<string>();
        }

        /// <summary>
        /// Thread-safe image retrieval that deduplicates concurrent requests
        /// </summary>
        public async Task<byte[]> GetImageAsync(Guid sectionId, string imagePath)
        {
            var cacheKey = $"{sectionId}|{imagePath}";
            var lazy = m_byteArrayCache.GetOrAdd(cacheKey, key =>
            {
                m_cacheOrder.Enqueue(key);
                // The new key is already queued, so it counts: with size 2 and A, B queued, adding
                // C makes the count 3, and A is removed.
                TrimCache();

                // ExecutionAndPublication starts the repository call at most once per Lazy, even
                // when threads read Value together.
                return new Lazy<Task<byte[]>>(
                    () => LoadImageInternalAsync(sectionId, imagePath),
                    LazyThreadSafetyMode.ExecutionAndPublication);
            });

            // On failure, removal matches both key and this Lazy, so a newer entry for the key
            // survives.
            try
            {
                return await lazy.Value.ConfigureAwait(false);
            }
            catch
            {
                ((ICollection<KeyValuePair<string, Lazy<Task<byte[]>>>>)m_byteArrayCache).Remove(
                    new KeyValuePair<string, Lazy<Task<byte[]>>>(cacheKey, lazy));
                throw;
            }
        }

        private void TrimCache()
        {
            while (m_cacheOrder.Count > m_options.ImageBytesCacheSize)
            {
                if (!m_cacheOrder.TryDequeue(out var oldestKey))
                    break;
                m_byteArrayCache.TryRemove(oldestKey, out _);
            }
        }

        private async Task<byte[]> LoadImageInternalAsync(Guid sectionId, string imagePath)
        {
            return await m_filesRepository.GetFileAsync(sectionId, imagePath).ConfigureAwait(false);
        }
    }
}
