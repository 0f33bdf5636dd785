/*
 * Holds the repository proxies used by the aggregate-building half of this partial class. The
 * constructor stores them unchanged, and each method selects a concrete repository from a proxy
 * using a section stable id.
 */
using Dorleria.Utilities.Catalogizer.Data.Catalog;
using Dorleria.Utilities.Catalogizer.SelfPropelled.Repository;
using ZLinq;

namespace Dorleria.Utilities.Catalogizer.SelfPropelled.Catalogizer.MultiDatabaseReadOnlyCatalogizer;

/// <inheritdoc />
public abstract partial class SelfPropelledMultiDatabaseReadOnlyCatalogizerBase : ISelfPropelledMultiDatabaseReadOnlyCatalogizer
{
    /// <summary>
    /// Serves both sections and the nested theme sections found through their child groups.
    /// </summary>
    private readonly ICatalogRepositoryProxy<CatalogGroup> m_groupRepository;
    /// <summary>
    /// Holds the leaf groups, which are tickets or themes depending on the method.
    /// </summary>
    private readonly ICatalogRepositoryProxy<CatalogLeafGroup> m_leafGroupRepository;
    private readonly ICatalogRepositoryProxy<CatalogQuestion> m_questionRepository;
    private readonly ICatalogRepositoryProxy<CatalogImageInfo> m_imageInfoRepository;

    protected SelfPropelledMultiDatabaseReadOnlyCatalogizerBase(
        ICatalogRepositoryProxy<CatalogGroup> groupRepository,
        ICatalogRepositoryProxy<CatalogLeafGroup> leafGroupRepository,
        ICatalogRepositoryProxy<CatalogQuestion> questionRepository,
        ICatalogRepositoryProxy<CatalogImageInfo> imageInfoRepository
    )
    {
        m_groupRepository = groupRepository;
        m_leafGroupRepository = leafGroupRepository;
        m_questionRepository = questionRepository;
        m_imageInfoRepository = imageInfoRepository;
    }
}
