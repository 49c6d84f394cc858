using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.Common.Application.Interfaces;

namespace Lorvomex.Detal.Common.Application;

public static class Bootstrapper
{
    /// <summary>Rejestruje w tłumaczu wszystkie zarejestrowane tłumaczenia (ITranslation)</summary>
    public static IServiceProvider InstallTranslations(IServiceProvider serviceProvider)
    {
        // Every ITranslation registered in the container is offered to the translator. The result
        // of TryAddTranslation is not checked.
        var translator = serviceProvider.GetRequiredService<ITranslator>();
        foreach (var translation in serviceProvider.GetServices<ITranslation>())
        {
            translator.TryAddTranslation(translation);
        }
        // Returns the same provider so the call can be chained at startup.
        return serviceProvider;
    }
}
