/*
 * Records, counts and removes user sessions through stored procedures, keyed by user id and
 * session id. Refreshing a session stamps it with the current UTC time as its last response. The
 * write methods log errors and return false rather than throw, while the count query lets
 * exceptions reach the caller.
 */
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Auth.Entities;
using System.Data;
using System.Data.SqlClient;

namespace Lorvomex.Detal.Server.Auth.Services;

public class UserSessionStore : IUserSessionStore
{
    private readonly DapperRepository dapperRepository;
    private readonly ILogger<UserSessionStore> logger;

    public UserSessionStore(DapperRepository dapperRepository, ILogger<UserSessionStore> logger)
    {
        this.dapperRepository = dapperRepository;
        this.logger = logger;
    }
    public async Task<bool> RefreshSessionAsync(int userId, Guid sid)
    {
        try
        {
            // LastRespondUtc is taken from the server clock at call time, never from the caller.
            await dapperRepository.ExecuteProcedureAsync<UserSession>(
                "pos.UserSessions_UpdateLastRespondUtc", new List<SqlParameter>()
                .AddParameter("UserId", SqlDbType.Int, userId)
                .AddParameter("Sid", SqlDbType.UniqueIdentifier, sid)
                .AddParameter("LastRespondUtc", SqlDbType.DateTime, DateTime.UtcNow));
            return true;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Błąd podczas zapisu sesji {session} użytkownika {userId}", sid, userId);
        }
        return false;
    }

    /// <summary>
    /// Passes null as the parameter list and has no try/catch, so a database error surfaces as a
    /// faulted task rather than a false or zero.
    /// </summary>
    public Task<int> RetrieveActiveSessionCountAsync()
        => dapperRepository.ExecuteProcedureAsync<int>("pos.UserSessions_CountElement", (IEnumerable<SqlParameter>)null);

    /// <summary>
    /// Targets one user and sid pair; a false result means the procedure threw and the error was
    /// logged.
    /// </summary>
    public async Task<bool> RemoveSessionAsync(int userId, Guid sid)
    {
        try
        {
            var parameters = new List<SqlParameter>()
                .AddParameter(new SqlParameter("@UserId", SqlDbType.Int) { Value = userId })
                .AddParameter(new SqlParameter("@Sid", SqlDbType.UniqueIdentifier) { Value = sid });
            await dapperRepository.ExecuteProcedureAsync("pos.UserSessions_DeleteByUserIdAndSid", parameters);
            return true;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Błąd usunięcia aktualnej sesji dla użytkownika {userId}", userId);
        }
        return false;
    }

    /// <summary>
    /// Passes only the user id, so the procedure receives no session filter.
    /// </summary>
    public async Task<bool> RemoveSessionAsync(int userId)
    {
        try
        {
            var parameters = new List<SqlParameter>()
                .AddParameter(new SqlParameter("@UserId", SqlDbType.Int) { Value = userId });
            await dapperRepository.ExecuteProcedureAsync("pos.UserSessions_DeleteByUserId", parameters);
            return true;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Błąd usunięcia wszystkich sesji dla użytkownika {userId}", userId);
        }
        return false;
    }
}
