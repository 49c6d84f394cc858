/*
 * MediatR request carrying SQL server, user, password and database name values, all set through
 * the constructor and read-only afterwards; its handler answers with an IResult.
 */
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Setup.Commands;

public class SaveDbConfigurationCommand : IRequest<IResult>
{
    public string SqlServer { get; }
    public string SqlUser { get; }
    public string SqlPassword { get; }
    public string DbName { get; }

    public SaveDbConfigurationCommand(
        string sqlServer,
        string sqlUser,
        string sqlPassword,
        string dbName)
    {
        SqlServer = sqlServer;
        SqlUser = sqlUser;
        SqlPassword = sqlPassword;
        DbName = dbName;
    }
}
