/*
 * Configuration holding the "DemoMode" section name and a single Enable flag.
 */
namespace Lorvomex.Detal.Server.Infrastructure.Abstractions;

public class DemoModeOptions
{
    public const string DemoMode = "DemoMode";
    
    public bool Enable { get; set; }
}
