/*
 * Holds one column create step. Name and type are fixed at construction; size, foreign key,
 * default value and the flags have internal setters that CreateColumnDefinitionExt writes. Every
 * flag starts false, so IsNullable stays false until AsNullable is called.
 */
using Lorvomex.Detal.DataAccess.Abstractions;
using System.Data;

namespace Lorvomex.Detal.DataAccess.Migrations;

public class CreateColumn : IMigrationEntity
{
    public string ColumnName { get; }

    public SqlDbType DbType { get; }

    public SqlDbSize? DbSize { get; internal set; }

    public ForeignKey? ForeignKey { get; internal set; }

    public string? DefaultValue { get; internal set; }

    public bool IsNullable { get; internal set; }

    public bool IsIdentifier { get; internal set; }

    public bool IsUnique { get; internal set; }

    public bool IsFileStream { get; internal set; }

    public bool IsRowGuidCol { get; internal set; }

    public CreateColumn(string columnName, SqlDbType dbType)
    {
        ColumnName = columnName;
        DbType = dbType;
    }
}
