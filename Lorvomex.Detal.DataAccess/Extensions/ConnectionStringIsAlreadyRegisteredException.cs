/*
 * Takes no arguments; its message says a connection string with the given name is already
 * registered.
 */
namespace Lorvomex.Detal.DataAccess.Extensions;

public class ConnectionStringIsAlreadyRegisteredException : Exception
{
    public ConnectionStringIsAlreadyRegisteredException()
        : base("ConnectionString o podanej nazwie został już zarejestrowany")
    { }
}
