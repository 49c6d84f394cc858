/*
 * Builds the current workstation from the "wri" and "wrn" claims. A missing or non-numeric "wri"
 * gives Id 0, and a missing "wrn" gives a null name.
 */
using System.Security.Claims;

namespace Lorvomex.Detal.Server.Auth.Abstractions;

public record CurrentWorkstation(int Id, string? MachineName)
{
    internal static CurrentWorkstation Create(ClaimsPrincipal principal)
    {
        int id = int.TryParse(principal.FindFirstValue("wri"), out int i) ? i : 0;
        string? machineName = principal.FindFirstValue("wrn");
        return new(id, machineName);
    }
}
