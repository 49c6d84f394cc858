/*
 * Describes which HTTP and HTTPS listeners are wanted, under the "Hosting" section name. Default()
 * gives a fallback of HTTP on port 5001 with HTTPS off.
 */
namespace Lorvomex.Detal.Server.Infrastructure.Abstractions;

public class HostingOptions
{
    public static string  Hosting => "Hosting";
    public HttpOptions Http { get; set; }
    public HttpsOptions Https { get; set; }

    /// <summary>
    /// The property pattern is false when Http or Https is null, so a missing object reads as
    /// disabled and callers need no null checks.
    /// </summary>
    public bool IsHttpEnabled => Http is { Enable: true };
    public bool IsHttpsEnabled => Https is { Enable: true };


    public static HostingOptions Default() =>
        new()
        {
            Http = new HttpOptions()
            {
                Enable = true,
                Port = 5001
            },
            Https = new HttpsOptions()
            {
                Enable = false
            }
        };
    
    
    public class HttpOptions
    {
        public bool Enable { get; set; }
        public int Port { get; set; }
    }
    public class HttpsOptions
    {
        public bool Enable { get; set; }
        public int Port { get; set; }
        public string File { get; set; }
        public string Pswd { get; set; }
    }
    
}
