/*
 * Holds one integer cache size for image bytes, fixed at construction. Default uses 200.
 */
namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Services.ImageProviderService
{
    public class ImageProviderOptions
    {
        public ImageProviderOptions(int cacheSize)
        {
            ImageBytesCacheSize = cacheSize;
        }

        public int ImageBytesCacheSize { get; }

        public static ImageProviderOptions Default { get; } = new ImageProviderOptions(200);
    }
}
