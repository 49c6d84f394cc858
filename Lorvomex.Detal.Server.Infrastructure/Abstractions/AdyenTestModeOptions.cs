/*
 * Configuration holding the "AdyenTestMode" section name and a single Enable flag.
 */
namespace Lorvomex.Detal.Server.Infrastructure.Abstractions;

public class AdyenTestModeOptions
{
    public const string TestMode = "AdyenTestMode";
    public bool Enable { get; set; }
}
