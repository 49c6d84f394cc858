/*
 * Registry of table definitions keyed by entity Type. Each register and lookup comes in both a
 * Type form and a generic form, and TryGet reports a miss through its boolean result.
 */
using Lorvomex.Detal.DataAccess.Definitions;

namespace Lorvomex.Detal.DataAccess.Providers
{
    public interface ITableDefinitionContainer
    {
        IReadOnlyDictionary<Type, ITableDefinition> Definitions { get; }

        ITableDefinition Get(Type type);
        ITableDefinition Get<T>() where T : class;
        void Register(Type type, ITableDefinition definition);
        void Register<T>(ITableDefinition definition) where T : class;
        bool TryGet<T>(out ITableDefinition definition) where T : class;
        bool TryGet(Type type, out ITableDefinition definition);
    }
}
