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
