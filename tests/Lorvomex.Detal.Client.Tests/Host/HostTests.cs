/*
 * Starts the real client host once per test class through HostFixture, on a free loopback port.
 * The tests check that the host serves the Blazor Server page and hub, and that it renders the
 * login screen with its own services.
 */
using Lorvomex.Detal.Windows.Client.Host;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Xunit;

namespace Lorvomex.Detal.Client.Tests.Host;

public sealed class HostFixture : IAsyncLifetime
{
    public WebApplication App { get; private set; } = null!;
    public HttpClient Http { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        // Port 0 lets the system pick a free port. App.Urls holds the bound address only after
        // StartAsync.
        App = ClientHost.Build(["--urls", "http://127.0.0.1:0"]);
        await App.StartAsync();
        Http = new HttpClient { BaseAddress = new Uri(App.Urls.First()) };
    }

    public async Task DisposeAsync()
    {
        Http.Dispose();
        await App.StopAsync();
        await App.DisposeAsync();
    }
}

/// <summary>
/// IClassFixture shares one started host among all tests of the class.
/// </summary>
public class HostTests(HostFixture host) : IClassFixture<HostFixture>
{
    [Fact]
    public async Task Host_serves_index_page_and_blazor_hub()
    {
        var page = await host.Http.GetStringAsync("/");
        Assert.Contains("<div id=\"app\">", page);
        Assert.Contains("_framework/blazor.server.js", page);
        // The page must load the server script, not the WebView one.
        Assert.DoesNotContain("blazor.webview.js", page);
        (await host.Http.GetAsync("_framework/blazor.server.js")).EnsureSuccessStatusCode();
        // A POST to the negotiate endpoint that returns a connection token shows that the SignalR
        // hub is mapped.
        var negotiate = await host.Http.PostAsync("_blazor/negotiate?negotiateVersion=1", null);
        Assert.Contains("connectionToken", await negotiate.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task App_renders_login_screen_with_host_services()
    {
        // There is no HTTP request here, so the NavigationManager gets its base and current URI
        // set by hand before App is rendered.
        await using var scope = host.App.Services.CreateAsyncScope();
        var baseUri = host.Http.BaseAddress!.ToString();
        ((IHostEnvironmentNavigationManager)scope.ServiceProvider.GetRequiredService<NavigationManager>()).Initialize(baseUri, baseUri);
        await using var renderer = new HtmlRenderer(scope.ServiceProvider, scope.ServiceProvider.GetRequiredService<ILoggerFactory>());
        // Rendering must run on the renderer's dispatcher.
        var html = await renderer.Dispatcher.InvokeAsync(async () => (await renderer.RenderComponentAsync<Common.UI.App>()).ToHtmlString());
        Assert.Contains("input-login", html);
        Assert.Contains("Zaloguj się", html);
    }
}
