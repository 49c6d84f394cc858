/*
 * Describes a database table by schema, name and entity type. Column descriptions are reached by
 * property name through the indexer, and migrations are looked up as the initial one or by
 * version.
 */
namespace Lorvomex.Detal.DataAccess.Definitions
{
    public interface ITableDefinition
    {
        DescriptionDefinition this[string propertyName] { get; }
        IReadOnlyCollection<DescriptionDefinition> Descriptions { get; }
        IReadOnlyCollection<IMigrationDefinition> Migrations { get; }
        string Schema { get; }
        string Name { get; }
        Type Type { get; }

        void AddMigration(IMigrationDefinition migration);
        IMigrationDefinition InitialMigration();
        IMigrationDefinition MigrationForVersion(int version);
    }
}
