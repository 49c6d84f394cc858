/*
 * Thrown when the settings cache cannot be filled from its query.
 */
namespace Lorvomex.Detal.Server.Infrastructure.Exceptions
{
    public class SettingsCacheRefreshFailedException : Exception
    {
        public SettingsCacheRefreshFailedException():base("Nie udało się odświeżyć bufora listy ustawień.") 
        { 

        }
    }
}
