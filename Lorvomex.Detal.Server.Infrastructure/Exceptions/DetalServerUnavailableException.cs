/*
 * Signals an unavailable server and carries an integer error code alongside the message and an
 * optional inner exception.
 */
namespace Lorvomex.Detal.Server.Infrastructure.Exceptions;

public class DetalServerUnavailableException : Exception
{
    public int ErrorCode { get; }

    public DetalServerUnavailableException(int errorCode, string message) : base(message)
    {
        ErrorCode = errorCode;
    }

    public DetalServerUnavailableException(int errorCode, string message, Exception exc) : base(message, exc)
    {
        ErrorCode = errorCode;
    }
}
