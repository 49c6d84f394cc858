/*
 * Declares creating a table from its definition, migrating it to a given version, and renaming it
 * from its old name.
 */
using Lorvomex.Detal.DataAccess.Definitions;

namespace Lorvomex.Detal.DataAccess.Services;

public interface ITableCreator
{
    void CreateTable(ITableDefinition tableDefinition);
    void MigrateTable(ITableDefinition tableDefinition, int version);
    void RenameTable(ITableDefinition tableDefinition, string oldName);
}
