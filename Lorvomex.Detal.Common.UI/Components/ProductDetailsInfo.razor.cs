/*
 * Declares the inputs of a partial Blazor component: services filled by dependency injection,
 * values set by the parent, and a model cascaded from an ancestor.
 */
using Microsoft.AspNetCore.Components;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.ViewModels;
using MediatR;

namespace Lorvomex.Detal.Common.UI.Components;

public partial class ProductDetailsInfo
{
    /// <summary>
    /// The framework sets injected properties before initialization, so the null-forgiving defaults
    /// only silence nullable warnings.
    /// </summary>
    [Inject]
    IReceiptQueueService ReceiptQueue { get; set; } = null!;
    [Inject]
    IOSKService OSKService { get; set; } = null!;
    [Inject]
    INavigationService NavigationService { get; set; } = null!;
    [Inject]
    IWaiterService WaiterService { get; set; } = null!;
    [Inject]
    IDialogMessageService DialogMessageService { get; set; } = null!;
    [Inject]
    IMediator Mediator { get; set; } = null!;
    [Inject]
    IBarcodeScannerService BarcodeScanner { get; set; } = null!;

    [Inject]
    IWebApplicationStyleSupplier StyleSupplier { get; set; } = null!;

    /// <summary>
    /// Invoking an unset EventCallback does nothing.
    /// </summary>
    [Parameter]
    public EventCallback<ProductViewModel> OnAddClick { get; set; }

    [Parameter]
    public ProductViewModel Product { get; set; } = null!;

    /// <summary>
    /// Stays false when the parent omits it.
    /// </summary>
    [Parameter]
    public bool CanStockStatusOverview { get; set; } = false;

    /// <summary>
    /// Matched by type against an ancestor's CascadingValue, and null if none supplies one.
    /// </summary>
    [CascadingParameter]
    public ProductDetailsViewModel ProductDetail { get; set; } = default!;
}
