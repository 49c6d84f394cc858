/*
 * Renders the application's top bar as a Blazor component built by hand in BuildRenderTree, with
 * navigation buttons first and management buttons after a spacer. Each button's underline class
 * and disabled flag are computed from NavigationService.SelectedPage at render time, so the bar
 * shows the current page only after it re-renders, which RefreshMe lets other code request. Clicks
 * go through EventCallbacks to handlers that mostly just navigate. Settings first checks a
 * permission and may open an elevation dialog, end-of-day becomes a logout when the screen is
 * blocked, and exit asks for confirmation before logging out and ending the process.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Features.Auth.Commands;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Models;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Common.UI.Components;

public class TopBarMenu : ComponentBase
{
    /// <summary>
    /// Inline SVG markup passed straight to MudIcon's Icon for the card index button, where the
    /// other buttons take a CustomIcons value.
    /// </summary>
    private const string CardIndexIcon = "<rect fill=\"none\" fill-rule=\"evenodd\" height=\"24\" width=\"24\"/><path d=\"M13,9.5h5v-2h-5V9.5z M13,16.5h5v-2h-5V16.5z M19,21H5c-1.1,0-2-0.9-2-2V5 c0-1.1,0.9-2,2-2h14c1.1,0,2,0.9,2,2v14C21,20.1,20.1,21,19,21z M6,11h5V6H6V11z M7,7h3v3H7V7z M6,18h5v-5H6V18z M7,14h3v3H7V14z\" fill-rule=\"evenodd\"/>";

    /// <summary>
    /// Shared class string for every button drawn by RenderManagementButton.
    /// </summary>
    private const string ManagementButtonCss = "managmentButtonColors topBarManagmentButton";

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

    [Inject]
    public IUserSettings UserSettings { get; set; } = null!;

    [Inject]
    public ICurrentCompanyService CurrentCompanyService { get; set; } = null!;

    [Inject]
    public NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    private ICurrentUserPermission CurrentUserPermission { get; set; } = null!;

    [Inject]
    private IApplicationState ApplicationState { get; set; } = null!;

    /// <summary>
    /// When false, the card index button is left out of the render tree entirely rather than shown
    /// disabled.
    /// </summary>
    [Parameter]
    public bool CanOpenCardIndex { get; set; }

    private void Sell() =>
        NavigationService.Navigate(ApplicationPage.Sell);

    /// <summary>
    /// Opens the categories page with no search phrase and with the search mode taken from the
    /// user's settings.
    /// </summary>
    private void Categories() =>
        NavigationService.Navigate(ApplicationPage.Categories, new()
        {
            { "SearchPhrase", null },
            { "CurrentMode", UserSettings.CategorySearchMode }
        });

    private void CardIndex() =>
        NavigationService.Navigate(ApplicationPage.CardIndex);

    private void Info() =>
        NavigationService.Navigate(ApplicationPage.Info);

    private void GiftCards() =>
        NavigationService.Navigate(ApplicationPage.GiftCards);

    /// <summary>
    /// The || short-circuits, so a user who already holds Access_Managment navigates without seeing
    /// the dialog. Otherwise the elevation dialog decides, and a cancel leaves the current page
    /// unchanged.
    /// </summary>
    private async Task Settings()
    {
        bool permission = await CurrentUserPermission.HasAccessAsync(Permission.Access_Managment)
            || await UpgradeUserPermission(Permission.Access_Managment);

        if (!permission)
        {
            return;
        }

        NavigationService.Navigate(ApplicationPage.Settings);
    }

    private void BlockScreen() =>
        NavigationService.Navigate(ApplicationPage.BlockedScreen);

    /// <summary>
    /// Settings and info include this in their disabled state, so both are greyed out on the
    /// blocked screen. The end-of-day button does not include it and stays enabled there.
    /// </summary>
    private bool IsScreenBlocked => NavigationService.SelectedPage == ApplicationPage.BlockedScreen;

    private bool EndDayDisabled => NavigationService.SelectedPage == ApplicationPage.EndDay;
    private bool SettingsDisabled => NavigationService.SelectedPage == ApplicationPage.Settings || IsScreenBlocked;
    private bool InfoDisabled => NavigationService.SelectedPage == ApplicationPage.Info || IsScreenBlocked;

    /// <summary>
    /// Each CSS property adds the underline class when the selected page belongs to that button's
    /// section. For example, on ProductDetails the products button is underlined while the sell
    /// button stays plain.
    /// </summary>
    private string SellButtonCss => NavigationService.SelectedPage switch
    {
        ApplicationPage.Sell => "topBarMenuItems topBarMenuItemsUnderlne",
        _ => "topBarMenuItems"
    };

    private string ProductButtonCss => NavigationService.SelectedPage switch
    {
        ApplicationPage.Categories => "topBarMenuItems topBarMenuItemsUnderlne",
        ApplicationPage.ProductsOfCategory => "topBarMenuItems topBarMenuItemsUnderlne",
        ApplicationPage.ProductDetails => "topBarMenuItems topBarMenuItemsUnderlne",
        _ => "topBarMenuItems"
    };

    /// <summary>
    /// The card index button also stays highlighted on pages reached from it, such as contractors,
    /// sale documents, partial return and payments.
    /// </summary>
    private string CardIndexButtonCss => NavigationService.SelectedPage switch
    {
        ApplicationPage.CardIndex => "topBarMenuItems topBarMenuItemsUnderlne",
        ApplicationPage.Contractors => "topBarMenuItems topBarMenuItemsUnderlne",
        ApplicationPage.SaleDocuments => "topBarMenuItems topBarMenuItemsUnderlne",
        ApplicationPage.PartialReturn => "topBarMenuItems topBarMenuItemsUnderlne",
        ApplicationPage.Payments => "topBarMenuItems topBarMenuItemsUnderlne",
        _ => "topBarMenuItems"
    };

    private string GiftCardButtonCss => NavigationService.SelectedPage switch
    {
        ApplicationPage.GiftCards => "topBarMenuItems topBarMenuItemsUnderlne",
        _ => "topBarMenuItems"
    };

    /// <summary>
    /// The same button serves two roles: from the blocked screen it logs the user out, and from any
    /// other page it opens the end-of-day page.
    /// </summary>
    private async Task EndDay()
    {
        if (NavigationService.SelectedPage == ApplicationPage.BlockedScreen)
        {
            await LogOutAsync();
        }
        else
        {
            NavigationService.Navigate(ApplicationPage.EndDay);
        }
    }

    private async Task Exit()
    {
        DialogResult result = await DialogMessageService.ShowQuestionDialog(CustomizableDialogType.Information, "Czy na pewno chcesz zamknąć aplikację?", "Zamykanie aplikacji", "Tak", "Nie");

        await Task.Delay(10);

        // Only a confirmed answer sends the logout command and then ends the process with exit
        // code 0. A cancelled dialog leaves everything as it was.
        if (!result.Canceled)
        {
            await Mediator.Send(new LogoutCommand());
            Environment.Exit(0);
        }
    }

    /// <summary>
    /// The waiter is hidden in finally, so a failing logout command does not leave it on screen.
    /// Navigating to an empty relative URI goes to the application's base address without forcing a
    /// full reload.
    /// </summary>
    private async Task LogOutAsync()
    {
        try
        {
            WaiterService.ShowWaiter();

            await Mediator.Send(new LogoutCommand());
            CurrentCompanyService.LogOff();

            NavigationManager.NavigateTo("", false, false);
        }
        finally
        {
            WaiterService.HideWaiter();
        }
    }

    private async Task<bool> UpgradeUserPermission(Permission permission)
    {
        // Scanned barcodes cannot add products while the dialog is open. The previous flag is
        // restored in finally whether the dialog is confirmed, cancelled or throws.
        bool previousState = ApplicationState.CanAddProductFromScannedBarCode;
        ApplicationState.CanAddProductFromScannedBarCode = false;
        try
        {
            DialogParameters dialogParameters = new();
            // The permission reaches the dialog through its Permission parameter. Using nameof
            // keeps this key in step if that property is renamed.
            dialogParameters.Add(nameof(UpgradeUserDialog.Permission), permission);

            // Backdrop clicks are turned off, so the dialog closes only through its own result.
            var result = await DialogMessageService.ShowNotification<UpgradeUserDialog>(null, dialogParameters, new DialogOptions()
            {
                BackdropClick = false,
                NoHeader = true
            }).Result;

            if (result.Canceled)
            {
                return false;
            }
        }
        finally
        {
            ApplicationState.CanAddProductFromScannedBarCode = previousState;
        }

        // Reached only when the dialog returned a result that was not cancelled.
        return true;
    }

    /// <summary>
    /// The computed CSS and disabled properties are read only while rendering, so callers use this
    /// to redraw the bar after the selected page changes.
    /// </summary>
    public void RefreshMe()
    {
        StateHasChanged();
    }

    /// <summary>
    /// Builds a div holding a MudPaper at elevation 25, whose content is a MudToolBar, and hands
    /// the toolbar's children to RenderToolBar.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.OpenComponent<MudPaper>(1);
        builder.AddAttribute(2, "Elevation", 25);
        builder.AddAttribute(3, "Class", "topBarMainCointainer");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudToolBar>(5);
            paper.AddAttribute(6, "Class", "topBarMainCointainer");
            paper.AddAttribute(7, "ChildContent", (RenderFragment)RenderToolBar);
            paper.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderToolBar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudImage>(0);
        builder.AddAttribute(1, "id", "detal-topbar-logo");
        builder.AddAttribute(2, "Class", "topBarMenuImage");
        builder.AddAttribute(3, "Src", "_content/Lorvomex.Detal.Common.UI/images/LorvomexDetalLogo.svg");
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n");

        // Each button gets its own region at a spaced sequence number. This lets the conditional
        // card index button at 30 appear or vanish without shifting the sequence numbers of the
        // buttons after it.
        RenderMenuButton(builder, 10, "main-menu-sell-button", SellButtonCss,
            EventCallback.Factory.Create<MouseEventArgs>(this, Sell), CustomIcons.ShoppingCart, null, " Sprzedaż", null);
        builder.AddMarkupContent(11, "\r\n");

        RenderMenuButton(builder, 20, "main-menu-products-button", ProductButtonCss,
            EventCallback.Factory.Create<MouseEventArgs>(this, Categories), CustomIcons.ShoppingTag, null, "Towary", null);

        if (CanOpenCardIndex)
        {
            RenderMenuButton(builder, 30, "main-menu-card-index-button", CardIndexButtonCss,
                EventCallback.Factory.Create<MouseEventArgs>(this, CardIndex), CardIndexIcon, Color.Primary, "Kartoteki", null);
        }

        RenderMenuButton(builder, 40, "main-menu-giftcards-button", GiftCardButtonCss,
            EventCallback.Factory.Create<MouseEventArgs>(this, GiftCards), CustomIcons.GiftCard, null, "Karty podarunkowe", "margin-left:3px");
        builder.AddMarkupContent(41, "\r\n");

        // The spacer pushes the management buttons that follow to the far side of the toolbar.
        builder.OpenComponent<MudSpacer>(50);
        builder.CloseComponent();
        builder.AddMarkupContent(51, "\r\n");

        RenderManagementButton(builder, 60, "main-menu-info-button", InfoDisabled,
            EventCallback.Factory.Create<MouseEventArgs>(this, Info), CustomIcons.Info);
        builder.AddMarkupContent(61, "\r\n");

        RenderManagementButton(builder, 70, "main-menu-settings-button", SettingsDisabled,
            EventCallback.Factory.Create<MouseEventArgs>(this, Settings), CustomIcons.Settings);
        builder.AddMarkupContent(71, "\r\n");

        RenderManagementButton(builder, 80, "main-menu-endday-button", EndDayDisabled,
            EventCallback.Factory.Create<MouseEventArgs>(this, EndDay), CustomIcons.Logout);
        builder.AddMarkupContent(81, "\r\n");

        RenderManagementButton(builder, 90, "main-menu-logout-button", IsScreenBlocked,
            EventCallback.Factory.Create<MouseEventArgs>(this, BlockScreen), CustomIcons.Lock);
        builder.AddMarkupContent(91, "\r\n");

        // The exit button is never disabled, even on the blocked screen.
        RenderManagementButton(builder, 100, "main-menu-exit-button", false,
            EventCallback.Factory.Create<MouseEventArgs>(this, Exit), CustomIcons.Close);
    }

    /// <summary>
    /// While the screen is blocked, every navigation button is disabled and drawn at half opacity,
    /// whichever page it leads to.
    /// </summary>
    private void RenderMenuButton(RenderTreeBuilder builder, int sequence, string id, string css,
        EventCallback<MouseEventArgs> onClick, string icon, Color? iconColor, string label, string? labelStyle)
    {
        // OpenRegion starts a new sequence space, which is why the inner numbers 0 to 16 can
        // repeat across calls.
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudButton>(0);
        builder.AddAttribute(1, "id", id);
        builder.AddAttribute(2, "Class", css);
        builder.AddAttribute(3, "OnClick", onClick);
        builder.AddAttribute(4, "Disabled", IsScreenBlocked);
        builder.AddAttribute(5, "Style", IsScreenBlocked ? "opacity:50%" : "");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudIcon>(7);
            content.AddAttribute(8, "Icon", icon);
            // The Color attribute is set only when a colour is given; in this component only the
            // card index button passes one.
            if (iconColor.HasValue)
            {
                content.AddAttribute(9, "Color", iconColor.Value);
            }
            content.CloseComponent();
            content.AddMarkupContent(10, "\r\n");
            content.OpenComponent<MudText>(11);
            // An extra label style is likewise given only by the gift cards button.
            if (labelStyle != null)
            {
                content.AddAttribute(12, "Style", labelStyle);
            }
            content.AddAttribute(13, "Typo", Typo.body1);
            content.AddAttribute(14, "Color", Color.Primary);
            content.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, label)));
            content.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Management buttons carry only an icon, a filled variant and a disabled flag from the caller.
    /// Unlike RenderMenuButton, they do not check IsScreenBlocked themselves.
    /// </summary>
    private static void RenderManagementButton(RenderTreeBuilder builder, int sequence, string id, bool disabled,
        EventCallback<MouseEventArgs> onClick, string icon)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudButton>(0);
        builder.AddAttribute(1, "id", id);
        builder.AddAttribute(2, "Disabled", disabled);
        builder.AddAttribute(3, "Class", ManagementButtonCss);
        builder.AddAttribute(4, "OnClick", onClick);
        builder.AddAttribute(5, "Variant", Variant.Filled);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudIcon>(7);
            content.AddAttribute(8, "Icon", icon);
            content.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
