/*
 * Takes no arguments; its message says no connection string with the given name was found.
 */
namespace Lorvomex.Detal.DataAccess.Extensions;

public class ConnectionStringNotFoundException : Exception
{
    public ConnectionStringNotFoundException()
        : base("Nie odnaleziono ConnectionString o podanej nazwie")
    { }
}
