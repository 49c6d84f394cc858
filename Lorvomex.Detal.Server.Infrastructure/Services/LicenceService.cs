/*
 * Reads, checks and updates the application licence. The key comes from writable options, the
 * company tax number comes from the current company data row, and a static licence library checks
 * both. The licence and its validity result are cached separately, and Update clears both after
 * saving a new key. Validate and ReadLicence both set the library's static properties before
 * querying it, so each call overwrites what the previous one set.
 */
using Awesome.Net.WritableOptions;
using Dapper;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Lorvomex.Detal.DataAccess.Abstractions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Infrastructure.Abstractions;
using Lorvomex.Detal.Server.Infrastructure.Exceptions;
using System;

namespace Lorvomex.Detal.Server.Infrastructure.Services
{
    public class LicenceService : ILicenceService
    {
        readonly IWritableOptions<LicenceOptions> licenceOptions;
        readonly IMemoryCache memoryCache;
        readonly DapperRepository dapperRepository;

        private const string APP_CODE = "SDL\0";
        private const int APP_VERSION = 1;

        public LicenceService(IMemoryCache memoryCache, IWritableOptions<LicenceOptions> licenceOptions, DapperRepository dapperRepository)
        {
            this.licenceOptions = licenceOptions;
            this.memoryCache = memoryCache;
            this.dapperRepository = dapperRepository;
        }

        /// <summary>
        /// A missing licence counts as demo, so any failure to read the licence makes this return
        /// true.
        /// </summary>
        public bool IsTest() => GetLicence()?.IsDemo ?? true;
        /// <summary>
        /// The factory's result, including null when reading fails, stays cached for seven days
        /// unless Update removes it.
        /// </summary>
        public Licence GetLicence() => memoryCache.GetOrCreate("licence", cacheEntry => 
        {
            cacheEntry.SetAbsoluteExpiration(TimeSpan.FromDays(7));
            return ReadLicence();
        });

        /// <summary>
        /// The result expires after an hour without reads, or a day after it was computed,
        /// whichever comes first. It reuses the cached licence, so a null licence fails with an
        /// empty key.
        /// </summary>
        public bool IsValid() => memoryCache.GetOrCreate("is_valid_licence", cacheEntry =>
        {
            cacheEntry.SetSlidingExpiration(TimeSpan.FromHours(1)); //wait 1hour
            cacheEntry.SetAbsoluteExpiration(TimeSpan.FromDays(1)); //revalidate licence every day
            return TryValidate(GetLicence());
        });

        public void Update(string key, string nip = null)
        {
            // Validation runs first, so a rejected key throws before anything is saved and the
            // cached entries stay as they were.
            Validate(key, nip);

            licenceOptions.Update(o => { o.Key = key; }, saveChanges: true);
            // Both entries are dropped so GetLicence and IsValid recompute from the new key.
            memoryCache.Remove("licence");
            memoryCache.Remove("is_valid_licence");
        }

        bool TryValidate(Licence licence)
        {
            try
            {
                Validate(licence?.Key, licence?.Nip);
                return true;
            }
            catch
            {
            }
            return false;
        }
        void Validate(string key, string nip = null)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new LicenceKeyIsEmptyException();
            }

            try
            {
                // The tax number is read only when none was passed in, from the company data row
                // whose date range covers now; with no such row it stays null.
                nip ??= dapperRepository
                    .DbConnection
                    .QueryFirstOrDefault<string>(@"SELECT [NIP]
                                                        FROM [SSCommon].[STCompanyData] cd
                                                        WHERE [cd].[BeginDate] <= GETDATE()
                                                              AND [cd].[EndDate] >= GETDATE()");

                zaltelin.security.Licence.ApplicationCode = APP_CODE;
                zaltelin.security.Licence.ApplicationVersion = APP_VERSION;
                zaltelin.security.Licence.NIP = nip;
                zaltelin.security.Licence.Key = key;

                if (!zaltelin.security.Licence.IsGoodApp()) //check code and version
                {
                    throw new LicenceIsNotGoodException();
                }

                if (!zaltelin.security.Licence.IsValidKey())
                {
                    throw new LicenceIsNotValidException();
                }

                // Dates are compared by day, so a key is still accepted on its expiry day and
                // rejected from the next day.
                if(DateTime.Now.Date > zaltelin.security.Licence.GetExpireDate().Date)
                {
                    throw new LicenceIsExpiredException();
                }
            }
            catch (Exception ex) when (ex is not LicenceIsInvalidException)
            {
                // Licence-invalid exceptions pass through unchanged; anything else, such as a
                // database error, is wrapped as a verification failure.
                throw new LicenceVerificationException(ex);
            }
        }

        Licence ReadLicence()
        {
            try
            {
                var nip = dapperRepository
                    .DbConnection
                    .QueryFirstOrDefault<string>(@"SELECT [NIP]
                                                        FROM [SSCommon].[STCompanyData] cd
                                                        WHERE [cd].[BeginDate] <= GETDATE()
                                                              AND [cd].[EndDate] >= GETDATE()");

                zaltelin.security.Licence.ApplicationCode = APP_CODE;
                zaltelin.security.Licence.ApplicationVersion = APP_VERSION;
                zaltelin.security.Licence.NIP = nip;
                zaltelin.security.Licence.Key = licenceOptions.Value.Key;

                return new Licence(
                    zaltelin.security.Licence.GetUserNumber(),
                    zaltelin.security.Licence.GetExpireDate(),
                    nip,
                    zaltelin.security.Licence.IsDemo(),
                    zaltelin.security.Licence.Key);
            }
            catch
            {
            }
            return null;
        }

    }
}
