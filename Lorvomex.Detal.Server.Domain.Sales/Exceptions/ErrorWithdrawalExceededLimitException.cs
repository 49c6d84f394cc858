/*
 * Plain exception that carries only the message supplied by the caller.
 */
namespace Lorvomex.Detal.Server.Domain.Sales.Exceptions;

public class ErrorWithdrawalExceededLimitException : Exception
{
    public ErrorWithdrawalExceededLimitException(string message) : base(message)
    {}
}
