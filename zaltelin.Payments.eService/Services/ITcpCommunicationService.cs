/*
 * Contract for the terminal link. InitializeAsync takes the terminal address and port, an optional
 * local address, port and progress reporter, and reports success as a bool. SendDataAsync takes
 * bytes and a logger and yields a string.
 */
using zaltelin.Payments.Abstractions.Interfaces;
using System;
using System.Net;
using System.Threading.Tasks;

namespace zaltelin.Payments.eService.Services
{
    public interface ITcpCommunicationService
    {
        Task<bool> InitializeAsync(IPAddress terminalInterface, int terminalPort, IPAddress localInterface = null, int? localPort = null, IProgress<string> progress = null);
        Task<string> SendDataAsync(byte[] data, ILogger logger);
        bool Close();
        bool IsConnected { get; }
    }
}
