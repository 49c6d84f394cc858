/*
 * Code-behind for a Blazor component that shows an opening value, deposits, withdrawals and a
 * closing value passed in by its parent. Nothing here derives ClosingValue from the other three.
 * Two computed CSS strings pick extra classes from ItemsCount.
 */
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using MediatR;
using Lorvomex.Detal.Common.UI.Components;
using Lorvomex.Detal.Common.UI.ViewModels;

namespace Lorvomex.Detal.Common.UI.Components;
public partial class PaymentsBalance : ComponentBase
{
    [Parameter]
    public bool OnlyCashflows { get; set; } = false;

    [Parameter]
    public string? Title { get; set; } = null;

    /// <summary>
    /// Stan otwarcia
    /// </summary>
    [Parameter]
    public decimal OpeningValue { get; set; }

    /// <summary>
    /// Wpłaty
    /// </summary>
    [Parameter]
    public decimal Deposits { get; set; }

    /// <summary>
    /// Wypłaty
    /// </summary>
    [Parameter]
    public decimal Withdrawals { get; set; }

    /// <summary>
    /// Stan zamknięcia 
    /// </summary>
    [Parameter]
    public decimal ClosingValue { get; set; }

    /// <summary>
    /// The default of 1 falls to the plain branches of both switches below. Only values of 3 or
    /// more add a class.
    /// </summary>
    [Parameter]
    public int ItemsCount { get; set; } = 1;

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
    /// For example, ItemsCount 5 matches &gt;= 4 and gives "d-inline balanceText4", and 3 gives
    /// "d-inline balanceText3". Values 0, 1 and 2, and negative values, give "d-inline" alone.
    /// </summary>
    private string textLineCss => ItemsCount switch
    {
        >= 4 => "d-inline balanceText4",
        3 => "d-inline balanceText3",
        _ => "d-inline"
    };
    /// <summary>
    /// Uses the same thresholds as textLineCss, so change the two switches together. Every branch
    /// keeps text-truncate.
    /// </summary>
    private string textHeaderCss => ItemsCount switch
    {
        >= 4 => "text-truncate balanceHeader4",
        3 => "text-truncate balanceHeader3",
        _ => "text-truncate"
    };

}
