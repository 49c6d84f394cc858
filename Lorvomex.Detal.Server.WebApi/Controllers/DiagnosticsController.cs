/*
 * Accepts a diagnostics archive uploaded as a multipart form by the current workstation. It
 * streams the archive into ClientDiagnosticsStorage under that workstation's id and returns the
 * storage receipt with 201. Failures become statuses by exception type: too large gives 413 and
 * malformed data gives 400. Storage I/O or access errors and other unexpected errors give 503
 * after logging, while a cancellation propagates unhandled.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.WebApi.Diagnostics;

namespace Lorvomex.Detal.Server.WebApi.Controllers;

[Route("api/[controller]")]
[ApiController]
[JwtAuthorize]
public sealed class DiagnosticsController : ControllerBase
{
    private readonly ClientDiagnosticsStorage storage;
    private readonly ICurrentWorkstationService currentWorkstationService;
    private readonly ILogger<DiagnosticsController> logger;

    public DiagnosticsController(
        ClientDiagnosticsStorage storage,
        ICurrentWorkstationService currentWorkstationService,
        ILogger<DiagnosticsController> logger)
    {
        this.storage = storage;
        this.currentWorkstationService = currentWorkstationService;
        this.logger = logger;
    }

    [HttpPost("client-logs")]
    [RequestSizeLimit(101L * 1024 * 1024)]
    [RequestFormLimits(MultipartBodyLengthLimit = 101L * 1024 * 1024)]
    [ProducesResponseType<ClientLogBundleReceipt>(StatusCodes.Status201Created)]
    public async Task<IActionResult> UploadClientLogs(
        [FromForm] IFormFile archive,
        CancellationToken cancellationToken)
    {
        // Null covers a form without a file field named archive, and an empty file is refused as
        // well.
        if (archive is null || archive.Length == 0)
        {
            return BadRequest();
        }

        var workstation = currentWorkstationService.Workstation();

        // An unresolved workstation or a non-positive id ends with 401 before anything is stored,
        // since StoreAsync is given that id.
        if (workstation is null || workstation.Id <= 0)
        {
            return Unauthorized();
        }

        try
        {
            // await using disposes the upload stream once StoreAsync finishes or throws.
            await using var stream = archive.OpenReadStream();
            var receipt = await storage.StoreAsync(stream, workstation.Id, cancellationToken);

            return StatusCode(StatusCodes.Status201Created, receipt);
        }
        catch (ArchiveTooLargeException)
        {
            return StatusCode(StatusCodes.Status413PayloadTooLarge);
        }
        catch (InvalidDataException)
        {
            return BadRequest();
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            logger.LogError(
                exception,
                "Nie udało się zapisać paczki diagnostycznej stanowiska {WorkstationId}",
                workstation.Id);

            return StatusCode(StatusCodes.Status503ServiceUnavailable);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            logger.LogError(
                exception,
                "Nieoczekiwany błąd magazynu paczek diagnostycznych stanowiska {WorkstationId}",
                workstation.Id);

            return StatusCode(StatusCodes.Status503ServiceUnavailable);
        }
    }
}
