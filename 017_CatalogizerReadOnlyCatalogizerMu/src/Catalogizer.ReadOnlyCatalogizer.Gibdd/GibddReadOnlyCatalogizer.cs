using Dorleria.Catalogizer.Repositories;
using Dorleria.Utilities.Catalogizer.Data.Catalog;
using System;
using System.Threading.Tasks;

namespace Dorleria.Utilities.Catalogizer.GibddLikeProducts.Catalogizer.ReadOnlyCatalogizer.Gibdd
{
    /// <summary>
    /// Только для чтения каталогизатор ГИБДД, работающий через
    /// <see cref="Dorleria.Catalogizer.Repositories.ICatalogReadOnlyRepository{TItem}"/>.
    /// </summary>
    public class GibddReadOnlyCatalogizer : GibddReadOnlyCatalogizerBase
    {
        #region Constructor

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="groupRepository">Репозиторий групп каталога.</param>
        /// <param name="leafGroupRepository">Репозиторий листовых групп.</param>
        /// <param name="questionRepository">Репозиторий вопросов каталога.</param>
        /// <param name="imageInfoRepository">Репозиторий информации об изображениях.</param>
        /// <param name="rootGroupName">Имя корневой группы каталога.</param>
        public GibddReadOnlyCatalogizer(
            ICatalogReadOnlyRepository<CatalogGroup> groupRepository,
            ICatalogReadOnlyRepository<CatalogLeafGroup> leafGroupRepository,
            ICatalogReadOnlyRepository<CatalogQuestion> questionRepository,
            ICatalogReadOnlyRepository<CatalogImageInfo> imageInfoRepository,
            String rootGroupName)
            : base(
                groupRepository,
                leafGroupRepository,
                questionRepository,
                imageInfoRepository,
                ValidateRootGroupName(rootGroupName))
        {
        }

        #endregion

        #region Public interface

        /// <summary>
        /// Инициализирует кэш каталога из репозиториев.
        /// </summary>
        /// <returns>Задача инициализации.</returns>
        public Task InitializeAsync()
        {
            return InitializeCatalogAsync();
        }

        #endregion

        #region Private

        private static String ValidateRootGroupName(String rootGroupName)
        {
            if (String.IsNullOrWhiteSpace(rootGroupName))
            {
                throw new ArgumentException(
                    "Имя корневой группы каталога обязательно.",
                    nameof(rootGroupName));
            }

            return rootGroupName;
        }

        #endregion
    }
}
