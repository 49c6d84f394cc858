/*
 * TableDefinitionContainer.Get throws this when no definition is registered for the type; the
 * message carries its full name.
 */
using System;

namespace Lorvomex.Detal.DataAccess.Exceptions
{
    public class TableDefinitionNotFoundException : Exception
    {
        public TableDefinitionNotFoundException(Type type)
            : base("Nie odnaleziono definicji tabeli dla typu " + type.FullName)
        {
        }
    }
}
