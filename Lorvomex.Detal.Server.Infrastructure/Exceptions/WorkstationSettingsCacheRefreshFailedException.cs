/*
 * Thrown when the workstation-settings cache cannot be refreshed, with a fixed message.
 */
namespace Lorvomex.Detal.Server.Infrastructure.Exceptions
{
    public class WorkstationSettingsCacheRefreshFailedException : Exception
    {
        public WorkstationSettingsCacheRefreshFailedException():base("Nie udało się odświeżyć bufora ustawień stacji roboczej.") 
        { 

        }
    }
}
