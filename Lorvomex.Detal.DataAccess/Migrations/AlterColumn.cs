/*
 * Holds one column alter step. Name, type and nullability are fixed at construction. The new name
 * and size are set afterwards through AlterColumnDefinitionExt, and the default value through its
 * internal setter.
 */
using Lorvomex.Detal.DataAccess.Abstractions;
using System.Data;

namespace Lorvomex.Detal.DataAccess.Migrations;

public class AlterColumn : IMigrationEntity
{
    public string ColumnName { get; }

    public SqlDbType DbType { get; }

    public bool IsNullable { get; }

    public string? ChangeName { get; internal set; }

    public SqlDbSize? DbSize { get; internal set; }

    public string? DefaultValue { get; internal set; }

    public AlterColumn(string columnName, SqlDbType dbType, bool isNullable)
    {
        ColumnName = columnName;
        DbType = dbType;
        IsNullable = isNullable;
    }
}
