/*
 * Test double for any interface, built on DispatchProxy: Create fills the name/value map, and
 * every call to the proxy lands in Invoke, which answers from that map or falls back to a default
 * for the return type.
 */
using System.Reflection;

namespace Lorvomex.Detal.Client.Tests.Core;

/// <summary>Test double for any interface: members answer from a name->value map (a delegate is invoked), otherwise defaults.</summary>
public class Fake<T> : DispatchProxy where T : class
{
    public Dictionary<string, object?> Values { get; } = new();

    public static T Create(params (string Name, object? Value)[] values)
    {
        var proxy = DispatchProxy.Create<T, Fake<T>>();
        foreach (var (name, value) in values) ((Fake<T>)(object)proxy).Values[name] = value;
        return proxy;
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        // Accessor prefixes are cut off so a property's getter and setter share one key, e.g.
        // get_CompanyId and set_CompanyId both use "CompanyId". Overloads of a method also share
        // one key.
        var name = method!.Name.StartsWith("get_") || method.Name.StartsWith("set_") ? method.Name[4..] : method.Name;
        if (method.Name.StartsWith("set_")) { Values[name] = args![0]; return null; }
        // A stored delegate is called with the call's own arguments, so a test can capture them.
        if (Values.TryGetValue(name, out var value)) return value is Delegate d ? d.DynamicInvoke(args) : value;
        var type = method.ReturnType;
        if (type == typeof(Task)) return Task.CompletedTask;
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
        {
            var inner = type.GetGenericArguments()[0];
            // An unmapped Task<T> completes with default(T): zero for value types, null otherwise.
            return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(inner)
                .Invoke(null, [inner.IsValueType ? Activator.CreateInstance(inner) : null]);
        }
        return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
}
