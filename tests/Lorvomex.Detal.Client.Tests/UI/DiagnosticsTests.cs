/*
 * Writes a uniquely named file into the client log-bundle service's log directory and starts a
 * peer that accepts the upload. The peer opens the "archive" form file as a zip, records its entry
 * names and answers 201 with a receipt. The test clicks "send logs" on Settings, confirms, and
 * then checks that the message shows the receipt's bundle id. It also checks that the archive
 * carried the written log and a manifest. The log file is deleted in finally, even when an
 * assertion fails.
 */
using System.IO.Compression;
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Infrastructure.Services;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Pages;
using Lorvomex.Detal.Server.WebApi.Diagnostics;
using Xunit;

namespace Lorvomex.Detal.Client.Tests.UI;

// Ustawienia: "Wyślij logi" wysyła paczkę logów klienta na serwer firmy (127.0.0.1) i pokazuje identyfikator paczki.
public class DiagnosticsTests : ScreenContext
{
    [Fact]
    public async Task Send_logs_uploads_the_log_bundle_and_shows_the_bundle_id_returned_by_the_server()
    {
        var logs = ctx.Services.GetRequiredService<ClientLogBundleService>().LogDirectory;
        // CreateDirectory returns the existing directory if there is one. The Guid-based name
        // keeps this file distinct from any other log already there.
        var log = Path.Combine(Directory.CreateDirectory(logs).FullName, $"test-{Guid.NewGuid():N}.log");
        await File.WriteAllTextAsync(log, "Błąd połączenia z drukarką");
        var entries = new List<string>();
        await using var server = await Peer(s => s.MapPost("/api/Diagnostics/client-logs", async (HttpRequest r) =>
        {
            // The upload is read as a multipart form. The zip is opened straight from the
            // "archive" file's stream, and only the entry names are kept.
            using var zip = new ZipArchive((await r.ReadFormAsync()).Files["archive"]!.OpenReadStream());
            entries.AddRange(zip.Entries.Select(e => e.Name));
            // The 201 status and the receipt's bundle id are what the client turns into the
            // confirmation message asserted below.
            return Results.Json(new ClientLogBundleReceipt("20260102-K3-0001", new DateTime(2026, 1, 2)), statusCode: 201);
        }));
        var company = ctx.Services.GetRequiredService<ICurrentCompanyService>();
        (company.CompanyId, company.APIUri) = (1, new Uri(server.Urls.First()));
        try
        {
            var screen = ctx.Render<Settings>();
            screen.FindAll("button").Single(b => b.TextContent.Contains("Wyślij logi")).Click();
            // Sending logs asks for confirmation first, so the Yes button in the dialog host must
            // be clicked.
            dialogs.WaitForElement(".buttonYes").Click();

            dialogs.WaitForAssertion(() => Assert.Contains("Logi zostały wysłane. Identyfikator paczki: 20260102-K3-0001",
                dialogs.FindComponent<MessageDialog>().Markup), TimeSpan.FromSeconds(5));
            Assert.Contains(Path.GetFileName(log), entries);
            Assert.Contains("manifest.json", entries);
        }
        finally
        {
            File.Delete(log);
        }
    }
}
