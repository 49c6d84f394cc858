/*
 * MediatR request whose handler returns a SaveWorkstationCommandResponse wrapped in IResult.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Workstations.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Workstations.Commands;

public class SaveWorkstationCommand : IRequest<IResult<SaveWorkstationCommandResponse>>
{
    /// <summary>
    /// default! only silences nullable warnings, so the value stays null unless an initializer sets
    /// it.
    /// </summary>
    public string MachineName { get; init; } = default!;
}
