/*
 * Lets migrations for entity T name columns with lambdas instead of strings. Each helper reads the
 * property name from the expression and passes it to the name-based overload, so x => x.Price
 * yields the column name "Price".
 */
using System.Data;
using System.Linq.Expressions;
using System.Reflection;
using Lorvomex.Detal.DataAccess.Migrations;

namespace Lorvomex.Detal.DataAccess.Definitions
{
    public abstract class MigrationDefinition<T> : MigrationDefinition
        where T : class
    {
        public Type Type => typeof(T);

        protected CreateColumn CreateColumn<P>(Expression<Func<T, P>> property, SqlDbType dbType)
        {
            // When P differs from the property's type (for example object), the body is a Convert
            // UnaryExpression whose Operand is the member access; otherwise the body is the member
            // access itself. A body that is not a property access leaves name null, and the next
            // line throws.
            var member = property.Body as UnaryExpression;
            var name = (member?.Operand as MemberExpression ?? property.Body as MemberExpression).Member as PropertyInfo;

            return CreateColumn(name.Name, dbType);
        }

        protected AlterColumn AlterColumn<P>(Expression<Func<T, P>> property, SqlDbType dbType, bool isNullable = false)
        {
            var member = property.Body as UnaryExpression;
            var name = (member?.Operand as MemberExpression ?? property.Body as MemberExpression).Member as PropertyInfo;

            return AlterColumn(name.Name, dbType, isNullable);
        }
    }
}
