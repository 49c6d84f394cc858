// Stand-in for the Awesome.Net.WritableOptions package (not served by the package registry).
// Holds only what Lorvomex Detal calls: IWritableOptions<T> (Value, Update) and its registration.
// Update really writes the changed section back into its JSON file and reloads the configuration.
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Awesome.Net.WritableOptions;

public interface IWritableOptions<out T> : IOptions<T> where T : class, new()
{
    void Update(Action<T> applyChanges, bool saveChanges = true);
}

public class WritableOptions<T>(IConfigurationRoot configuration, string section, string file) : IWritableOptions<T> where T : class, new()
{
    public T Value => configuration.GetSection(section).Get<T>() ?? new T();

    public void Update(Action<T> applyChanges, bool saveChanges = true)
    {
        var options = Value;
        applyChanges(options);
        var changed = JsonSerializer.SerializeToNode(options)!.AsObject();
        if (!saveChanges)
        {
            foreach (var (key, value) in changed)
                configuration[$"{section}:{key}"] = value?.ToString();
            return;
        }
        var root = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file))!.AsObject() : new JsonObject();
        if (root[section] is not JsonObject target)
            root[section] = target = new JsonObject();
        foreach (var (key, value) in changed)
            target[key] = value?.DeepClone();
        File.WriteAllText(file, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        configuration.Reload();
    }
}

public static class ServiceCollectionExtensions
{
    /// <summary>Registers IWritableOptions&lt;T&gt; for a section kept in the JSON file that the configuration loaded.</summary>
    public static IServiceCollection ConfigureWritableOptions<T>(this IServiceCollection services, IConfigurationRoot configuration,
        string section, string file = "appsettings.json") where T : class, new()
    {
        var source = configuration.Providers.OfType<JsonConfigurationProvider>().Select(p => p.Source).LastOrDefault(s => s.Path == file);
        var path = source?.FileProvider?.GetFileInfo(file).PhysicalPath ?? Path.GetFullPath(file);
        services.Configure<T>(configuration.GetSection(section));
        return services.AddSingleton<IWritableOptions<T>>(new WritableOptions<T>(configuration, section, path));
    }
}
