/*
 * Per-workstation settings cache contract, keyed by workstation id, to read, refresh or clear one
 * entry.
 */
using Lorvomex.Detal.Server.Shared.CacheEntities;
using System.Threading.Tasks;

namespace Lorvomex.Detal.Server.Infrastructure.Cache
{
    public interface IWorkstationCache
    {
        void ClearSettings(int workstationId);

        Task<WorkstationSettings> GetSettings(int workstationId);
        Task RefreshSettings(int workstationId);
    }
}
