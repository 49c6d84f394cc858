using System.Runtime.CompilerServices;
using LiteDB;
using Lorvomex.Detal.Common.DAL.DTO;

namespace Lorvomex.Detal.Client.Tests.Core;

// LiteDB buduje mapowanie typu we wspólnym BsonMapper.Global przy pierwszym użyciu; gdy dwa testy robią to naraz, drugi
// dostaje mapowanie jeszcze bez pól ("Member CompanyId not found"). Budujemy je raz, zanim ruszą testy.
internal static class LiteDbMapping
{
    /// <summary>
    /// This runs when the test assembly loads, so the mappings exist before any test starts.
    /// </summary>
    [ModuleInitializer]
    internal static void Build()
    {
        // Only types in the DTO namespace that have a parameterless constructor can be created
        // here to build their mapping.
        foreach (var type in typeof(Setting).Assembly.GetTypes().Where(t => t.Namespace == typeof(Setting).Namespace && t.GetConstructor(Type.EmptyTypes) is not null))
            BsonMapper.Global.ToDocument(type, Activator.CreateInstance(type));
    }
}
