using System;

namespace Dorleria.Utilities.Catalogizer.GibddLikeProducts.Catalogizer.ReadOnlyCatalogizer.MultiSource
{
    /// <summary>
    /// Описывает один источник данных для объединенного только для чтения каталогизатора.
    /// </summary>
    public sealed class CatalogSource
    {
        /// <summary>
        /// Создает описание источника.
        /// </summary>
        /// <param name="key">Стабильный ключ источника.</param>
        /// <param name="catalogizer">Только для чтения каталогизатор выбранного источника.</param>
        public CatalogSource(
            String key,
            IGibddLikeReadOnlyCatalogizer catalogizer)
        {
            if (String.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("Ключ источника не может быть пустым.", nameof(key));
            }

            Key = key;
            Catalogizer = catalogizer ?? throw new ArgumentNullException(nameof(catalogizer));
        }

        /// <summary>
        /// Получает стабильный ключ источника.
        /// </summary>
        public String Key { get; }

        /// <summary>
        /// Получает только для чтения каталогизатор выбранного источника.
        /// </summary>
        public IGibddLikeReadOnlyCatalogizer Catalogizer { get; }
    }
}
