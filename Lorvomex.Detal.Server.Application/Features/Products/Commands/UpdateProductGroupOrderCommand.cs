/*
 * MediatR command to set a product group's order; the primary constructor's values are copied into
 * get-only properties.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Products.Commands;

public class UpdateProductGroupOrderCommand(int elementId, int order) : IRequest<IResult>
{
    public int ElementId { get; } = elementId;
    public int Order { get; } = order;
}
