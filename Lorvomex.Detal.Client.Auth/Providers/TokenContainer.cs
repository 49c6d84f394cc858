/*
 * Keeps tokens in a thread-safe dictionary shared as a singleton across the application.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Lorvomex.Detal.Client.Auth.Providers;

public class TokenContainer : ITokenContainer
{
    private readonly ConcurrentDictionary<string, string> dictionary;

    public TokenContainer()
    {
        dictionary = new ConcurrentDictionary<string, string>();
    }

    public void AddOrUpdate(string name, string value)
    {
        // Writing an existing name replaces its old value.
        dictionary.AddOrUpdate(name, value, (k, v) => value);
    }

    public string? Get(string name)
    {
        // A missing name returns null. Removing a missing name does nothing.
        return dictionary.GetValueOrDefault(name);
    }

    public void Remove(string name)
    {
        dictionary.Remove(name, out var _);
    }
}
