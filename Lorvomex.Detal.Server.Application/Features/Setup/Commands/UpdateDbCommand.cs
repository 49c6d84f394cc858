/*
 * MediatR request whose four optional init-only strings (client number, and account manager name,
 * phone and email) are answered with an IResult.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Setup.Commands;

public class UpdateDbCommand : IRequest<IResult>
{
    public string? ClientNumber { get; init; }
    public string? AccountManagerName { get; init; }
    public string? AccountManagerPhone { get; init; }
    public string? AccountManagerEmail { get; init; }
}
