/*
 * Declares three exception types: one carrying a connection failure message, and two message-less
 * markers for missing configuration or initialization.
 */
namespace Lorvomex.Detal.Common.Infrastructure.Services;

public class ConnectionException : Exception
{
    public ConnectionException(string msg) : base(msg) { }

}

public class NotConfiguredException : Exception
{
    public NotConfiguredException()
    {
    }
}

public class NotInitializedException : Exception
{
    public NotInitializedException()
    {
    }
}
