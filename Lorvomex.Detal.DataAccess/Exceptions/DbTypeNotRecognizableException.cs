/*
 * Reports a SqlDbType or property type that has no DbType counterpart. The three constructors take
 * that type and its name from a property, from a column description, or from an explicit pair such
 * as DynamicParametersExt passes.
 */
using Lorvomex.Detal.DataAccess.Definitions;
using System.Data;
using System.Reflection;

namespace Lorvomex.Detal.DataAccess.Exceptions;

public class DbTypeNotRecognizableException : Exception
{
    public DbTypeNotRecognizableException(PropertyInfo propertyInfo)
        : base($"Nie odnaleziono korespondencyjnego typu DbType do typu {propertyInfo.PropertyType} właściwości {propertyInfo.Name}")
    { }

    public DbTypeNotRecognizableException(DescriptionDefinition columnDefinition)
            : base($"Nie odnaleziono korespondencyjnego typu DbType do typu {columnDefinition.DbType} właściwości {columnDefinition.ColumnName}")
    { }

    public DbTypeNotRecognizableException(SqlDbType sqlDbType, string name)
        : base($"Nie odnaleziono korespondencyjnego typu DbType do typu {sqlDbType} właściwości {name}")
    { }
}
