/*
 * Positional record command that sets a sale document's send state by id and optionally its GUID;
 * omitting NewGuid passes null, and the reply wraps MediatR Unit, meaning no payload.
 */
using System;
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Application.Features.Receipts.Commands
{
    public record UpdateSaleDocumentCommand(int Id, SaleDocumentSendState NewSendState, Guid? NewGuid = null) : IRequest<IResult<Unit>>;
}
