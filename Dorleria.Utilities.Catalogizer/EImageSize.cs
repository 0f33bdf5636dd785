/*
 * Three size variants of an image: large, small and preview.
 */
namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Services.ImageLoaderService
{
    public enum EImageSize
    {
        Large,
        Small,
        Preview
    }
}
