/*
 * MediatR request naming one product group to delete by its identifier. Its reply is an IResult.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Products.Commands;

public class DeleteProductGroupCommand(int elementId) : IRequest<IResult>
{
    public int ElementId { get; } = elementId;
}
