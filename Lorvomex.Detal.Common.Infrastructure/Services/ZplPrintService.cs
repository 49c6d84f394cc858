/*
 * Sends raw ZPL text to a network label printer over TCP, using the host and port taken from the
 * URL.
 */
using System.Net.Sockets;

namespace Lorvomex.Detal.Common.Infrastructure.Services
{
    public class ZplPrintService : IZplPrintService
    {
        static int DEFAULT_PORT = 9100;

        public async Task PrintAsync(string url, string zpl)
        {
            using TcpClient client = new();

            try
            {
                // A null url becomes an empty string, which the Uri constructor rejects with a
                // UriFormatException.
                var uri = new Uri(url ?? string.Empty);

                var ipAddress = uri.Host;
                var port = uri.IsDefaultPort ? DEFAULT_PORT : uri.Port;

                await client.ConnectAsync(ipAddress, port);

                await using StreamWriter writer = new(client.GetStream());

                await writer.WriteAsync(zpl);
                await writer.FlushAsync();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                client?.Close();
            }
        }
    }
}
