/*
 * Answers a query for the fiscal printer protocols the application offers. It returns a fixed list
 * of display names paired with Protocol values. Nothing is read from storage or hardware, so the
 * list and its order are the same on every call.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Common.Application.Features.Settings.Queries;
using Lorvomex.Detal.Common.Application.Features.Settings.Responses;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.DAL.DTO;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection.PortableExecutable;
using System.Threading;
using System.Threading.Tasks;
using LiteDB;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Local.Settings;

public class RetrieveFiscalProtocolsQueryHandler(
    ILogger<AddEditSettingCommandHandler> logger
    ) : IRequestHandler<RetrieveFiscalProtocolsQuery, IResult<List<RetrieveFiscalProtocolsQueryResponse>>>
{
    public async Task<IResult<List<RetrieveFiscalProtocolsQueryResponse>>> Handle(
        RetrieveFiscalProtocolsQuery query,
        CancellationToken cancellationToken)
    {
        try
        {
            // Entries reach the caller in this order: Posnet, Novitus, Elzab. Offering another
            // protocol means adding an element here.
            return await Result<List<RetrieveFiscalProtocolsQueryResponse>>.SuccessAsync(new List<RetrieveFiscalProtocolsQueryResponse>
            {
                new()
                {
                    // FriendlyName is free display text, and the Protocol value is what identifies
                    // the choice.
                    FriendlyName = "Posnet Online",
                    Protocol = Protocol.Posnet
                },
                new ()
                {
                    FriendlyName = "Novitus",
                    Protocol = Protocol.Novitus
                },
                new()
                {
                    FriendlyName = "ElzabSTX",
                    Protocol = Protocol.Elzab
                }

            });
        }
        catch (Exception ex)
        {
            // This is reached only if building the list or the result throws, because no I/O
            // happens above.
            logger.LogError(ex, $"Wystąpił błąd podczas pobierania dostępnych protokołów");
            return await Result<List<RetrieveFiscalProtocolsQueryResponse>>.FailAsync(ex.Message);
        }
    }
}
