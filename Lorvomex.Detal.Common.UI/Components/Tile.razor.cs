/*
 * Renders a clickable card: a MudPaper holding a large icon, a centered title and a filled button.
 * Icon, Title, ButtonCaption and OnClick come from the parent as parameters. BuildRenderTree wraps
 * the paper in a div, and BuildPaperContent fills it in a fixed order: icon, title, button.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.ViewModels;

namespace Lorvomex.Detal.Common.UI.Components;

public class Tile : ComponentBase
{
    [Parameter]
    public EventCallback<MouseEventArgs> OnClick { get; set; }
    [Parameter]
    public string ButtonCaption { get; set; } = null!;
    [Parameter]
    public string Title { get; set; } = null!;

    [Parameter]
    public string Icon { get; set; } = null!;

    [Parameter, Category(CategoryTypes.FormComponent.Appearance)]
    public string? Height { get; set; } = null!;
    [Parameter, Category(CategoryTypes.FormComponent.Appearance)]
    public string? Width { get; set; } = null!;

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

    /// <summary>
    /// The paper's child content is passed as a method group, so BuildPaperContent runs each time
    /// the paper renders its content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.OpenComponent<MudPaper>(1);
        builder.AddComponentParameter(2, "Elevation", 1);
        // Flex column with centering stacks the icon, title and button vertically in the middle at
        // full width.
        builder.AddComponentParameter(3, "Class", "d-flex align-center justify-center flex-column mud-width-full py-8");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildPaperContent);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildPaperContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudIcon>(10);
        // The icon gets a fixed inline size, so every tile shows the same icon box whatever its
        // own width.
        builder.AddComponentParameter(11, "Style", "width:150px; height:250px;");
        builder.AddComponentParameter(12, "Icon", Icon);
        builder.CloseComponent();

        builder.OpenComponent<MudText>(20);
        builder.AddComponentParameter(21, "Color", Color.Primary);
        builder.AddComponentParameter(22, "Typo", Typo.h5);
        builder.AddComponentParameter(23, "Align", Align.Center);
        // AddContent writes Title as text rather than markup, so any HTML in it is shown
        // literally.
        builder.AddAttribute(24, "ChildContent", (RenderFragment)(title => title.AddContent(25, Title)));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(30);
        builder.AddComponentParameter(31, "Variant", Variant.Filled);
        builder.AddComponentParameter(32, "Color", Color.Primary);
        // Wraps the parent's OnClick with this tile as receiver; pressing the button invokes the
        // parent's handler with the mouse event arguments.
        builder.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        builder.AddAttribute(34, "ChildContent", (RenderFragment)(button =>
        {
            button.OpenComponent<MudText>(35);
            // The caption is also added as text content inside a MudText, not as raw markup.
            button.AddAttribute(36, "ChildContent", (RenderFragment)(caption => caption.AddContent(37, ButtonCaption)));
            button.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
