/*
 * Thrown when the document-types cache cannot be filled from its query.
 */
namespace Lorvomex.Detal.Server.Infrastructure.Exceptions
{
    public class DocumentTypesCacheRefreshFailedException : Exception
    {
        public DocumentTypesCacheRefreshFailedException():base("Nie udało się odświeżyć bufora listy typów dokumentów.") 
        { 

        }
    }
}
