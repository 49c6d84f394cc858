/*
 * MediatR request identifying the label to delete only by its integer Id.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;
namespace Lorvomex.Detal.Server.Application.Features.Common.Commands
{
    public record DeleteLabelCommand(int Id) : IRequest<IResult>
    {
    }
}
