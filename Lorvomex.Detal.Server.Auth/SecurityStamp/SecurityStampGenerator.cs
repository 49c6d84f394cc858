/*
 * Makes a new security stamp: a random GUID as upper-case text.
 */
namespace Lorvomex.Detal.Server.Auth.SecurityStamp;

public static class SecurityStampGenerator
{
    public static string Generate()
     => Guid.NewGuid().ToString().ToUpper();
}
