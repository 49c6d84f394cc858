/*
 * Answers a query for the character encodings the printer can be set to. It returns a fixed list
 * that pairs a display name with a PageCoding value. The list is built in code on each call, so it
 * never depends on stored settings or a connected device.
 */
using zaltelin.Fiscalization.Abstractions.Enums;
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

public class RetrievePageCodingQueryHandler(
    ILogger<AddEditSettingCommandHandler> logger
    ) : IRequestHandler<RetrievePageCodingQuery, IResult<List<RetrievePageCodingQueryResponse>>>
{
    public async Task<IResult<List<RetrievePageCodingQueryResponse>>> Handle(
        RetrievePageCodingQuery query,
        CancellationToken cancellationToken)
    {
        try
        {
            // Entries reach the caller in this order: Mazovia, Windows-1250, Latin-2.
            return await Result<List<RetrievePageCodingQueryResponse>>.SuccessAsync(new List<RetrievePageCodingQueryResponse>
            {
                new ()
                {
                    // CodingName is display text only, and PageCoding carries the value from the
                    // fiscalization library's enum.
                    CodingName = "Mazovia",
                    PageCoding = PageCoding.DrukarkaMazovia
                },
                new ()
                {
                    CodingName = "Windows-1250",
                    PageCoding = PageCoding.DrukarkaWindows1250
                },
                new ()
                {
                    CodingName = "Latin-2",
                    PageCoding = PageCoding.DrukarkaLatin2
                }

            });
        }
        catch (Exception ex)
        {
            // This is reached only if constructing the list or the result throws. The exception
            // message is passed back in the failed result.
            logger.LogError(ex, $"Wystąpił błąd podczas pobierania kodowań drukarki");
            return await Result<List<RetrievePageCodingQueryResponse>>.FailAsync(ex.Message);
        }
    }
}
