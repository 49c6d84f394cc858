/*
 * Its message carries the full name of a type whose definition has no identifier column.
 */
using System;

namespace Lorvomex.Detal.DataAccess.Exceptions
{
    public class IdentifierColumnNotFoundException : Exception
    {
        public IdentifierColumnNotFoundException(Type type)
            : base("Nie odnaleziono definicji kolumny z identyfikatorem dla typu " + type.FullName)
        {

        }
    }
}
