/*
 * A parameterless record request for a gift card configuration check, answered with a plain
 * IResult.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Common.Queries;
public record CheckGiftCardConfigurationQuery : IRequest<IResult>;
