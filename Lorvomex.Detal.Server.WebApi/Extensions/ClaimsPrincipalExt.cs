/*
 * Extension that reads the NameIdentifier claim of a principal as an integer user id.
 */
using System.Security.Claims;

namespace Lorvomex.Detal.Server.WebApi.Extensions;

public static class ClaimsPrincipalExt
{
    public static int UserId(this ClaimsPrincipal principal)
    {
        if (principal == null)
        {
            throw new ArgumentNullException(nameof(principal));
        }

        // TryParse leaves userId at 0 when the claim is absent or not an integer, so callers get 0
        // instead of an exception.
        _ = int.TryParse(principal.FindFirstValue(ClaimTypes.NameIdentifier), out int userId);
        return userId;
    }
}
