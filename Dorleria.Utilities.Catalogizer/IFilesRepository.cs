/*
 * Reads the bytes of a file given its section id and path.
 */
namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Repository
{
    public interface IFilesRepository
    {
        Task<byte[]> GetFileAsync(Guid sectionId, string path);
    }
}
