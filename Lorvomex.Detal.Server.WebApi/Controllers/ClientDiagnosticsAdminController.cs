/*
 * Serves stored client diagnostics bundles as zip downloads to cookie-authenticated callers
 * holding ProtoRoleManage. ClientDiagnosticsStorage resolves a workstation and bundle id to a file
 * path.
 */
using Microsoft.AspNetCore.Mvc;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.WebApi.Diagnostics;

namespace Lorvomex.Detal.Server.WebApi.Controllers;

[Route("api/admin/client-diagnostics")]
[ApiController]
[CookieAuthorize(Permission.ProtoRoleManage)]
public sealed class ClientDiagnosticsAdminController : ControllerBase
{
    private readonly ClientDiagnosticsStorage storage;

    public ClientDiagnosticsAdminController(ClientDiagnosticsStorage storage)
    {
        this.storage = storage;
    }

    [HttpGet("{workstationId:int}/{bundleId}")]
    public IActionResult Download(int workstationId, string bundleId)
    {
        // A workstation and bundle pair the storage cannot resolve answers 404 before any file is
        // opened.
        if (!storage.TryGetBundlePath(workstationId, bundleId, out var path))
            return NotFound();

        var fileName = $"diagnostyka-{workstationId}-{bundleId}.zip";
        // Range processing is on, so clients can resume a download or fetch part of a large
        // bundle.
        return PhysicalFile(path, "application/zip", fileName, true);
    }
}
