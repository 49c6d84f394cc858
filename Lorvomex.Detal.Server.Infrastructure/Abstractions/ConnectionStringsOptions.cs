/*
 * Configuration holding the "ConnectionStrings" section name and its Default string.
 */
namespace Lorvomex.Detal.Server.Infrastructure.Abstractions;


public class ConnectionStringsOptions
{
    public const string ConnectionStrings = "ConnectionStrings";
    public string Default { get; set; }
}
