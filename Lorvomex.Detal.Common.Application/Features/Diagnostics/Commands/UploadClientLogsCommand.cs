/*
 * Parameterless sealed record requesting a client log upload; the response record reports the
 * bundle id and the UTC time it was received.
 */
using System;
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Application.Features.Diagnostics.Commands;

public sealed record UploadClientLogsCommand : IRequest<IResult<UploadClientLogsResponse>>;

public sealed record UploadClientLogsResponse(
    string BundleId,
    DateTime ReceivedAtUtc);
