/*
 * Lists the machine's IPv4 addresses on usable network adapters, each paired with a stable Guid
 * and the adapter name. Handle walks every adapter the runtime reports and drops those that
 * IsSupportedInterface rejects. It then emits one entry per IPv4 unicast address, and
 * GetInterfaceId supplies the Guid. Any exception discards the partial list and returns a failed
 * result.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Common.Application.Features.Settings.Queries;
using Lorvomex.Detal.Common.Application.Features.Settings.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LiteDB;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Local.Settings
{
    public class RetrieveLocalInterfacesQueryHandler(
        ILogger<AddEditSettingCommandHandler> logger) :
        IRequestHandler<RetrieveLocalInterfacesQuery, IResult<List<RetrieveLocalInterfacesQueryResponse>>>
    {
        public async Task<IResult<List<RetrieveLocalInterfacesQueryResponse>>> Handle(
            RetrieveLocalInterfacesQuery query,
            CancellationToken cancellationToken)
        {
            try
            {
                var interfaces = new List<RetrieveLocalInterfacesQueryResponse>();
                var adapters = NetworkInterface.GetAllNetworkInterfaces();

                foreach (var adapter in adapters)
                {
                    if (!IsSupportedInterface(adapter))
                    {
                        continue;
                    }

                    var ipAddresses = adapter.GetIPProperties().UnicastAddresses;

                    foreach (var ipAddress in ipAddresses)
                    {
                        // Only IPv4 addresses are kept, and IPv6 addresses on the same adapter are
                        // ignored. An adapter with two IPv4 addresses yields two entries that
                        // share one InterfaceID and name.
                        if (ipAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            interfaces.Add(new RetrieveLocalInterfacesQueryResponse
                            {
                                InterfaceID = GetInterfaceId(adapter.Id),
                                InterfaceName = adapter.Name,
                                IPAddress = ipAddress.Address
                            });
                        }
                    }
                }

                return await Result<List<RetrieveLocalInterfacesQueryResponse>>.SuccessAsync(interfaces);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"Wystąpił błąd podczas obsługiwania AddEditSettingCommand");
                return await Result<List<RetrieveLocalInterfacesQueryResponse>>.FailAsync(ex.Message);
            }

        }
        /// <summary>
        /// Accepts an adapter only when it is up and is either Wi-Fi or Ethernet. On Android it
        /// also accepts any other adapter that is up, unless it is loopback or tunnel.
        /// </summary>
        private static bool IsSupportedInterface(NetworkInterface networkInterface)
        {
            // użyj tylko rzeczywistych interfejsów i takich które są obsługiwane przez aplikacje 
            if (networkInterface.OperationalStatus != OperationalStatus.Up)
            {
                return false;
            }

            if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
            networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
            {
                return true;
            }

            // For example, an up loopback adapter is rejected on every platform. An up adapter of
            // some other non-tunnel type passes only when running on Android.
            return OperatingSystem.IsAndroid() && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                   networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel;
        }

        /// <summary>
        /// Returns the adapter id itself when it parses as a Guid. Otherwise it derives a Guid from
        /// a SHA-256 hash of the id's UTF-8 bytes, so the same id string maps to the same Guid on
        /// every call.
        /// </summary>
        private static Guid GetInterfaceId(string interfaceId)
        {
            if (Guid.TryParse(interfaceId, out Guid nativeGuidForInterfaceId))
            {
                // ten komputer ma dostęp do interfejsu, którego identyfikator jest opakowany w prawidłowy format GUID
                return nativeGuidForInterfaceId;
            }

            // w przypadku platform takich jak Android web view generuje obecnie śmieci.
            // Wariant użyty tutaj dostarcza wymaganych informacji w oparciu o wyniki działania funkcji skrótu deterministycznego.

            var inputBytes = Encoding.UTF8.GetBytes(interfaceId);
            var hashBytes = SHA256.HashData(inputBytes);
            // A SHA-256 hash is 32 bytes and this Guid constructor takes exactly 16, so only the
            // first half is used. An id such as "wlan0", which does not parse as a Guid, goes down
            // this path.
            return new Guid(hashBytes.AsSpan().Slice(0, 16));
        }
    }

}
