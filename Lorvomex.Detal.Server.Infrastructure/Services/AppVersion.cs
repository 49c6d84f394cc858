using System.Reflection;

namespace Lorvomex.Detal.Server.Infrastructure.Services;

/// <summary>
/// Wersja programu serwera; klient musi mieć tę samą.
/// </summary>
public class AppVersion : IAppVersion
{
    /// <summary>
    /// GetEntryAssembly can return null when the process is hosted from unmanaged code, hence the
    /// fallback.
    /// </summary>
    public Version Version { get; } = (Assembly.GetEntryAssembly() ?? typeof(AppVersion).Assembly).GetName().Version!;
}
