/*
 * Renders one filled MudButton holding a single icon, with an optional inline background colour
 * and margin set by the parent, and passes its clicks on to the parent's OnClick callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MudBlazor.Utilities;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;

namespace Lorvomex.Detal.Common.UI.Components;

public class SquaredButton : ComponentBase
{
    [Inject]
    private IReceiptQueueService ReceiptQueue { get; set; } = default!;
    [Inject]
    private IOSKService OSKService { get; set; } = default!;
    [Inject]
    private INavigationService NavigationService { get; set; } = default!;
    [Inject]
    private IWaiterService WaiterService { get; set; } = default!;
    [Inject]
    private IDialogMessageService DialogMessageService { get; set; } = default!;
    [Inject]
    private MediatR.IMediator Mediator { get; set; } = default!;
    [Inject]
    private IBarcodeScannerService BarcodeScanner { get; set; } = default!;
    [Inject]
    private IWebApplicationStyleSupplier StyleSupplier { get; set; } = default!;

    [Parameter]
    public string? Icon { get; set; }

    [Parameter]
    public string? BackgroundColor { get; set; }
    [Parameter]
    public string? Margin { get; set; }
    [Parameter]
    public EventCallback<MouseEventArgs> OnClick { get; set; }

    /// <summary>
    /// Rebuilt on every render, and a declaration is added only when its parameter is non-blank.
    /// With BackgroundColor "red" and Margin null, only the background-color declaration is
    /// emitted; with both blank the style is empty.
    /// </summary>
    private string UserCSS
    {
        get
        {
            StyleBuilder styleBuilder = StyleBuilder.Empty();
            styleBuilder = styleBuilder.AddStyle("background-color", BackgroundColor, !string.IsNullOrWhiteSpace(BackgroundColor));
            styleBuilder = styleBuilder.AddStyle("margin", Margin, !string.IsNullOrWhiteSpace(Margin));
            return styleBuilder.Build();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");

        builder.OpenComponent<MudButton>(1);
        builder.AddComponentParameter(2, "Class", "squaredButton");
        builder.AddComponentParameter(3, "Style", UserCSS);
        builder.AddComponentParameter(4, "Variant", Variant.Filled);
        // Wrapping the parent's EventCallback with this as receiver raises the parent's handler on
        // click; if the parent set no OnClick, the default callback does nothing.
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudIcon>(0);
            // Icon is null when the parent gives no Icon parameter, and it reaches MudIcon
            // unchanged.
            content.AddComponentParameter(1, "Icon", Icon);
            content.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
