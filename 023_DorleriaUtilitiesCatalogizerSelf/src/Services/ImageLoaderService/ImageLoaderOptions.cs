/*
 * Holds how long cached image-info records live. Default is twenty minutes, and the image loader
 * uses it when it is given no options.
 */
using System;

namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Services.ImageLoaderService
{
    public class ImageLoaderOptions
    {
        public ImageLoaderOptions(TimeSpan cacheLifeTime)
        {
            ImageInfoCacheLifetime = cacheLifeTime;
        }

        public TimeSpan ImageInfoCacheLifetime { get; }

        public static ImageLoaderOptions Default { get; } =
            new ImageLoaderOptions(TimeSpan.FromMinutes(20));
    }
}
