/*
 * Lists the serial ports the application may use. It asks the serial connection factory for port
 * names, requests permission for each one and keeps only the ports that are granted.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Common.Application.Features.Settings.Queries;
using Lorvomex.Detal.Common.Application.Features.Settings.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LiteDB;
using zaltelin.Scale.Services;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Local.Settings;

public class RetrieveSerialPortsQueryHandler(
        ILogger<AddEditSettingCommandHandler> logger,
        ISerialConnectionFactory serialConnectionFactory
    ) : IRequestHandler<RetrieveSerialPortsQuery, IResult<List<RetrieveSerialPortsQueryResponse>>>
{
    public async Task<IResult<List<RetrieveSerialPortsQueryResponse>>> Handle(
        RetrieveSerialPortsQuery query,
        CancellationToken cancellationToken)
    {
        try
        {
            var ports = serialConnectionFactory.GetPortNames();
            List<RetrieveSerialPortsQueryResponse> availablePorts = new();

            // Permission requests run one after another, each awaited before the next starts, and
            // each receives the cancellation token.
            foreach (string port in ports)
            {
                // A port whose request returns false is left out without an error. An exception
                // from any request abandons the whole list and ends in the failure branch.
                if (await serialConnectionFactory.RequestPermissionAsync(port, cancellationToken))
                {
                    availablePorts.Add(new(port));
                }
            }

            // If there are no ports, or none is granted, the result is still a successful empty
            // list.
            return await Result<List<RetrieveSerialPortsQueryResponse>>.SuccessAsync(availablePorts);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"Wystąpił błąd podczas pobierania portów szeregowych");
            return await Result<List<RetrieveSerialPortsQueryResponse>>.FailAsync(ex.Message);
        }
    }
}
