/*
 * Builds the application's root render tree directly in code rather than from markup. A cascading
 * authentication state wraps a router that finds routable components in this component's assembly.
 * A matched route renders through an authorization-aware route view with MainLayout as the default
 * layout. An address with no route renders a fixed message inside the same layout.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;

namespace Lorvomex.Detal.Common.UI;

public class App : ComponentBase
{
    [Inject]
    private IReceiptQueueService ReceiptQueue { get; set; } = null!;
    [Inject]
    private IOSKService OSKService { get; set; } = null!;
    [Inject]
    private INavigationService NavigationService { get; set; } = null!;
    [Inject]
    private IWaiterService WaiterService { get; set; } = null!;
    [Inject]
    private IDialogMessageService DialogMessageService { get; set; } = null!;
    [Inject]
    private IMediator Mediator { get; set; } = null!;
    [Inject]
    private IBarcodeScannerService BarcodeScanner { get; set; } = null!;
    [Inject]
    private IWebApplicationStyleSupplier StyleSupplier { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Cascading authentication state sits outermost so that AuthorizeRouteView, further down
        // the tree, receives the authentication state it checks. Sequence numbers are fixed per
        // call site, which lets the renderer diff frames; they must stay unique and unchanged
        // between renders.
        builder.OpenComponent<CascadingAuthenticationState>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(routerBuilder =>
        {
            routerBuilder.OpenComponent<Router>(2);
            // GetType() returns the runtime type, so the router scans the assembly of the actual
            // component instance for routable pages.
            routerBuilder.AddComponentParameter(3, "AppAssembly", GetType().Assembly);
            // The router passes the matched RouteData into this fragment, and it is forwarded
            // unchanged to AuthorizeRouteView, which applies authorization before showing the
            // page.
            routerBuilder.AddAttribute(4, "Found", (RenderFragment<RouteData>)(routeData => foundBuilder =>
            {
                foundBuilder.OpenComponent<AuthorizeRouteView>(5);
                foundBuilder.AddComponentParameter(6, "RouteData", routeData);
                foundBuilder.AddComponentParameter(7, "DefaultLayout", typeof(MainLayout));
                foundBuilder.CloseComponent();
            }));
            // Used when no page matches the address; the message is still wrapped in MainLayout,
            // so the keyboards and waiter remain available.
            routerBuilder.AddAttribute(8, "NotFound", (RenderFragment)(notFoundBuilder =>
            {
                notFoundBuilder.OpenComponent<LayoutView>(9);
                notFoundBuilder.AddComponentParameter(10, "Layout", typeof(MainLayout));
                notFoundBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    contentBuilder.AddMarkupContent(12, "<p>Sorry, there's nothing at this address.</p>");
                }));
                notFoundBuilder.CloseComponent();
            }));
            routerBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
