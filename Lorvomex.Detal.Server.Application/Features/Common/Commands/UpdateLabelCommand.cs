/*
 * A MediatR request that carries a label's id, type, name, DPI, height, width and ZPL code for an
 * update, answered with an IResult.
 */
using MediatR;

using Lorvomex.Detal.Server.Shared.Wrappers;

using static Lorvomex.Detal.Server.Shared.WellKnown.AppEnums;

namespace Lorvomex.Detal.Server.Application.Features.Common.Commands;

public record UpdateLabelCommand(
    int Id,
    LabelType TypeOfLabel,
    string Name,
    int Dpi,
    int Height,
    int Width,
    string CodeZPL) : IRequest<IResult>;
