using System.Reflection;

namespace Lorvomex.Detal.Common.Application.Utils;

/// <summary>Wersja aplikacji odczytana z atrybutów zestawu</summary>
public static class ApplicationAssemblyVersion
{
    /// <summary>Pełna wersja (informacyjna, z metadanymi kompilacji)</summary>
    public static string GetFullVersion(Assembly assembly)
        => assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
           ?? assembly.GetName().Version?.ToString() ?? string.Empty;

    /// <summary>Wersja produktu bez metadanych kompilacji (część przed '+')</summary>
    public static string GetProductVersion(Assembly assembly)
        => GetFullVersion(assembly).Split('+')[0];
}
