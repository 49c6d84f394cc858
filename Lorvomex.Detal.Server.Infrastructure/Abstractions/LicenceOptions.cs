/*
 * Configuration holding the "Licence" section name and a Key string.
 */
namespace Lorvomex.Detal.Server.Infrastructure.Abstractions;

public class LicenceOptions
{
    public const string Licence = "Licence";
    public string Key { get; set; }
}
