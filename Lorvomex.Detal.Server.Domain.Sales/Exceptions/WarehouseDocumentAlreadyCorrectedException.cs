namespace Lorvomex.Detal.Server.Domain.Sales.Exceptions;

/// <summary>
/// Message-only exception. Callers supply the whole text.
/// </summary>
public class WarehouseDocumentAlreadyCorrectedException : Exception
{
    public WarehouseDocumentAlreadyCorrectedException(string message) : base(message)
    { }
}
