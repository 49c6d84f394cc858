/*
 * Immutable MediatR request carrying one workstation id; its handler answers with an IResult.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Workstations.Commands;

public record DeleteWorkstationCommand(int Id) : IRequest<IResult>;
