/*
 * Turns an image-info id into image bytes in two steps. It resolves the id to an ImageInfo through
 * the catalogizer, caching the record in IMemoryCache under its Guid for ImageInfoCacheLifetime,
 * then asks the image provider for the file named for the requested size. The single-image path
 * uses GetOrCreateAsync. The list path checks the cache id by id, fetches all misses in one
 * catalogizer call, caches them, then loads the bytes concurrently. Logger and options may be
 * omitted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dorleria.Utilities.Catalogizer.Data;
using Dorleria.Utilities.Catalogizer.SelfPropelled.Catalogizer.MultiDatabaseReadOnlyCatalogizer;
using Dorleria.Utilities.Catalogizer.SelfPropelled.Services.ImageLoaderService;
using Dorleria.Utilities.Catalogizer.SelfPropelled.Services.ImageProviderService;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using ZLinq;

namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Services.ImageLoaderService
{
    public class ImageLoaderService : IImageLoaderService
    {
        private readonly IMemoryCache m_cache;
        private readonly IImageProviderService m_imageProviderService;
        private readonly ISelfPropelledMultiDatabaseReadOnlyCatalogizer m_catalogizer;
        private readonly ILogger m_logger;
        private readonly ImageLoaderOptions m_options;

        public ImageLoaderService(
            IMemoryCache cache,
            IImageProviderService imageProviderService,
            ISelfPropelledMultiDatabaseReadOnlyCatalogizer catalogizer,
            ILogger logger = null,
            ImageLoaderOptions options = null)
        {
            m_cache = cache;
            m_imageProviderService = imageProviderService;
            m_catalogizer = catalogizer;
            m_logger = logger;
            m_options = options ?? ImageLoaderOptions.Default;
        }

        public async Task<Image> LoadImageAsync(Guid sectionId, Guid? imageInfoId, EImageSize imageSize)
        {
            // A null id yields no Image at all. The list path instead returns an Image with null
            // Data for ids it cannot resolve.
            if (imageInfoId == null)
                return null;

            // On a hit none of the factory runs. On a miss it sets the expiry, registers an
            // eviction trace, and asks the catalogizer for the record.
            var imageInfo = await m_cache.GetOrCreateAsync(imageInfoId.Value, async entry =>
            {
                entry.AbsoluteExpirationRelativeToNow = m_options.ImageInfoCacheLifetime;
                entry.PostEvictionCallbacks.Add(new PostEvictionCallbackRegistration
                {
                    EvictionCallback = (item, _, reason, _) =>
                        m_logger?.LogTrace($"Evicted {item}: {reason}")
                });

                return await GetImageInfoAsync(sectionId, imageInfoId.Value);
            }).ConfigureAwait(false);

            // If the record is null, the private overload returns null, so the Image carries the
            // id with null Data.
            var data = await LoadImageAsync(sectionId, imageSize, imageInfo).ConfigureAwait(false);
            return new Image { Id = imageInfoId.Value, Data = data };
        }

        public async Task<List<Image>> LoadImageListAsync(
            Guid sectionId,
            List<Guid> imageInfoIds,
            EImageSize imageSize)
        {
            var imageInfoMap = new Dictionary<Guid, ImageInfo>();
            var missingIds = new List<Guid>();
            foreach (var id in imageInfoIds)
            {
                if (m_cache.TryGetValue(id, out ImageInfo cached))
                    imageInfoMap[id] = cached;
                else
                    missingIds.Add(id);
            }

            if (missingIds.Count > 0)
            {
                // One batch call covers every miss. Ids the catalogizer does not return stay
                // absent from the map and come back with null Data.
                var fetched = await GetImageInfoListAsync(sectionId, missingIds).ConfigureAwait(false);
                if (fetched != null)
                {
                    // OfType drops null entries. Records are keyed by their own Id, and that key
                    // must match the requested id for the lookup below to find them.
                    foreach (var info in fetched.AsValueEnumerable().OfType<ImageInfo>())
                    {
                        imageInfoMap[info.Id] = info;
                        // Cached with the same lifetime as the single path, but without the
                        // eviction log.
                        m_cache.Set(info.Id, info,
                            new MemoryCacheEntryOptions
                            {
                                AbsoluteExpirationRelativeToNow = m_options.ImageInfoCacheLifetime
                            });
                    }
                }
            }

            // Select is lazy, so the loads start when Task.WhenAll enumerates them and run
            // concurrently. Task.WhenAll keeps input order, so the result follows imageInfoIds,
            // and a repeated id appears twice. Example: ids [A, B] with A cached and B unknown
            // give [A with bytes, B with null Data].
            var tasks = imageInfoIds.Select(async id =>
            {
                if (!imageInfoMap.TryGetValue(id, out var imageInfo) || imageInfo == null)
                    return (Id: id, Data: (byte[])null);

                var data = await LoadImageAsync(sectionId, imageSize, imageInfo).ConfigureAwait(false);
                return (Id: id, Data: data);
            });

            var imageItems = await Task.WhenAll(tasks).ConfigureAwait(false);
            return imageItems.AsValueEnumerable()
                .Select(taskResult => new Image { Id = taskResult.Id, Data = taskResult.Data })
                .ToList();
        }

        private async Task<ImageInfo> GetImageInfoAsync(Guid sectionId, Guid imageInfoId)
        {
            return await m_catalogizer.GetImageInfoBySectionIdAsync(sectionId, imageInfoId).ConfigureAwait(false);
        }

        private async Task<List<ImageInfo>> GetImageInfoListAsync(
            Guid sectionId,
            List<Guid> imageInfoIdList)
        {
            return await m_catalogizer.GetImageInfoListBySectionIdAsync(sectionId, imageInfoIdList).ConfigureAwait(false);
        }

        private async Task<byte[]> LoadImageAsync(Guid sectionId, EImageSize imageSize, ImageInfo imageInfo)
        {
            // This check comes before the switch, so a missing record returns null even for an
            // unsupported size.
            if (imageInfo == null)
                return null;

            // Each size picks its own file name from the record. Any other enum value throws.
            return imageSize switch
            {
                EImageSize.Large => await m_imageProviderService.GetImageAsync(sectionId, imageInfo.LargeName)
                    .ConfigureAwait(false),
                EImageSize.Small => await m_imageProviderService.GetImageAsync(sectionId, imageInfo.SmallName)
                    .ConfigureAwait(false),
                EImageSize.Preview => await m_imageProviderService.GetImageAsync(sectionId, imageInfo.PreviewName)
                    .ConfigureAwait(false),
                _ => throw new ArgumentOutOfRangeException(nameof(imageSize), imageSize, null)
            };
        }
    }
}
