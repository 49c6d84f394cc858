/*
 * Finds free local ports by comparing candidates against every port in use by UDP listeners, TCP
 * listeners and the local ends of active TCP connections, as reported by IPGlobalProperties.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace zaltelin.Fiscalization.NovitusOnline.Utils;

internal class PortUtil
{
    static IEnumerable<int> usedPorts() =>
        IPGlobalProperties
            .GetIPGlobalProperties()
            .GetActiveUdpListeners()
            .Select(x => x.Port)
            .Union(IPGlobalProperties
                .GetIPGlobalProperties()
                .GetActiveTcpListeners()
                .Select(x => x.Port)
            )
            .Union(IPGlobalProperties
                .GetIPGlobalProperties()
                .GetActiveTcpConnections()
                .Select(x => x.LocalEndPoint.Port)
            );

    public static int GetFirstFreePort(int startPort, int portsToCheck)
    {
        var availablePorts = Enumerable.Range(startPort, portsToCheck);

        // Gives the first port in the range that is not in use. For the range 9000 to 9009 with
        // 9000 and 9001 taken, the result is 9002. When every port is taken FirstOrDefault gives
        // 0, which is reported below as an exception.
        var firstFreePort = availablePorts.Except(usedPorts()).FirstOrDefault();

        if (firstFreePort == 0)
        {
            throw new System.Exception($"Nie udało się znaleźć wolnego portu w zakresie od {availablePorts.First()} do {availablePorts.Last()}");
        }

        return firstFreePort;
    }

    /// <summary>
    /// Takes a fresh snapshot of used ports on each call.
    /// </summary>
    public static bool CheckPort(int port) => !usedPorts().Contains(port);
}
