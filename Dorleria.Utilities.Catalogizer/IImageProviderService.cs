/*
 * Gets an image's bytes given its section id and image path.
 */
namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Services.ImageProviderService
{
    public interface IImageProviderService
    {
        Task<byte[]> GetImageAsync(Guid sectionId, string imagePath);
    }
}
