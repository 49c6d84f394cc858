using System.Net.Http.Headers;
using Lorvomex.Detal.Common.Application.Features.Diagnostics.Commands;
using Lorvomex.Detal.Common.Infrastructure.Services;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Diagnostics;

// Wysyła logi z ostatnich 7 dni jako paczkę ZIP (pole formularza "archive").
public class UploadClientLogsCommandHandler(IHttpClientFactory httpClientFactory, ClientLogBundleService logBundleService, ILogger<UploadClientLogsCommandHandler> logger)
    : ApiHandler<UploadClientLogsCommand, UploadClientLogsResponse>(httpClientFactory, logger, (x, r, ct) =>
    {
        /// <summary>
        /// The bundle covers the last 7 days. StreamContent disposes the stream when it is disposed
        /// itself.
        /// </summary>
        var archive = new StreamContent(logBundleService.CreateBundle(TimeSpan.FromDays(7)));
        archive.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
        /// <summary>
        /// The file name uses local time in the pattern yyyyMMdd-HHmmss.
        /// </summary>
        var form = new MultipartFormDataContent { { archive, "archive", $"client-logs-{DateTime.Now:yyyyMMdd-HHmmss}.zip" } };
        return x.PostAsync("/api/Diagnostics/client-logs", form, ct);
    });
