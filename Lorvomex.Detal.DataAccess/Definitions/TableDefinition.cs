/*
 * Lets table definitions for entity T describe columns with lambdas. AddDescription takes the
 * property name from the expression, unwrapping a Convert node if present, and passes it with the
 * SQL type and optional field name to the name-based overload.
 */
using System.Data;
using System.Linq.Expressions;
using System.Reflection;
using Lorvomex.Detal.DataAccess.Extensions;

namespace Lorvomex.Detal.DataAccess.Definitions
{
    public abstract class TableDefinition<T> : TableDefinition where T : class
    {
        public Type Type => typeof(T);

        protected DescriptionDefinition AddDescription<P>(Expression<Func<T, P>> property, SqlDbType dbType, string? fieldName = null)
        {
            var member = property.Body as UnaryExpression;
            var name = (member?.Operand as MemberExpression ?? property.Body as MemberExpression).Member as PropertyInfo;

            return AddDescription(name.Name, dbType, fieldName: fieldName);
        }
    }
}
