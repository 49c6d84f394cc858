/*
 * Its message names the property's type and the property, and points to the TableDefinition
 * mechanism as an alternative.
 */
using System.Reflection;

namespace Lorvomex.Detal.DataAccess.Exceptions;

public class SqlDbTypeNotRecognizableException : Exception
{
    public SqlDbTypeNotRecognizableException(PropertyInfo propertyInfo)
        : base($"Nie odnaleziono korespondencyjnego typu SqlDbType do typu {propertyInfo.PropertyType} właściwości {propertyInfo.Name}. " +
        $"Rozważ wykorzystanie mechanizmu TableDefinition"
    )
    { }
}
