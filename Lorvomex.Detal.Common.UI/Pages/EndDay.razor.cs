/*
 * Renders an end-of-day screen by building its Blazor render tree by hand: a heading, a centred
 * grid of two tiles and a trailing spacer item. The first tile switches to the settlements page
 * through the navigation service. The second logs the user out: it shows the waiter, sends a
 * logout command through the mediator, logs off the current company, returns to the application
 * root and then hides the waiter.
 */
using Lorvomex.Detal.Common.Application.Features.Auth.Commands;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Components;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Microsoft.AspNetCore.Components.Web;

namespace Lorvomex.Detal.Common.UI.Pages;

public class EndDay : ComponentBase
{
    /// <summary>
    /// Goes through the app's navigation service by page enum rather than by URL, unlike
    /// LogOutAsync.
    /// </summary>
    private void buttonSettlements_Clicked()
    {
        NavigationService.Navigate(ApplicationPage.Settlements);
    }


    [Inject]
    private IReceiptQueueService ReceiptQueue { get; set; }

    [Inject]
    private IOSKService OSKService { get; set; }

    [Inject]
    private INavigationService NavigationService { get; set; }

    [Inject]
    private IWaiterService WaiterService { get; set; }

    [Inject]
    private IDialogMessageService DialogMessageService { get; set; }

    [Inject]
    private MediatR.IMediator Mediator { get; set; }

    [Inject]
    public NavigationManager NavigationManager { get; set; }

    [Inject]
    public ICurrentCompanyService CurrentCompanyService { get; set; }

    [Inject]
    private IBarcodeScannerService BarcodeScanner { get; set; }

    [Inject]
    private IWebApplicationStyleSupplier StyleSupplier { get; set; }

    /// <summary>
    /// Called from the logout tile. If the mediator call throws, LogOff and navigation are skipped
    /// and the exception reaches the event callback, but the finally block still hides the waiter,
    /// so the screen is not left blocked.
    /// </summary>
    private async Task LogOutAsync()
    {
        try
        {
            WaiterService.ShowWaiter();
            await Mediator.Send(new LogoutCommand());
            // Runs only after the logout command has completed, so company state is cleared after
            // the command's work is done.
            CurrentCompanyService.LogOff();
            // An empty relative URI resolves against the base URI, so this lands on the
            // application's root page.
            NavigationManager.NavigateTo("");
        }
        finally
        {
            WaiterService.HideWaiter();
        }
    }

    /// <summary>
    /// Sequence numbers are literal and continue across the helper fragments (0–44). Blazor diffs
    /// frames by these numbers, so each call site must keep its number and any new frame needs an
    /// unused one.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "width:100%; height:100%; max-height: 100%;");
        builder.AddAttribute(2, "b-px3p4a9nfg");
        builder.OpenComponent<MudItem>(3);
        builder.AddComponentParameter(4, "Class", "content");
        // The nested fragments are built lazily by MudItem when it renders its ChildContent, not
        // during this call.
        builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildContent);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(6);
        builder.AddComponentParameter(7, "Class", "header");
        builder.AddAttribute(8, "ChildContent", (RenderFragment)BuildHeader);
        builder.CloseComponent();
        builder.AddMarkupContent(14, "\r\n        ");

        builder.OpenComponent<MudGrid>(15);
        builder.AddComponentParameter(16, "Spacing", 3);
        builder.AddComponentParameter(17, "Justify", Justify.Center);
        builder.AddAttribute(18, "ChildContent", (RenderFragment)BuildTiles);
        builder.CloseComponent();
        builder.AddMarkupContent(40, "\r\n        ");

        builder.OpenComponent<MudItem>(41);
        builder.AddComponentParameter(42, "Class", "spacer");
        // The lone character gives the spacer item content so it is not rendered empty.
        builder.AddAttribute(43, "ChildContent", (RenderFragment)(spacer => spacer.AddContent(44, ".")));
        builder.CloseComponent();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(9);
        builder.AddComponentParameter(10, "Class", "endDayInfo");
        builder.AddComponentParameter(11, "Typo", Typo.h6);
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(13, "Zakończ dzień")));
        builder.CloseComponent();
    }

    /// <summary>
    /// Each tile sits in an xs=4 item, so the two tiles take a third of the row each, and
    /// Justify.Center in BuildContent centres them.
    /// </summary>
    private void BuildTiles(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(19);
        builder.AddComponentParameter(20, "xs", 4);
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<Tile>(22);
            item.AddComponentParameter(23, "Height", "20%");
            item.AddComponentParameter(24, "Width", "100%");
            item.AddComponentParameter(25, "ButtonCaption", "Przejdź do rozliczeń");
            item.AddComponentParameter(26, "Title", "Przejdź do rozliczeń");
            item.AddComponentParameter(27, "Icon", CustomIcons.Calculator24);
            // Passing this as the receiver makes the component re-render after the handler
            // finishes. The Action cast selects the synchronous overload.
            item.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, (Action)buttonSettlements_Clicked));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(29, "\r\n            ");

        builder.OpenComponent<MudItem>(30);
        builder.AddComponentParameter(31, "xs", 4);
        builder.AddAttribute(32, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<Tile>(33);
            item.AddComponentParameter(34, "Height", "20%");
            item.AddComponentParameter(35, "Width", "100%");
            item.AddComponentParameter(36, "ButtonCaption", "Wyloguj się");
            item.AddComponentParameter(37, "Title", "Wyloguj z POS");
            item.AddComponentParameter(38, "Icon", CustomIcons.Logout);
            // The Func<Task> cast selects the async overload, so the event callback awaits the
            // whole logout before re-rendering.
            item.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, (Func<Task>)LogOutAsync));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
