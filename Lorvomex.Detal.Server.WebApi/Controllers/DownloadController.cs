/*
 * Serves the Windows and Android client installers as file downloads from the SecureStaticFiles
 * folder under the content root. Both actions carry AllowAnonymous alongside the controller-level
 * JwtAuthorize attribute.
 */
using System.IO;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Lorvomex.Detal.Server.Auth.Attributes;

namespace Lorvomex.Detal.Server.WebApi.Controllers;

[Route("api/[controller]")]
[JwtAuthorize]
[ApiController]
public class DownloadController : ControllerBase
{
    private readonly IWebHostEnvironment webHostEnvironment;

    public DownloadController(IWebHostEnvironment webHostEnvironment)
    {
        this.webHostEnvironment = webHostEnvironment;
    }

    [HttpGet]
    [Route("Client/Windows")]
    [AllowAnonymous]
    public IActionResult WindowsClient()
        => DownloadClient("Instalator Lorvomex Detal.exe", "application/vnd.microsoft.portable-executable");

    [HttpGet]
    [Route("Client/Android")]
    [AllowAnonymous]
    public IActionResult AndroidClient()
        => DownloadClient("Instalator Lorvomex Detal.apk", "application/vnd.android.package-archive");

    private PhysicalFileResult DownloadClient(string fileName, string contentType)
    {
        // The file name comes only from the two actions' constant strings, never from the request.
        var filePath = Path.Combine(webHostEnvironment.ContentRootPath, "SecureStaticFiles", fileName);
        // Passing fileName as the download name makes the response an attachment saved under that
        // name, with the given content type.
        return PhysicalFile(filePath, contentType, fileName);
    }
}
