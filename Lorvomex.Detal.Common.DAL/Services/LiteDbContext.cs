/*
 * Lazily opens main.db at the path supplied by IFileAccessService, using a case-insensitive pl-PL
 * collation in direct connection mode. It caches the database for this instance's lifetime and
 * disposes it with the instance. Its constructor sets the schema version to 1 and registers the
 * index setup for that version.
 */
using LiteDB;
using System;
using Lorvomex.Detal.Common.DAL.DTO;
using System.Globalization;
using Lorvomex.Detal.Common.Infrastructure.Interfaces;

namespace Lorvomex.Detal.Common.DAL.Services;

public class LiteDbContext : LiteDBContextBase, IDisposable
{
    LiteDatabase database;
    bool disposedValue;

    private readonly IFileAccessService fileAccessService;

    public LiteDbContext(IFileAccessService fileAccessService)
    {
        this.fileAccessService = fileAccessService;

        // Raising this value needs a matching AddForVersion or AddBeforeVersion registration for
        // each new version.
        currentVersion = 1;
        AddForVersion(1, InstallVersion_1);
    }

    public void InstallVersion_1(LiteDatabase db)
    {
        // false makes these indexes non-unique, so many settings may share a CompanyId or Guid.
        db.GetCollection<Setting>().EnsureIndex(x => x.CompanyId, false);
        db.GetCollection<Setting>().EnsureIndex(x => x.Guid, false);       
    }

    public override LiteDatabase GetDB()
    {
        // The database is created on first call and the same instance is returned afterwards.
        if (database == null)
        {
            var connection = new ConnectionString();
            var culture = CultureInfo.GetCultureInfo("pl-PL");
            // The collation governs how strings compare and sort, including index lookups, so text
            // matching ignores case.
            connection.Collation = new Collation(culture.LCID, CompareOptions.IgnoreCase);
            connection.Filename = fileAccessService.GetLocalFilePath("main.db");
            connection.Connection = ConnectionType.Direct;
            
            database = new LiteDatabase(connection);
        }
        return database;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                // dispose managed state (managed objects)

                database?.Dispose();
            }
            // Later Dispose calls do nothing, because this flag stays set.
            disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
