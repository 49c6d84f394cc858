/*
 * Cache contract that returns lookup lists and workstation settings asynchronously as read-only
 * collections, with a synchronous ClearCache.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lorvomex.Detal.Common.Application.Interfaces
{
    public interface ICacheService
    {
        /// <summary>
        /// Models.CacheEntities and Server.Shared.CacheEntities are partial names resolved by
        /// searching outward through the enclosing namespaces; a same-named namespace added nearer
        /// this one would change what they bind to.
        /// </summary>
        Task<IReadOnlyList<Models.CacheEntities.ProductGroup>> GetProductGroups();
        Task<IReadOnlyList<Models.CacheEntities.ProductKind>> GetProductKinds();
        Task<IReadOnlyList<Server.Shared.CacheEntities.VatRate>> GetVatRates();
        Task<IReadOnlyList<Models.CacheEntities.UnitOfMeasure>> GetUnitsOfMeasure();
        Task<IReadOnlyList<Models.CacheEntities.AppUserPermission>> GetCurrentUserPermissions();
        Task<Server.Shared.CacheEntities.WorkstationSettings> GetWorkstationSettings();
        void ClearCache();
    }
}
