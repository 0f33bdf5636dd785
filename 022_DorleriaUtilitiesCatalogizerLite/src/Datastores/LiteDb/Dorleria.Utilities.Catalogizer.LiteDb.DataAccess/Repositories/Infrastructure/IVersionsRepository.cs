/*
 * Supplies the stored database version records as a read-only list, fetched asynchronously.
 */
using RalveVex.SharedDTO.Versioning;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dorleria.Utilities.Catalogizer.LiteDb.DataAccess.Repositories.Infrastructure
{
    public interface IVersionsRepository
    {
        Task<IReadOnlyList<DbVersionInfo>> GetVersionsListAsync();
    }
}
