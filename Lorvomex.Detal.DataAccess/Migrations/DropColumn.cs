/*
 * Holds one drop step, identified only by the column name given at construction.
 */
using Lorvomex.Detal.DataAccess.Abstractions;

namespace Lorvomex.Detal.DataAccess.Migrations;

public class DropColumn : IMigrationEntity
{
    public string ColumnName { get; }

    public DropColumn(string columnName)
    {
        ColumnName = columnName;
    }
}
