namespace Lorvomex.Detal.Server.Domain.Sales.Exceptions;

/// <summary>
/// Message-only exception. Callers supply the whole text.
/// </summary>
public class WarehouseDocumentNotIssuedException : Exception
{
    public WarehouseDocumentNotIssuedException(string message) : base(message)
    { }
}
