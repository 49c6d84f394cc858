namespace Lorvomex.Detal.Server.Shared.Exceptions;

/// <summary>Wyjątek niosący kod błędu zwracany klientowi.</summary>
public class DetalErrorCodeException(string message, int errorCode) : Exception(message)
{
    public int ErrorCode { get; } = errorCode;
}
