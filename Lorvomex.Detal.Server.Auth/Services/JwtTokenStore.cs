/*
 * Persists, replaces and deletes refresh tokens through the repository and stored procedures,
 * keyed by user id and session id. Saving looks up the row for the pair, overwrites every field
 * and writes it back, so a pair keeps a single token. Each public method logs failures and returns
 * false instead of throwing.
 */
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Auth.Entities;
using System.Data;
using System.Data.SqlClient;

namespace Lorvomex.Detal.Server.Auth.Services;

public class JwtTokenStore : IJwtTokenStore
{
    private readonly DapperRepository dapperRepository;
    private readonly ILogger<JwtTokenService> logger;

    public JwtTokenStore(DapperRepository dapperRepository, ILogger<JwtTokenService> logger)
    {
        this.dapperRepository = dapperRepository;
        this.logger = logger;
    }

    public async Task<bool> SaveRefreshTokenAsync(int userId, string token, Guid sid, DateTime expireDate, DateTime generateDate)
    {
        try
        {
            // When no row exists for the user and sid, a fresh entity is filled in and written
            // through the same insert-or-update call.
            var refreshToken = await RetrieveRefreshTokenAsync(userId, sid) ?? new RefreshToken();
            refreshToken.UserId = userId;
            refreshToken.Token = token;
            refreshToken.ExpireDateUtc = expireDate;
            refreshToken.GenerateDateUtc = generateDate;
            refreshToken.Sid = sid;
            await UpdateRefreshTokenAsync(refreshToken);
            return true;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Błąd podczas zapisu refresh token'a dla użytkownika {userId}", userId);
        }
        return false;
    }

    /// <summary>
    /// Passes both user id and sid, whereas the overload below passes only the user id to its
    /// delete procedure.
    /// </summary>
    public async Task<bool> RevokeRefreshTokenAsync(int userId, Guid sid)
    {
        try
        {
            var parameters = new List<SqlParameter>()
                .AddParameter(new SqlParameter("@UserId", SqlDbType.Int) { Value = userId })
                .AddParameter(new SqlParameter("@Sid", SqlDbType.UniqueIdentifier) { Value = sid });
            await dapperRepository.ExecuteProcedureAsync("pos.RefreshTokens_DeleteByUserIdAndSid", parameters);
            return true;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Błąd usunięcia aktualnego refresh token'a dla użytkownika {userId}", userId);
        }
        return false;
    }

    /// <summary>
    /// Returns false only when the procedure call throws; the exception is logged with the user id.
    /// </summary>
    public async Task<bool> RevokeRefreshTokenAsync(int userId)
    {
        try
        {
            var parameters = new List<SqlParameter>()
                .AddParameter(new SqlParameter("@UserId", SqlDbType.Int) { Value = userId });
            await dapperRepository.ExecuteProcedureAsync("pos.RefreshTokens_DeleteByUserId", parameters);
            return true;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Błąd usunięcia wszystkich refresh token'ów dla użytkownika {userId}", userId);
        }
        return false;
    }

    /// <summary>
    /// May yield null when no row matches; SaveRefreshTokenAsync relies on that to create a new
    /// entity.
    /// </summary>
    private async Task<RefreshToken> RetrieveRefreshTokenAsync(int userId, Guid sid)
    {
        var parameters = new List<SqlParameter>();
        parameters.Add(new SqlParameter("@UserId", SqlDbType.Int) { Value = userId });
        parameters.Add(new SqlParameter("@Sid", SqlDbType.UniqueIdentifier) { Value = sid });
        return await dapperRepository.RetrieveAsync<RefreshToken>("pos.RefreshTokens_RetrieveByUserIdAndSid", parameters);
    }

    /// <summary>
    /// Whether this inserts or updates is left to the repository's InsertOrUpdateAsync for the
    /// given entity.
    /// </summary>
    private async Task UpdateRefreshTokenAsync(RefreshToken token)
    {
        await dapperRepository.InsertOrUpdateAsync(token);
    }
}
