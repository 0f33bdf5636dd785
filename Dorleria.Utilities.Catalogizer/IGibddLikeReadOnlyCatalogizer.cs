/*
 * Read-only catalog queries for category packs, themes (all themes or one pack's), tickets,
 * questions and image info, with an optional search text on most lists.
 */
using Dorleria.Utilities.Catalogizer.Data;

namespace Dorleria.Utilities.Catalogizer.GibddLikeProducts.Catalogizer.ReadOnlyCatalogizer
{
    /// <summary>
    ///     Каталог ГИБДД-подобного продукта: категории, темы, билеты, вопросы, картинки.
    /// </summary>
    public interface IGibddLikeReadOnlyCatalogizer
    {
        Task<IReadOnlyList<CategoryPack>> GetCategoryPackListAsync();

        Task<IReadOnlyList<Theme>> GetThemesListAsync(string? search = null);

        /// <summary>
        /// Same as the overload above, limited to one category pack.
        /// </summary>
        Task<IReadOnlyList<Theme>> GetThemesListAsync(Guid categoryPackId, string? search = null);

        Task<IReadOnlyList<Ticket>> GetTicketListAsync(Guid categoryPackId, string? search = null);

        /// <summary>
        /// Questions are looked up by the test id together with the category pack that holds the
        /// test.
        /// </summary>
        Task<IReadOnlyList<Question>> GetQuestionsListByTestIdAsync(Guid testId, Guid categoryPackId);

        Task<IReadOnlyList<ImageInfo>> GetImagesInfoListAsync(string? search = null);

        /// <summary>
        /// The nullable return type lets this give null when no image matches the id.
        /// </summary>
        Task<ImageInfo?> GetImageInfoAsync(Guid id);
    }
}
