// Stand-in (compile only) for the WinForms BlazorWebView control of Microsoft.AspNetCore.Components.WebView.WindowsForms,
// which is not served here: only the members the Windows client's Program and FormMain use. It renders nothing;
// stubs/Lorvomex.Detal.Windows.Client.Host does BlazorWebView's part on this machine.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebView.WindowsForms;
using Microsoft.Web.WebView2.WinForms;

namespace Microsoft.AspNetCore.Components.WebView.WindowsForms
{
    public class BlazorWebView : System.Windows.Forms.Control
    {
        public string? HostPage { get; set; }
        public IServiceProvider Services { get; set; } = default!;
        public RootComponentsCollection RootComponents { get; } = new();
        public event EventHandler<BlazorWebViewInitializedEventArgs>? BlazorWebViewInitialized;
    }

    public class RootComponentsCollection : List<(Type ComponentType, string Selector)>
    {
        public void Add<TComponent>(string selector) where TComponent : IComponent => Add((typeof(TComponent), selector));
    }
}

namespace Microsoft.AspNetCore.Components.WebView
{
    public class BlazorWebViewInitializedEventArgs : EventArgs
    {
        public WebView2 WebView { get; internal set; } = default!;
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlazorWebViewServiceCollectionExtensions
    {
        public static IServiceCollection AddWindowsFormsBlazorWebView(this IServiceCollection services) => services.AddBlazorWebView();
    }
}
