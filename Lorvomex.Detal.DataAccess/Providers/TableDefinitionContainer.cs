/*
 * Registry of table definitions keyed by CLR type, backed by a ConcurrentDictionary. Register adds
 * a type once and throws TableDefinitionAlreadyRegisteredException for a repeated key. Get throws
 * TableDefinitionNotFoundException for an unknown type, while TryGet returns false instead.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Exceptions;
using System.Collections.Concurrent;

namespace Lorvomex.Detal.DataAccess.Providers;

public class TableDefinitionContainer : ITableDefinitionContainer
{
    /// <summary>
    /// Returns the live dictionary through a read-only interface, so anyone holding it sees later
    /// registrations.
    /// </summary>
    public IReadOnlyDictionary<Type, ITableDefinition> Definitions => definitions;

    private ConcurrentDictionary<Type, ITableDefinition> definitions;

    public TableDefinitionContainer()
    {
        definitions = new ConcurrentDictionary<Type, ITableDefinition>();
    }

    public ITableDefinition Get<T>() where T : class
        => Get(typeof(T));

    public ITableDefinition Get(Type type)
    {
        if (!definitions.TryGetValue(type, out var definition))
            throw new TableDefinitionNotFoundException(type);


        return definition;
    }

    public bool TryGet<T>(out ITableDefinition definition) where T : class
        => TryGet(typeof(T), out definition);

    public bool TryGet(Type type, out ITableDefinition definition)
        => definitions.TryGetValue(type, out definition);

    public void Register<T>(ITableDefinition definition) where T : class
        => Register(typeof(T), definition);

    public void Register(Type type, ITableDefinition definition)
    {
        // TryAdd is atomic, so when two registrations for one type run at once, exactly one
        // succeeds and the other throws.
        if (!definitions.TryAdd(type, definition))
            throw new TableDefinitionAlreadyRegisteredException(type);
    }
}
