/*
 * Creates UDP sockets bound to one local address on a port the system picks (port 0).
 * CreateManagementClient returns a broadcast-enabled socket. CreateOutClient returns one connected
 * to the given address at fixed port 5010, which becomes its default remote host for sends. Each
 * call opens a new socket, and the caller owns and disposes it.
 */
using System.Net;
using System.Net.Sockets;

namespace zaltelin.Payments.PePUDP.Services
{
    public class UdpClientFactory
    {
        private IPAddress localAddress;

        public UdpClientFactory(IPAddress localAddress)
        {
            this.localAddress = localAddress;
        }

        public UdpClient CreateManagementClient()
        {
            return new UdpClient(new IPEndPoint(localAddress, 0))
            {
                EnableBroadcast = true
            };
        }

        public UdpClient CreateOutClient(IPAddress destAddress)
        {
            UdpClient client = new UdpClient(new IPEndPoint(localAddress, 0));

            client.Connect(new IPEndPoint(destAddress, 5010));

            return client;
        }
    }
}
