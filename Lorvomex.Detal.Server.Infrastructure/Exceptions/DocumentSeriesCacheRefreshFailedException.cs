/*
 * Thrown when the document-series cache cannot be filled from its query.
 */
namespace Lorvomex.Detal.Server.Infrastructure.Exceptions
{
    public class DocumentSeriesCacheRefreshFailedException : Exception
    {
        public DocumentSeriesCacheRefreshFailedException():base("Nie udało się odświeżyć bufora listy serii typów dokumentów.") 
        { 

        }
    }
}
