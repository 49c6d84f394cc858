/*
 * Thrown when the VAT-rates cache cannot be filled from its query.
 */
namespace Lorvomex.Detal.Server.Infrastructure.Exceptions
{
    public class VatRatesCacheRefreshFailedException : Exception
    {
        public VatRatesCacheRefreshFailedException() : base("Nie udało się odświeżyć bufora stawek VAT.")
        {

        }
    }
}
