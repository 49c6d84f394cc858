/*
 * Named string storage for tokens, keyed by names such as those in WellKnown.
 */
namespace Lorvomex.Detal.Client.Auth.Providers;

public interface ITokenContainer
{
    void AddOrUpdate(string name, string value);
    string? Get(string name);
    void Remove(string name);
}
