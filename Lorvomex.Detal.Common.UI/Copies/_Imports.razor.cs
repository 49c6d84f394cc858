/*
 * Declares a plain class that carries the same eight injected service properties as App, plus a
 * protected Execute method.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;

namespace Lorvomex.Detal.Common.UI;

public class _Imports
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

    /// <summary>
    /// The body is empty, so calling Execute has no effect.
    /// </summary>
    protected void Execute()
    {
    }
}
