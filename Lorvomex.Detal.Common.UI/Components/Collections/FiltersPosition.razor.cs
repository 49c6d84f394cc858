/*
 * Renders one removable filter as a right-floated button with a cross icon and the filter name,
 * and forwards a click to the parent through OnRemoveClick with the current Model.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.ViewModels;

namespace Lorvomex.Detal.Common.UI.Components.Collections;

public class FiltersPosition : ComponentBase
{
    /// <summary>
    /// Must be non-null when rendered, because FilterName is read from it without a check.
    /// </summary>
    [Parameter]
    public FiltersViewModel Model { get; set; }

    /// <summary>
    /// The parent decides what removal means; this component only reports which filter was clicked.
    /// </summary>
    [Parameter]
    public EventCallback<FiltersViewModel> OnRemoveClick { get; set; }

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
    private IMediator Mediator { get; set; }

    [Inject]
    private IBarcodeScannerService BarcodeScanner { get; set; }

    [Inject]
    private IWebApplicationStyleSupplier StyleSupplier { get; set; }

    /// <summary>
    /// Fixed sequence numbers keep the frames stable across renders. Each Open call is closed
    /// inside the same fragment that opened it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "b-uqmccjets8");
        builder.OpenComponent<MudItem>(2);
        // The float and inline display let several of these items sit side by side along the right
        // edge instead of stacking.
        builder.AddComponentParameter(3, "Style", "float:right;display:inline");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudButton>(5);
            // Model is read at click time and passed as the argument. Giving this as the receiver
            // triggers a re-render of this component after the handler runs.
            item.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRemoveClick.InvokeAsync(Model)));
            item.AddComponentParameter(7, "Class", "filterButtonItem");
            item.AddAttribute(8, "ChildContent", (RenderFragment)(button =>
            {
                button.OpenComponent<MudIcon>(9);
                button.AddComponentParameter(10, "Icon", CustomIcons.Cross);
                button.CloseComponent();

                button.OpenComponent<MudText>(11);
                // Padding separates the filter name from the cross icon inside the same button.
                button.AddComponentParameter(12, "Style", "padding:5px;");
                button.AddAttribute(13, "ChildContent", (RenderFragment)(text => text.AddContent(14, Model.FilterName)));
                button.CloseComponent();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
