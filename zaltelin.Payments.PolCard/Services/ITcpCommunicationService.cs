using zaltelin.Payments.Abstractions.Interfaces;
using System;
using System.Net;
using System.Threading.Tasks;

namespace zaltelin.Payments.PolCard.Services
{
    /// <summary>
    /// Interfejs serwisu komunikacji TCP z terminalem PolCard.
    /// </summary>
    public interface ITcpCommunicationService
    {
        /// <summary>
        /// Status połączenia TCP.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Inicjalizuje połączenie TCP z terminalem.
        /// </summary>
        Task<bool> InitializeAsync(
            IPAddress terminalInterface,
            int terminalPort,
            IPAddress localInterface = null,
            int? localPort = null,
            IProgress<string> progress = null);

        /// <summary>
        /// Wysyła dane i czeka na odpowiedź (odbiera wiadomość).
        /// </summary>
        Task<string> SendDataAsync(byte[] data, ILogger logger);

        /// <summary>
        /// Returns only a success flag, unlike SendDataAsync, which returns reply text.
        /// </summary>
        Task<bool> SendOnlyAsync(byte[] data, ILogger logger);

        /// <summary>
        /// Reads a message without sending anything first, so it can follow SendOnlyAsync.
        /// </summary>
        Task<string> ReceiveMessage(ILogger logger);

        /// <summary>
        /// Zamyka połączenie TCP.
        /// </summary>
        bool Close();
    }
}
