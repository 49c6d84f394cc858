/*
 * Hosts every routed page together with the MudBlazor providers, a waiter spinner with its
 * overlay, and two drawers holding an on-screen text keyboard and a numeric keyboard. After the
 * first render it hands .NET references to itself and to the barcode scanner service to the script
 * side. Script code can then call ShowKeyboard, ShowNumericKeyboard and HideKeyboard, and the
 * layout also subscribes to the waiter service's show and hide events. Key presses from both
 * keyboards are sent back to the script's OSK functions one at a time under a shared semaphore.
 * The open flags drive the drawers' Open parameters, and OSKService events are raised after each
 * change of keyboard state.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Components;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Common.UI;

public class MainLayout : LayoutComponentBase
{
    [Inject]
    private IMediator Mediator { get; set; } = null!;
    [Inject]
    private IJSRuntime JS { get; set; } = null!;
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
    private IBarcodeScannerService BarcodeScanner { get; set; } = null!;
    [Inject]
    private IWebApplicationStyleSupplier StyleSupplier { get; set; } = null!;

    private DotNetObjectReference<MainLayout>? mainLayoutRef;
    private DotNetObjectReference<IBarcodeScannerService>? scannerServiceRef;

    /// <summary>
    /// The count of one makes both click handlers wait on each other, so the interop calls for
    /// consecutive key presses never overlap.
    /// </summary>
    private SemaphoreSlim semaphore;

    public bool openKeyboard { get; set; } = false;

    public bool openNumericKeyboard { get; set; } = false;

    public bool showDecimals { get; set; } = false;

    public bool showWaiter { get; set; } = false;

    public Components.Keyboard KeyboardRef { get; set; }

    /// <summary>
    /// Makes the focus-disabling script call happen once per layout instance; the numeric flag
    /// below does the same for the numeric keyboard.
    /// </summary>
    private bool keyboardAlreadyShown = false;

    private bool numericKeyboardAlreadyShown = false;

    public MainLayout()
    {
        semaphore = new SemaphoreSlim(1);
    }

    /// <summary>
    /// The key value is matched case-insensitively: "Enter" goes to OSK.enter, "BACK" to
    /// OSK.backspace, and anything else, for example "a", goes to OSK.sendKey("a"). A null value
    /// throws inside the try block, so the finally still releases the semaphore.
    /// </summary>
    public async Task keyboardButton_Clicked(string keyboardValue)
    {
        await semaphore.WaitAsync();

        try
        {
            if (keyboardValue.ToLower() == "enter")
            {
                await JS.InvokeVoidAsync("OSK.enter", keyboardValue);
            }
            else if (keyboardValue.ToLower() == "back")
            {
                await JS.InvokeVoidAsync("OSK.backspace", keyboardValue);
            }
            else
            {
                await JS.InvokeVoidAsync("OSK.sendKey", keyboardValue);
            }
        }
        finally
        {
            semaphore.Release();
        }
    }

    /// <summary>
    /// Uses the same mapping and the same semaphore as the text keyboard, so presses from the two
    /// keyboards are handled one after another.
    /// </summary>
    public async Task numericKeyboardButton_Clicked(string keyboardValue)
    {
        await semaphore.WaitAsync();

        try
        {
            if (keyboardValue.ToLower() == "enter")
            {
                await JS.InvokeVoidAsync("OSK.enter", keyboardValue);
            }
            else if (keyboardValue.ToLower() == "back")
            {
                await JS.InvokeVoidAsync("OSK.backspace", keyboardValue);
            }
            else
            {
                await JS.InvokeVoidAsync("OSK.sendKey", keyboardValue);
            }
        }
        finally
        {
            semaphore.Release();
        }
    }

    /// <summary>
    /// Interop and event subscription happen only on the first render, because later renders would
    /// register the references again and add duplicate waiter handlers.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender == true)
        {
            mainLayoutRef = DotNetObjectReference.Create(this);
            scannerServiceRef = DotNetObjectReference.Create(BarcodeScanner);
            await JS.InvokeVoidAsync("OSK.setMainLayout", mainLayoutRef);
            await JS.InvokeVoidAsync("BarcodeScanner.setScannerService", scannerServiceRef);
            WaiterService.OnShowWaiter += ShowWaiter;
            WaiterService.OnHideWaiter += HideWaiter;
        }
    }

    private bool NumericKeyboardShowAdditionalButton { get; set; } = false;

    private string? NumericKeyboardAdditionalButtonText { get; set; }

    private string? NumericKeyboardAdditionalButtonIcon { get; set; }

    private EventCallback AdditionalActionClick { get; set; }

    /// <summary>
    /// Called from script through the layout reference. It returns early while the text keyboard is
    /// open, so KeyboardShown is raised only when the keyboard actually opens. Opening it closes
    /// the numeric drawer.
    /// </summary>
    [JSInvokable]
    public async Task ShowKeyboard()
    {
        if (openKeyboard == true) return;

        openKeyboard = true;
        openNumericKeyboard = false;

        StateHasChanged();

        if (keyboardAlreadyShown == false)
        {
            await JS.InvokeVoidAsync("OSK.disableFocusForKeyboard");
            keyboardAlreadyShown = true;
        }

        OSKService.RaiseKeyboardShown();
    }

    /// <summary>
    /// Subscribers to OSKService fill a fresh options object for the field id before any state
    /// changes; its additional-button settings are then copied into the fields the numeric keyboard
    /// renders. The decimal key depends on the pattern: "0.00" or "0,00" shows it, while a null
    /// pattern or a pattern with neither character hides it.
    /// </summary>
    [JSInvokable]
    public async Task ShowNumericKeyboard(string pattern, string id)
    {
        var options = new KeyboardShowingOptions();
        OSKService.RaiseNumericKeyboardShowing(id, options);

        NumericKeyboardShowAdditionalButton = options.ShowAdditionAction;
        NumericKeyboardAdditionalButtonText = options.AdditionalActionText;
        NumericKeyboardAdditionalButtonIcon = options.AdditionalActionIcon;
        AdditionalActionClick = options.AdditionalActionClick;

        showDecimals = pattern != null && (pattern.Contains(',') || pattern.Contains('.'));


        // When the numeric keyboard is already open, for example as focus moves to another numeric
        // field, it only re-renders with the new options and does not raise NumericKeyboardShown
        // again.
        if (openNumericKeyboard == true)
        {
            StateHasChanged();
            return;
        }

        openNumericKeyboard = true;
        openKeyboard = false;

        StateHasChanged();

        if (numericKeyboardAlreadyShown == false)
        {
            await JS.InvokeVoidAsync("OSK.disableFocusForNumericKeyboard");
            numericKeyboardAlreadyShown = true;
        }

        OSKService.RaiseNumericKeyboardShown();
    }

    [JSInvokable]
    public void HideKeyboard()
    {
        // Returns when neither keyboard is open, so KeyboardHidden is raised only when a keyboard
        // was actually closed.
        if ((openKeyboard == true || openNumericKeyboard == true) == false) return;

        openKeyboard = false;
        openNumericKeyboard = false;

        StateHasChanged();

        OSKService.RaiseKeyboardHidden();
    }

    /// <summary>
    /// ShowWaiter and HideWaiter handle the waiter service's events; they re-render only when the
    /// flag actually changes.
    /// </summary>
    public void ShowWaiter()
    {
        if (showWaiter == true)
            return;

        showWaiter = true;
        StateHasChanged();
    }

    public void HideWaiter()
    {
        if (showWaiter == false)
            return;

        showWaiter = false;
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudThemeProvider>(0);
        builder.AddComponentParameter(1, "Theme", StyleSupplier.MudBlazorTheme);
        builder.CloseComponent();

        builder.OpenComponent<MudSnackbarProvider>(3);
        builder.CloseComponent();

        builder.OpenComponent<MudPopoverProvider>(4);
        builder.CloseComponent();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "page appMainContainer");

        builder.OpenComponent<MudDialogProvider>(7);
        builder.CloseComponent();

        builder.OpenElement(9, "main");
        builder.OpenElement(10, "article");
        builder.AddAttribute(11, "class", "content px-4 ");
        // Body holds the content of the routed page, with the spinner and overlay rendered after
        // it in the same article.
        builder.AddContent(12, Body);

        if (showWaiter)
        {
            builder.OpenComponent<MudProgressCircular>(13);
            builder.AddComponentParameter(14, "Class", "progress-center");
            builder.AddComponentParameter(15, "Size", Size.Large);
            builder.AddComponentParameter(16, "Color", Color.Primary);
            builder.AddComponentParameter(17, "Indeterminate", true);
            builder.CloseComponent();
        }

        builder.OpenComponent<MudOverlay>(18);
        builder.AddComponentParameter(19, "Style", "z-index:0;");
        builder.AddComponentParameter(20, "DarkBackground", true);
        builder.AddComponentParameter(21, "Visible", showWaiter);
        // When the overlay reports a change of visibility, showWaiter takes the new value, so the
        // spinner and overlay stay in step.
        builder.AddComponentParameter(22, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => showWaiter = value));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<MudDrawerContainer>(24);
        builder.AddComponentParameter(25, "Class", "KeyboardContainer");
        builder.AddAttribute(26, "ChildContent", (RenderFragment)(drawerBuilder =>
        {
            drawerBuilder.OpenComponent<MudDrawer>(27);
            drawerBuilder.AddComponentParameter(28, "Width", "100vw");
            drawerBuilder.AddComponentParameter(29, "Height", "33vh");
            drawerBuilder.AddComponentParameter(30, "Overlay", false);
            drawerBuilder.AddComponentParameter(31, "Anchor", Anchor.Bottom);
            drawerBuilder.AddComponentParameter(32, "Elevation", 5);
            drawerBuilder.AddComponentParameter(33, "Variant", DrawerVariant.Temporary);
            drawerBuilder.AddComponentParameter(34, "Open", openKeyboard);
            // When the drawer closes itself, openKeyboard takes the new value; this path sets only
            // the field and raises no OSKService event.
            drawerBuilder.AddComponentParameter(35, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => openKeyboard = value));
            drawerBuilder.AddAttribute(36, "ChildContent", (RenderFragment)(keyboardBuilder =>
            {
                keyboardBuilder.OpenComponent<Components.Keyboard>(37);
                keyboardBuilder.AddComponentParameter(38, "OnKeyboardButtonClick", EventCallback.Factory.Create<string>(this, keyboardButton_Clicked));
                // After rendering, KeyboardRef holds the rendered Keyboard instance.
                keyboardBuilder.AddComponentReferenceCapture(39, value => KeyboardRef = (Components.Keyboard)value);
                keyboardBuilder.CloseComponent();
            }));
            drawerBuilder.CloseComponent();

            drawerBuilder.OpenComponent<MudDrawer>(41);
            drawerBuilder.AddComponentParameter(42, "Width", "20%");
            drawerBuilder.AddComponentParameter(43, "Overlay", false);
            drawerBuilder.AddComponentParameter(44, "Anchor", Anchor.Right);
            drawerBuilder.AddComponentParameter(45, "Elevation", 0);
            drawerBuilder.AddComponentParameter(46, "Variant", DrawerVariant.Temporary);
            drawerBuilder.AddComponentParameter(47, "Open", openNumericKeyboard);
            drawerBuilder.AddComponentParameter(48, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => openNumericKeyboard = value));
            drawerBuilder.AddAttribute(49, "ChildContent", (RenderFragment)(keyboardBuilder =>
            {
                keyboardBuilder.OpenComponent<Components.NumericKeyboard>(50);
                // showDecimals and the additional-button fields hold whatever ShowNumericKeyboard
                // last set, so they are passed to the numeric keyboard on each render.
                keyboardBuilder.AddComponentParameter(51, "ShowDecimalSeparator", showDecimals);
                keyboardBuilder.AddComponentParameter(52, "OnKeyboardItemClick", EventCallback.Factory.Create<string>(this, numericKeyboardButton_Clicked));
                keyboardBuilder.AddComponentParameter(53, "ShowAdditionalButton", NumericKeyboardShowAdditionalButton);
                keyboardBuilder.AddComponentParameter(54, "AdditionalButtonText", NumericKeyboardAdditionalButtonText);
                keyboardBuilder.AddComponentParameter(55, "AdditionalButtonIcon", NumericKeyboardAdditionalButtonIcon);
                // Wraps the callback copied from the options in the most recent
                // ShowNumericKeyboard call.
                keyboardBuilder.AddComponentParameter(56, "OnAdditionalButtonClick", EventCallback.Factory.Create(this, AdditionalActionClick));
                keyboardBuilder.CloseComponent();
            }));
            drawerBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
