/*
 * Image loader service contract that declares no members of its own.
 */
namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Services.ImageLoaderService
{
    public interface IImageLoaderService
    {
    }
}
