/*
 * Lists every value of an enum as a policy description, pairing the Guid from its
 * PermissionDescriptionAttribute with the value's name, in Enum.GetValues order.
 */
using Lorvomex.Detal.Server.Auth.Abstractions;
using Lorvomex.Detal.Server.Shared.Utilty;

namespace Lorvomex.Detal.Server.Auth.Utilty;

public static class PolicyDecoder
{
    public static IReadOnlyList<PolicyDescription> Decode<T>() where T : Enum
    {
        var policies = new List<PolicyDescription>();

        foreach (Enum item in Enum.GetValues(typeof(T)))
        {
            var attr = item.GetAttribute<Shared.Attributes.PermissionDescriptionAttribute>();

            policies.Add(new(attr.Guid, item.ToString()));
        }

        return policies;
    }
}
