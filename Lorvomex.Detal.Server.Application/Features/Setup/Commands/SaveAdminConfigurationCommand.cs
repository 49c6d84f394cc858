/*
 * MediatR request pairing an admin user name, set once in the constructor, with an optional new
 * password, answered by an IResult.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Setup.Commands;

public class SaveAdminConfigurationCommand : IRequest<IResult>
{
    public string UserName { get; }
    public string? NewPassword { get; init; }

    public SaveAdminConfigurationCommand(string userName)
    {
        UserName = userName;
    }
}
