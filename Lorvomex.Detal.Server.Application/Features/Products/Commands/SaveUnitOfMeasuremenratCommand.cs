/*
 * Immutable MediatR command with unit-of-measurement settings for an element: weight and
 * volumetric flags, two converter factors and a decimals count.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Products.Commands;

public record SaveUnitOfMeasurementCommand(
    int ElementId,
    bool IsWeight,
    bool IsVolumetric,
    decimal Converter,
    decimal VolumetricConverter,
    int DecimalsNumber
) : IRequest<IResult>;
