namespace Lorvomex.Detal.Server.Infrastructure.Exceptions;

/// <summary>
/// Exception thrown when Detal API is not available
/// </summary>
public class DetalApiUnavailableException : Exception
{
    public DetalApiUnavailableException(string message) : base(message)
    {
    }

    /// <summary>
    /// Keeps the underlying failure as the inner exception, so its cause and stack trace are not
    /// lost.
    /// </summary>
    public DetalApiUnavailableException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
