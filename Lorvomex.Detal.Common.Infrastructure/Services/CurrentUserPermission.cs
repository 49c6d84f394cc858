/*
 * Answers whether the current user holds a permission by reading the cached permission list on
 * each call. The first entry for that permission decides; a null list or no matching entry means
 * no access.
 */
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Common.Infrastructure.Services
{
    public class CurrentUserPermission : ICurrentUserPermission
    {
        private readonly ICacheService cacheService;

        public CurrentUserPermission(ICacheService cacheService)
        {
            this.cacheService = cacheService;
        }

        public async Task<bool> HasAccessAsync(Permission permission)
        {
            var perms = await cacheService.GetCurrentUserPermissions();

            return perms?.FirstOrDefault(x => x.Permission == permission)?.HasAccess ?? false;
        }
    }
}
