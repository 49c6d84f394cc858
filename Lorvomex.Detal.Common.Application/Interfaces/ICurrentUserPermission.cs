/*
 * Contract with one asynchronous check of whether the current user holds a given Permission;
 * callers await the bool result.
 */
using System.Threading.Tasks;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.CacheEntities;

namespace Lorvomex.Detal.Common.Application.Interfaces
{
    public interface ICurrentUserPermission
    {
        Task<bool> HasAccessAsync(Permission permission);
    }
}
