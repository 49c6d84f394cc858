/*
 * Plain exception that carries only the message supplied by the caller.
 */
namespace Lorvomex.Detal.Server.Domain.Sales.Exceptions
{
    public class ErrorInMinusBalanceException : Exception
    {
        public ErrorInMinusBalanceException(string message) : base(message)
        {
        }
    }
}
