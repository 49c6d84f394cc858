/*
 * MediatR request that carries a single machine name; its handler answers with the non-generic
 * wrapped IResult.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Workstations.Queries;

public class IsWorkstationExistByMachineNameQuery : IRequest<IResult>
{
    public string MachineName { get; }

    public IsWorkstationExistByMachineNameQuery(string machineName)
    {
        MachineName = machineName;
    }
}
