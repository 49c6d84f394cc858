/*
 * MediatR request asking whether a user name and password pair grants the given Permission, with
 * the answer returned as an IResult.
 */
using Lorvomex.Detal.Server.Shared.Wrappers;
using MediatR;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Auth.Queries;

public record HasPermissionByPasswordQuery(string UserName, string Password, Permission Permission)
    : IRequest<IResult>;
