namespace Lorvomex.Detal.Server.Infrastructure.Exceptions;

/// <summary>
/// Exception thrown when attempting to perform an operation that requires a sale document to be issued
/// </summary>
public class SaleDocumentNotIssuedException : Exception
{
    /// <summary>
    /// The document ID is recorded only inside the message, not as a property.
    /// </summary>
    public SaleDocumentNotIssuedException(int id)
        : base($"Dokument o ID {id} nie został jeszcze wystawiony.")
    {
    }
}
