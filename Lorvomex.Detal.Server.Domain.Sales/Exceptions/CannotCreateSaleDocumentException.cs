/*
 * Sale document creation failure that passes a message and a numeric error code to
 * DetalErrorCodeException.
 */
using Lorvomex.Detal.Server.Shared.Exceptions;

namespace Lorvomex.Detal.Server.Domain.Sales.Exceptions;

public class CannotCreateSaleDocumentException : DetalErrorCodeException
{
    public CannotCreateSaleDocumentException(string message, int errorCode) : base(message, errorCode)
    {
    }
}
