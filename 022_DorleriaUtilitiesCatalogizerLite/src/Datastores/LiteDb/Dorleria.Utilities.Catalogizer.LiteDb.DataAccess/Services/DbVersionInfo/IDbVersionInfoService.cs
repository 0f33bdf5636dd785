/*
 * Contract for getting the current database version number asynchronously.
 */
using System.Threading.Tasks;

namespace Dorleria.Utilities.Catalogizer.LiteDb.DataAccess.Services.DbVersionInfo
{
    public interface IDbVersionInfoService
    {
        Task<int> GetCurrentVersionAsync();
    }
}
