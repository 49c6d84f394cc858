/*
 * Reads and writes user security stamps through stored procedures, with the cache container in
 * front of database reads. Get serves a cached stamp when there is one and otherwise loads the
 * user row and caches its stamp. Update writes the database before the cache.
 */
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Auth.Data;
using Lorvomex.Detal.Server.Auth.Entities;
using System.Data;
using System.Data.SqlClient;

namespace Lorvomex.Detal.Server.Auth.SecurityStamp;

public class AppUserSecurityStampManager : IAppUserSecurityStampManager
{
    private readonly DapperRepository dapperRepository;
    private readonly IAppUserSecurityStampContainer appUserSecurityStampContainer;

    public AppUserSecurityStampManager(DapperRepository dapperRepository, IAppUserSecurityStampContainer appUserSecurityStampContainer)
    {
        this.dapperRepository = dapperRepository;
        this.appUserSecurityStampContainer = appUserSecurityStampContainer;
    }
    public async Task<string?> Get(int userId)
    {
        var cached = appUserSecurityStampContainer.Get(userId);
        // A blank cached value counts as a miss and falls through to the database.
        if (!string.IsNullOrWhiteSpace(cached))
            return cached;

        var user = await RetrieveUserPublicInfoById(userId);
        // Only non-blank stamps are cached, so a user with no stamp, or with no row, is queried
        // again on every call.
        if (!string.IsNullOrWhiteSpace(user?.SecurityStamp))
            appUserSecurityStampContainer.AddOrUpdate(userId, user.SecurityStamp);

        return user?.SecurityStamp;
    }

    public async Task Update(int userId, string securityStamp)
    {
        var parameters = new List<SqlParameter>()
            .AddParameter(new SqlParameter("@UserId", SqlDbType.Int) { Value = userId })
            .AddParameter(new SqlParameter("@SecurityStamp", SqlDbType.NVarChar) { Value = securityStamp }); ;
        // The cache is updated only after the procedure returns; if the procedure throws, the
        // cached stamp is left unchanged.
        await dapperRepository.ExecuteProcedureAsync("pos.ErpUsers_UpdateSecurityStamp", parameters);
        appUserSecurityStampContainer.AddOrUpdate(userId, securityStamp);
    }

    private async Task<UserDto> RetrieveUserPublicInfoById(int userId)
    {
        var parameters = new List<SqlParameter>()
            .AddParameter(new SqlParameter("@UserId", SqlDbType.Int) { Value = userId }); ;
        return await dapperRepository.RetrieveAsync<UserDto>(
            "pos.ErpUsers_RetrieveByUserId", 
            parameters);
    }
}
