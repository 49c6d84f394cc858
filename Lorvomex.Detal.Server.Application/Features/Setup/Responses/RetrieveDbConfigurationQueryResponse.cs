/*
 * Init-only holder for the SQL server, user, password and database name returned by
 * RetrieveDbConfigurationQuery.
 */
namespace Lorvomex.Detal.Server.Application.Features.Setup.Responses;

public class RetrieveDbConfigurationQueryResponse
{
    public string SqlServer { get; init; }
    public string SqlUser { get; init; }
    public string SqlPassword { get; init; }
    public string DbName { get; init; }
}
