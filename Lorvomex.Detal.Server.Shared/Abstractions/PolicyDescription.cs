/*
 * Holds a policy name and its Guid as an upper-case, hyphenated string.
 */
namespace Lorvomex.Detal.Server.Shared.Abstractions;

public struct PolicyDescription
{
    public string Guid { get; }
    public string Name { get; }
    public PolicyDescription(Guid guid, string name)
    {
        Guid = guid.ToString().ToUpperInvariant();
        Name = name;
    }
}
