/*
 * Holds one connection's configured and connected flags plus optional details, and turns them into
 * a status text. Not configured is checked first, then not connected, and only a connected entry
 * shows the details in parentheses.
 */
using Lorvomex.Detal.Common.Application.Interfaces;

namespace Lorvomex.Detal.Common.Infrastructure.Services
{
    internal class ConnectionInfo : IConnectionInfo
    {
        public bool Configured { get; set; }
        public bool Connected { get; set; }
        public string? DetailsInfo { get; set; }
        public string Info
        {
            get
            {
                if (!Configured)
                    return "Brak konfiguracji";
                if (!Connected)
                    return "Błąd połączenia";

                return DetailsInfo is null
                    ? "Połączono"
                    : "Połączono (" + DetailsInfo + ")";
            }
        }
    }
}
