/*
 * Gives ASP.NET Core Identity a read-only user store backed by stored procedures run through
 * DapperRepository. FindByIdAsync and FindByNameAsync run a lookup procedure and map the UserDto
 * row onto a new AppUserIdentity. A row with no AppId is treated the same as no row. The getters
 * and the two setters only read or write fields on the AppUserIdentity passed in, and nothing is
 * written back to the database. Create, update, delete, claims, user-name changes and
 * HasPasswordAsync throw NotSupportedException.
 */
using System.Data.SqlClient;
using System.Security.Claims;
using Microsoft.AspNetCore.Identity;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Auth.Abstractions;
using Lorvomex.Detal.Server.Auth.Data;

namespace Lorvomex.Detal.Server.Auth.Services
{
    public class AppUserStore : IUserStore<AppUserIdentity>, IUserPasswordStore<AppUserIdentity>
    {
        /// <summary>
        /// The shared data-access entry point; every lookup goes through its RetrieveAsync with a
        /// procedure name and a parameter list.
        /// </summary>
        private readonly DapperRepository dapperRepository;
        private bool _disposed;

        public AppUserStore(DapperRepository dapperRepository)
        {
            this.dapperRepository = dapperRepository;
        }

        public async Task<AppUserIdentity?> FindByIdAsync(string userId, CancellationToken cancellationToken)
        {
            var parameters = new List<SqlParameter>
            {
                new("@UserId", userId)
            };

            UserDto? user = await dapperRepository.RetrieveAsync<UserDto>("pos.ErpUsers_RetrieveByUserId", parameters);

            // Returning null makes Identity treat the user as not found. This covers a missing row
            // and also a row whose AppId is null.
            if (user is null || !user.AppId.HasValue)
            {
                return null;
            }

            // Null first name, last name or security stamp become empty strings, which keeps the
            // claim values added by the claims factory non-null.
            return new AppUserIdentity
            {
                Id = user.UserId,
                Name = user.UserName,
                FirstName = user.FirstName ?? string.Empty,
                LastName = user.LastName ?? string.Empty,
                NormalizedUserName = user.UserName.ToUpperInvariant(),
                PasswordHash = user.PasswordHash,
                CardNumberHash = user.CardNumberHash,
                IsActive = user.IsActive,
                IsAvailable = user.IsAvailable,
                SecurityStamp = user.SecurityStamp ?? string.Empty,
                Guid = user.UserGuid
            };
        }

        public async Task<AppUserIdentity?> FindByNameAsync(string normalizedUserName, CancellationToken cancellationToken)
        {
            var parameters = new List<SqlParameter>
            {
                new("@UserName", normalizedUserName)
            };

            UserDto? user = await dapperRepository.RetrieveAsync<UserDto>("pos.ErpUsers_RetrieveByUserName", parameters);

            if (user is null || !user.AppId.HasValue)
            {
                return null;
            }

            return new AppUserIdentity
            {
                Id = user.UserId,
                Name = user.UserName,
                FirstName = user.FirstName ?? string.Empty,
                LastName = user.LastName ?? string.Empty,
                NormalizedUserName = user.UserName.ToUpperInvariant(),
                PasswordHash = user.PasswordHash,
                CardNumberHash = user.CardNumberHash,
                IsActive = user.IsActive,
                IsAvailable = user.IsAvailable,
                SecurityStamp = user.SecurityStamp ?? string.Empty,
                Guid = user.UserGuid
            };
        }

        /// <summary>
        /// Each getter checks for cancellation first, then rejects a null user, then reads one
        /// field with no database call.
        /// </summary>
        public Task<string?> GetPasswordHashAsync(AppUserIdentity user, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (user is null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            return Task.FromResult(user.PasswordHash);
        }

        public Task<string> GetUserIdAsync(AppUserIdentity user, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (user is null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            // The id is turned back into text for Identity; FindByIdAsync later receives this same
            // string.
            return Task.FromResult(user.Id.ToString());
        }

        public Task<string> GetUserNameAsync(AppUserIdentity user, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (user is null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            return Task.FromResult(user.Name);
        }

        public Task<string?> GetNormalizedUserNameAsync(AppUserIdentity user, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (user is null)
            {
                throw new ArgumentNullException(nameof(user));
            }
            return Task.FromResult(user.NormalizedUserName);
        }

        /// <summary>
        /// Changes only the AppUserIdentity in memory; because UpdateAsync throws, the new value is
        /// never persisted by this store.
        /// </summary>
        public Task SetNormalizedUserNameAsync(AppUserIdentity user, string? normalizedName,
                                               CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (user is null)
            {
                throw new ArgumentNullException(nameof(user));
            }
            // A null name is rejected here, even though the signature allows null.
            if (normalizedName is null)
            {
                throw new ArgumentNullException(nameof(normalizedName));
            }

            user.NormalizedUserName = normalizedName;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Like the other setter, this only sets the field on the instance and rejects a null hash.
        /// </summary>
        public Task SetPasswordHashAsync(AppUserIdentity user, string? passwordHash, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (user is null)
            {
                throw new ArgumentNullException(nameof(user));
            }
            if (passwordHash is null)
            {
                throw new ArgumentNullException(nameof(passwordHash));
            }

            user.PasswordHash = passwordHash;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Identity calls that reach any of these members fail with NotSupportedException.
        /// </summary>
        public Task SetUserNameAsync(AppUserIdentity user, string? userName, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public Task<bool> HasPasswordAsync(AppUserIdentity user, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public Task<IdentityResult> CreateAsync(AppUserIdentity user, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public Task<IdentityResult> DeleteAsync(AppUserIdentity user, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public Task<IdentityResult> UpdateAsync(AppUserIdentity user, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public Task<IList<Claim>> GetClaimsAsync(AppUserIdentity user, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The finalizer and Dispose() both go to Dispose(bool). Dispose() also suppresses
        /// finalization, so the work runs at most once through that path.
        /// </summary>
        ~AppUserStore()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The first call sets _disposed, and any later call returns at once. The disposing
        /// argument does not change what happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
        }
    }
}
