using Dorleria.Utilities.Catalogizer.Data;
using Dorleria.Utilities.Catalogizer.GibddLikeProducts.Catalogizer.ReadOnlyCatalogizer;

namespace Dorleria.Utilities.Catalogizer.GibddLikeProducts.Catalogizer.ReadOnlyCatalogizer
{
    /// <summary>
    ///     Каталог ГИБДД-подобного продукта: категории, темы, билеты, вопросы, картинки.
    /// </summary>
    public interface IGibddLikeReadOnlyCatalogizer
    {
        Task<IReadOnlyList<CategoryPack>> GetCategoryPackListAsync();

        Task<IReadOnlyList<Theme>> GetThemesListAsync(string? search = null);

        Task<IReadOnlyList<Theme>> GetThemesListAsync(Guid categoryPackId, string? search = null);

        Task<IReadOnlyList<Ticket>> GetTicketListAsync(Guid categoryPackId, string? search = null);

        Task<IReadOnlyList<Question>> GetQuestionsListByTestIdAsync(Guid testId, Guid categoryPackId);

        Task<IReadOnlyList<ImageInfo>> GetImagesInfoListAsync(string? search = null);

        Task<ImageInfo?> GetImageInfoAsync(Guid id);
    }
}

namespace Dorleria.Utilities.Catalogizer.GibddLikeProducts.Catalogizer.ReadOnlyCatalogizer.MultiSource
{
    public interface IMultiSourceReadOnlyCatalogizer
    {
        /// <summary>
        ///     Загружает категории и картинки всех источников и строит их маршрутизацию.
        /// </summary>
        Task InitializeAsync();

        string GetSourceKeyByCategoryId(Guid categoryId);

        string GetSourceKeyByImageId(Guid imageId);
    }
}

namespace Dorleria.Utilities.Catalogizer.GibddLikeProducts.Catalogizer
{
    public interface IGibddLikeCatalogizer : IGibddLikeReadOnlyCatalogizer
    {
    }
}

namespace Dorleria.Utilities.Catalogizer.Dopog.Catalogizer
{
    public interface IDopogReadOnlyCatalogizer
    {
    }
}
