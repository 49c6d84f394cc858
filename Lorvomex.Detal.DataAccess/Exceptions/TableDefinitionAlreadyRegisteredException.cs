/*
 * TableDefinitionContainer.Register throws this when the type already has a definition; the
 * message carries its full name.
 */
namespace Lorvomex.Detal.DataAccess.Exceptions;

public class TableDefinitionAlreadyRegisteredException : Exception
{
    public TableDefinitionAlreadyRegisteredException(Type type)
        : base("Definicja tabeli dla typu " + type.FullName + " została już wcześniej zarejestrowana")
    {
    }
}
