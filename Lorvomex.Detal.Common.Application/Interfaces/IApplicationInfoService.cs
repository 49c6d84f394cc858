/*
 * Read-only contract exposing application identity and version strings, including a protocol
 * version, with no methods and no change notification.
 */
namespace Lorvomex.Detal.Common.Application.Interfaces
{
    public interface IApplicationInfoService
    {
        string ManufacturerName { get; }
        string ApplicationFullName { get; }
        string ApplicationName { get; }
        string ApplicationVersion { get; }
        string BuildVersion { get; }
        string PolcardProtocolVersion { get; }
    }
}
