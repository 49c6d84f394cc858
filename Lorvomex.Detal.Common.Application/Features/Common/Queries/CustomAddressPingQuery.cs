/*
 * MediatR query that pings an optional API address and expects a PongResponse; ApiUri is settable
 * and may be left null.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using System;

namespace Lorvomex.Detal.Common.Application.Features.Common.Queries
{
    public class CustomAddressPingQuery : IRequest<IResult<PongResponse>>
    {
        public Uri? ApiUri { get; set; }
    }
}
