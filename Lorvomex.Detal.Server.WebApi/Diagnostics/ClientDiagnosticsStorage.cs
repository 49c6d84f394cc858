/*
 * Keeps uploaded ZIP bundles of client logs on disk, one folder per workstation number, and lists,
 * finds and deletes them. An upload is copied to a hidden temporary file under a byte cap, then
 * checked for exactly one manifest.json plus .log files only. It is then renamed to a UTC-stamped
 * name that ends in the bundle id. Listing and lookup parse that id back from the name. Receipt
 * times in listings come from the file's last write time, and the cleanup service calls
 * DeleteExpiredBundles daily.
 */
using System.Globalization;
using System.Collections.Generic;
using System.IO.Compression;
using Microsoft.Extensions.Options;

namespace Lorvomex.Detal.Server.WebApi.Diagnostics;

public sealed class ClientDiagnosticsStorage
{
    /// <summary>
    /// Upper bound on archive entries. ValidateArchive also rejects an archive with no entries.
    /// </summary>
    private const int MaxEntries = 32;
    private readonly ClientDiagnosticsOptions options;

    /// <summary>
    /// A blank configured path falls back to the same default folder, and the fallback is written
    /// into the options object.
    /// </summary>
    public ClientDiagnosticsStorage(IOptions<ClientDiagnosticsOptions> options)
    {
        this.options = options.Value;
        if (string.IsNullOrWhiteSpace(this.options.StoragePath))
        {
            this.options.StoragePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Lorvomex",
                "Detal",
                "ClientDiagnostics");
        }
    }

    public async Task<ClientLogBundleReceipt> StoreAsync(
        Stream source,
        int workstationId,
        CancellationToken cancellationToken)
    {
        // The id names the folder, so zero or negative ids are refused before anything is created.
        if (workstationId <= 0)
        {
            throw new InvalidWorkstationException();
        }

        var workstationDirectory = Path.Combine(
            options.StoragePath,
            workstationId.ToString(CultureInfo.InvariantCulture));

        Directory.CreateDirectory(workstationDirectory);
        // The leading dot and the .tmp extension keep the partial file out of every *.zip search
        // until it passes validation.
        var temporaryPath = Path.Combine(
            workstationDirectory,
            $".{Guid.NewGuid():N}.tmp");

        try
        {
            await CopyWithLimitAsync(source, temporaryPath, cancellationToken);
            ValidateArchive(temporaryPath);

            var receivedAtUtc = DateTime.UtcNow;
            var bundleId = Guid.NewGuid().ToString("N");
            // The name begins with a sortable UTC stamp and ends with the 32-hex-digit id after
            // the last dash, which ListBundles and TryGetBundlePath read back.
            var finalPath = Path.Combine(
                workstationDirectory,
                $"{receivedAtUtc:yyyyMMddTHHmmssfffZ}-{bundleId}.zip");

            File.Move(temporaryPath, finalPath);
            return new ClientLogBundleReceipt(bundleId, receivedAtUtc);
        }
        finally
        {
            // After a successful move the temporary file no longer exists, so this only removes it
            // when a step failed. Cleanup errors are ignored so they do not replace the original
            // exception.
            try
            {
                if (File.Exists(temporaryPath))
                {
                    File.Delete(temporaryPath);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }

    /// <summary>
    /// Deletes each *.zip anywhere under the root whose last write time is before the cutoff.
    /// Locked or forbidden files are skipped.
    /// </summary>
    public void DeleteExpiredBundles(DateTime utcNow)
    {
        if (!Directory.Exists(options.StoragePath))
        {
            return;
        }

        // A RetentionDays value below 1 counts as 1. With 30, files last written more than 30 days
        // before utcNow are deleted.
        var cutoffUtc = utcNow.AddDays(-Math.Max(1, options.RetentionDays));
        var root = new DirectoryInfo(options.StoragePath);
        foreach (var file in root.EnumerateFiles("*.zip", SearchOption.AllDirectories))
        {
            if (file.LastWriteTimeUtc < cutoffUtc)
            {
                try
                {
                    file.Delete();
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }

    /// <summary>
    /// Scans numeric top-level folders only and returns bundles newest first. A missing root yields
    /// an empty list.
    /// </summary>
    public IReadOnlyList<ClientLogBundleInfo> ListBundles()
    {
        if (!Directory.Exists(options.StoragePath))
        {
            return Array.Empty<ClientLogBundleInfo>();
        }

        var bundles = new List<ClientLogBundleInfo>();
        var root = new DirectoryInfo(options.StoragePath);
        foreach (var workstationDirectory in root.EnumerateDirectories("*", SearchOption.TopDirectoryOnly))
        {
            if (!int.TryParse(workstationDirectory.Name, out var workstationId) || workstationId <= 0)
            {
                continue;
            }

            foreach (var file in workstationDirectory.EnumerateFiles("*.zip", SearchOption.TopDirectoryOnly))
            {
                // Takes the text after the last dash. A name with no dash yields the whole name,
                // which must then itself parse as an id.
                var rawId = Path.GetFileNameWithoutExtension(file.Name)
                    .Split('-')
                    .LastOrDefault();
                if (!Guid.TryParseExact(rawId, "N", out _))
                {
                    continue;
                }

                bundles.Add(new ClientLogBundleInfo(
                    rawId!,
                    workstationId,
                    file.LastWriteTimeUtc,
                    file.Length));
            }
        }

        return bundles
            .OrderByDescending(x => x.ReceivedAtUtc)
            .ToList();
    }

    /// <summary>
    /// Accepts only the 32-digit N form of the id and rebuilds it in lower case to match names
    /// written by StoreAsync. It returns false with a null path on any miss.
    /// </summary>
    public bool TryGetBundlePath(int workstationId, string bundleId, out string? path)
    {
        path = null;
        if (workstationId <= 0 || !Guid.TryParseExact(bundleId, "N", out var parsed))
        {
            return false;
        }

        var workstationDirectory = Path.Combine(
            options.StoragePath,
            workstationId.ToString(CultureInfo.InvariantCulture));

        if (!Directory.Exists(workstationDirectory))
        {
            return false;
        }

        var normalized = parsed.ToString("N");
        var file = new DirectoryInfo(workstationDirectory)
            .EnumerateFiles("*-" + normalized + ".zip", SearchOption.TopDirectoryOnly)
            .FirstOrDefault();

        if (file is null)
        {
            return false;
        }

        path = file.FullName;
        return true;
    }

    /// <summary>
    /// Throws InvalidDataException unless the archive has 1 to 32 flat entries with distinct names
    /// (case ignored). It must also hold exactly one manifest.json, only .log files besides it, and
    /// a declared unpacked total within MaxArchiveBytes.
    /// </summary>
    public void ValidateArchive(string archivePath)
    {
        using var archive = ZipFile.OpenRead(archivePath);
        if (archive.Entries.Count == 0 || archive.Entries.Count > MaxEntries)
        {
            throw new InvalidDataException("Nieprawidłowa liczba wpisów ZIP.");
        }

        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var manifestCount = 0;
        long totalUncompressed = 0;

        foreach (var entry in archive.Entries)
        {
            // The entry is checked against the remaining allowance before adding, so the sum
            // cannot overflow. For example, with a 100 MiB cap and 90 MiB already counted, an 11
            // MiB entry fails.
            if (entry.Length > options.MaxArchiveBytes - totalUncompressed)
            {
                throw new InvalidDataException("Rozpakowany rozmiar archiwum jest zbyt duży.");
            }

            totalUncompressed += entry.Length;

            // An empty Name marks a directory entry. Any folder part or slash is refused.
            if (string.IsNullOrEmpty(entry.Name) ||
                entry.FullName != entry.Name ||
                entry.FullName.Contains('/') ||
                entry.FullName.Contains('\\'))
            {
                throw new InvalidDataException("Ścieżki w archiwum ZIP są niedozwolone.");
            }

            if (!names.Add(entry.Name))
            {
                throw new InvalidDataException("Archiwum ZIP zawiera powtórzone wpisy.");
            }

            if (entry.Name.Equals("manifest.json", StringComparison.OrdinalIgnoreCase))
            {
                manifestCount++;
                continue;
            }

            if (!entry.Name.EndsWith(".log", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Archiwum ZIP zawiera niedozwolony typ pliku.");
            }
        }

        if (manifestCount != 1)
        {
            throw new InvalidDataException("Archiwum ZIP musi zawierać manifest.json.");
        }
    }

    /// <summary>
    /// Copies in 81,920-byte chunks and throws as soon as the running total passes the cap, before
    /// that chunk is written. CreateNew fails if the target already exists.
    /// </summary>
    private async Task CopyWithLimitAsync(
        Stream source,
        string targetPath,
        CancellationToken cancellationToken)
    {
        await using var target = new FileStream(
            targetPath,
            FileMode.CreateNew,
            FileAccess.Write,
            FileShare.None,
            bufferSize: 81920,
            useAsync: true);

        var buffer = new byte[81920];
        long total = 0;
        int read;
        while ((read = await source.ReadAsync(buffer, cancellationToken)) > 0)
        {
            total += read;
            if (total > options.MaxArchiveBytes)
            {
                throw new ArchiveTooLargeException();
            }

            await target.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
        }
    }
}

/// <summary>
/// Sent back to the uploader: the bundle id and the UTC time stamped into its file name.
/// </summary>
public sealed record ClientLogBundleReceipt(
    string BundleId,
    DateTime ReceivedAtUtc);

public sealed record ClientLogBundleInfo(
    string BundleId,
    int WorkstationId,
    DateTime ReceivedAtUtc,
    long SizeBytes);

public sealed class ArchiveTooLargeException : Exception
{
    public ArchiveTooLargeException()
    {
    }
}

public sealed class InvalidWorkstationException : Exception
{
    public InvalidWorkstationException()
    {
    }
}
