/*
 * Fluent setters for an AlterColumn step. Each setter writes one internal property and returns the
 * same instance, so calls can be chained after MigrationDefinition.AlterColumn.
 */
using Lorvomex.Detal.DataAccess.Abstractions;
using Lorvomex.Detal.DataAccess.Migrations;
using System.Data;
using System.Linq.Expressions;
using System.Reflection;

namespace Lorvomex.Detal.DataAccess.Extensions;

public static class AlterColumnDefinitionExt
{
    public static AlterColumn ChangeName(this AlterColumn definition, string newName)
    {
        if (definition is null)
            throw new ArgumentNullException(nameof(definition));

        definition.ChangeName = newName;

        return definition;
    }

    /// <summary>
    /// Takes the new name from a property lambda such as x =&gt; x.ModuleVersion. When P is object,
    /// the compiler wraps a value-type member in a conversion node, and the UnaryExpression branch
    /// unwraps it. A body that is not a property access fails with InvalidCastException.
    /// </summary>
    public static AlterColumn ChangeName<T, P>(this AlterColumn definition, Expression<Func<T, P>> property)
    {
        if (definition is null)
            throw new ArgumentNullException(nameof(definition));

        LambdaExpression lambda = property;
        var unary = lambda.Body as UnaryExpression;
        var member = unary != null ? (MemberExpression)unary.Operand : (MemberExpression)lambda.Body;
        string propertyNane = ((PropertyInfo)member.Member).Name;

        definition.ChangeName = propertyNane;

        return definition;
    }

    public static AlterColumn SetSize(this AlterColumn definition, int size, int? precision = null)
    {
        if (definition is null)
            throw new ArgumentNullException(nameof(definition));

        // With a precision, SetSize(18, 2) stores both values in SqlDbSize; without one, only the
        // size is stored.
        if (precision.HasValue)
            definition.DbSize = new SqlDbSize(size, precision.Value);
        else
            definition.DbSize = new SqlDbSize(size);

        return definition;
    }

    public static AlterColumn SetSizeMax(this AlterColumn definition)
    {
        if (definition.DbType != SqlDbType.NVarChar && definition.DbType != SqlDbType.VarBinary)
            throw new ArgumentException("Kolumna posiada nieprawidłowy DbType. Funkcjonalność jest dostępna tylko dla typów NVarChar oraz Binary");

        // Only NVarChar and VarBinary columns pass the check above; the max size is stored as
        // int.MaxValue.
        definition.DbSize = new SqlDbSize(int.MaxValue);

        return definition;
    }
}
