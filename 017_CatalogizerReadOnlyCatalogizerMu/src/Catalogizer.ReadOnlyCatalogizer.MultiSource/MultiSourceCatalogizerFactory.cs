using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dorleria.Utilities.Catalogizer.GibddLikeProducts.Catalogizer.ReadOnlyCatalogizer.MultiSource
{
    /// <summary>
    /// Создает и инициализирует объединенные только для чтения каталогизаторы.
    /// </summary>
    public static class MultiSourceCatalogizerFactory
    {
        /// <summary>
        /// Создает объединенный каталогизатор без загрузки кэша.
        /// </summary>
        /// <param name="sources">Источники данных каталога.</param>
        /// <returns>Новый объединенный только для чтения каталогизатор.</returns>
        public static MultiSourceCatalogizer Create(
            IEnumerable<CatalogSource> sources)
        {
            return new MultiSourceCatalogizer(sources);
        }

        /// <summary>
        /// Создает объединенный каталогизатор и сразу инициализирует его кэш.
        /// </summary>
        /// <param name="sources">Источники данных каталога.</param>
        /// <returns>Инициализированный объединенный только для чтения каталогизатор.</returns>
        public static async Task<MultiSourceCatalogizer> CreateInitializedAsync(
            IEnumerable<CatalogSource> sources)
        {
            MultiSourceCatalogizer catalogizer = Create(sources);

            await catalogizer.InitializeAsync().ConfigureAwait(false);

            return catalogizer;
        }
    }
}
