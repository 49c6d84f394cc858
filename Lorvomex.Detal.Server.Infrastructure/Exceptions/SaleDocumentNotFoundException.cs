namespace Lorvomex.Detal.Server.Infrastructure.Exceptions;

/// <summary>
/// Exception thrown when a sale document is not found by ID
/// </summary>
public class SaleDocumentNotFoundException : Exception
{
    /// <summary>
    /// The ID appears only in the message text; no separate property holds it.
    /// </summary>
    public SaleDocumentNotFoundException(int id)
        : base($"Nie znaleziono dokumentu sprzedaży o ID {id}.")
    {
    }
}
