/*
 * Describes one migration: its entities, the entity type it targets, whether it is the initial
 * one, and its version number.
 */
using Lorvomex.Detal.DataAccess.Abstractions;

namespace Lorvomex.Detal.DataAccess.Definitions
{
    public interface IMigrationDefinition
    {
        IReadOnlyCollection<IMigrationEntity> MigrationEntities { get; }
        Type Type { get; }
        bool IsInitial { get; }
        int Version { get; }
    }
}
