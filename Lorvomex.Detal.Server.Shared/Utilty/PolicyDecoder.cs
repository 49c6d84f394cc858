using Lorvomex.Detal.Server.Shared.Abstractions;
using Lorvomex.Detal.Server.Shared.Attributes;

namespace Lorvomex.Detal.Server.Shared.Utilty;

/// <summary>Polityki autoryzacji (nazwa i Guid uprawnienia) z wartości wyliczenia uprawnień.</summary>
public static class PolicyDecoder
{
    public static IReadOnlyList<PolicyDescription> Decode<T>() where T : Enum
        => Enum.GetValues(typeof(T)).Cast<Enum>().Distinct()
            .Select(x => new PolicyDescription(x.GetAttribute<PermissionDescriptionAttribute>().Guid, x.ToString()))
            .ToList();
}
