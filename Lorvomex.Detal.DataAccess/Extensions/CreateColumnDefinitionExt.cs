/*
 * Fluent setters for a CreateColumn step returned by MigrationDefinition.CreateColumn. Each setter
 * rejects a null step with ArgumentNullException, writes one internal property and returns the
 * same instance, so calls chain as in CreateDefaultColumns. Apart from SetNotNullable, each flag
 * setter here can only switch its flag on. A setter called twice keeps the last value.
 */
using Lorvomex.Detal.DataAccess.Abstractions;
using Lorvomex.Detal.DataAccess.Migrations;
using System.Data;

namespace Lorvomex.Detal.DataAccess.Extensions;

public static class CreateColumnDefinitionExt
{
    public static CreateColumn AsIdentifier(this CreateColumn definition)
    {
        if (definition is null)
            throw new ArgumentNullException(nameof(definition));

        definition.IsIdentifier = true;

        return definition;
    }

    public static CreateColumn AsNullable(this CreateColumn definition)
    {
        if (definition is null)
            throw new ArgumentNullException(nameof(definition));

        definition.IsNullable = true;

        return definition;
    }

    /// <summary>
    /// Sets nullability back to false, undoing an earlier AsNullable.
    /// </summary>
    public static CreateColumn SetNotNullable(this CreateColumn definition)
    {
        if (definition is null)
            throw new ArgumentNullException(nameof(definition));

        definition.IsNullable = false;

        return definition;
    }

    public static CreateColumn AsUnique(this CreateColumn definition)
    {
        if (definition is null)
            throw new ArgumentNullException(nameof(definition));

        definition.IsUnique = true;

        return definition;
    }

    public static CreateColumn AsFileStream(this CreateColumn definition)
    {
        if (definition is null)
            throw new ArgumentNullException(nameof(definition));

        definition.IsFileStream = true;

        return definition;
    }

    public static CreateColumn AsRowGuidCol(this CreateColumn definition)
    {
        if (definition is null)
            throw new ArgumentNullException(nameof(definition));

        definition.IsRowGuidCol = true;

        return definition;
    }

    /// <summary>
    /// Both target names must be non-blank; whitespace-only input also throws
    /// ArgumentNullException. The schema may stay null and is passed unchanged to ForeignKey.
    /// </summary>
    public static CreateColumn SetForeignKey(
        this CreateColumn definition, 
        string foreignTableName, 
        string foreignColumnName, 
        string? foreignSchemeName = null)
    {
        if (definition is null)
            throw new ArgumentNullException(nameof(definition));

        if (string.IsNullOrWhiteSpace(foreignTableName))
            throw new ArgumentNullException(nameof(foreignTableName));

        if (string.IsNullOrWhiteSpace(foreignColumnName))
            throw new ArgumentNullException(nameof(foreignColumnName));

        definition.ForeignKey = new ForeignKey(foreignTableName, foreignColumnName, foreignSchemeName);

        return definition;
    }

    /// <summary>
    /// The text is stored exactly as given, for example "GetDate()" in CreateDefaultColumns; it is
    /// not checked or quoted here.
    /// </summary>
    public static CreateColumn SetDefaultValue(this CreateColumn definition, string def)
    {
        if (definition is null)
            throw new ArgumentNullException(nameof(definition));

        definition.DefaultValue = def;

        return definition;
    }

    /// <summary>
    /// With a precision, SetSize(10, 4) stores SqlDbSize(10, 4); without one, only the size is
    /// stored.
    /// </summary>
    public static CreateColumn SetSize(this CreateColumn definition, int size, int? precision = null)
    {
        if (definition is null)
            throw new ArgumentNullException(nameof(definition));

        if(precision.HasValue)
            definition.DbSize = new SqlDbSize(size, precision.Value);
        else
            definition.DbSize = new SqlDbSize(size);

        return definition;
    }

    /// <summary>
    /// Throws ArgumentException for any type other than NVarChar or VarBinary; otherwise it stores
    /// int.MaxValue as the size, replacing any earlier SetSize.
    /// </summary>
    public static CreateColumn SetSizeMax(this CreateColumn definition)
    {
        if (definition.DbType != SqlDbType.NVarChar && definition.DbType != SqlDbType.VarBinary)
            throw new ArgumentException("Kolumna posiada nieprawidłowy DbType. Funkcjonalność jest dostępna tylko dla typów NVarChar oraz Binary");

        definition.DbSize = new SqlDbSize(int.MaxValue);

        return definition;
    }
}
