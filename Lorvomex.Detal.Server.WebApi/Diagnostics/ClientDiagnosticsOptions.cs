/*
 * Settings for client diagnostic bundles: the storage folder, the retention period in days, and a
 * byte cap.
 */
namespace Lorvomex.Detal.Server.WebApi.Diagnostics;

public sealed class ClientDiagnosticsOptions
{
    public const string SectionName = "ClientDiagnostics";

    public string StoragePath { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        "Lorvomex",
        "Detal",
        "ClientDiagnostics");

    public int RetentionDays { get; set; } = 30;

    /// <summary>
    /// The default is 104,857,600 bytes (100 MiB). The storage class applies it both to the
    /// uploaded stream and to the unpacked size.
    /// </summary>
    public long MaxArchiveBytes { get; set; } = 100 * 1024 * 1024;
}
