/*
 * Renders a settlements page of report tiles, built directly with RenderTreeBuilder, and runs the
 * report each tile triggers. Which tiles appear depends on the payment terminal model and the
 * fiscal printer protocol read at render time, while the fiscal daily report tile always shows.
 * Each report handler first checks that its device is connected and shows an error dialog
 * otherwise. The terminal daily report opens a progress notification tied to a cancellation
 * source, feeds terminal progress messages into it, retrieves the report data and may print it on
 * the fiscal printer, hiding the notification on every exit.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Helpers;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.UI.Components;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Models;
using Lorvomex.Detal.Common.UI.Pages;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Common.UI.Icons;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvomex.Detal.Common.UI.Pages.SubPages
{
    public class Settlements : ComponentBase
    {
        [Inject]
        public NavigationManager navigationManager { get; set; }

        [Inject]
        public ICurrentCompanyService CurrentCompanyService { get; set; }

        [Inject]
        public IFiscalPrinterService FiscalPrinterService { get; set; }

        [Inject]
        public IPaymentService PaymentService { get; set; }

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
        /// Sequence numbers must stay fixed per position so the renderer can diff; tiles take
        /// blocks of ten from a base (19–28, 29–38, 39–48), which keeps them apart from each other,
        /// from the header (6–13) and from the spacer (50–53).
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "width:100%; height:100%; max-height: 100%;");
            builder.AddAttribute(2, "b-ao7cd0s0md");
            builder.OpenComponent<MudItem>(3);
            builder.AddComponentParameter(4, "Class", "content");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudItem>(6);
                content.AddComponentParameter(7, "Class", "header");
                content.AddAttribute(8, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudText>(9);
                    header.AddComponentParameter(10, "Class", "endDayInfo");
                    header.AddComponentParameter(11, "Typo", Typo.h6);
                    header.AddAttribute(12, "ChildContent", (RenderFragment)(text => text.AddContent(13, "Rozliczenia")));
                    header.CloseComponent();
                }));
                content.CloseComponent();

                content.OpenComponent<MudGrid>(15);
                content.AddComponentParameter(16, "Spacing", 3);
                content.AddComponentParameter(17, "Justify", Justify.Center);
                content.AddAttribute(18, "ChildContent", (RenderFragment)(grid =>
                {
                    // The terminal tile appears only for Ingenico or Eservice terminals; other
                    // models get no terminal report.
                    if (PaymentService.TerminalModel == POSSettingsModel.TerminalModelType.Ingenico
                        || PaymentService.TerminalModel == POSSettingsModel.TerminalModelType.Eservice)
                    {
                        BuildReportTile(grid, 19, "Raport dobowy terminala płatniczego", TerminalDailyReport);
                    }

                    BuildReportTile(grid, 29, "Raport dobowy drukarki fiskalnej", DailyReport);

                    // The monthly tile is offered only for the Posnet and Novitus printer
                    // protocols.
                    if (FiscalPrinterService.CurrentProtocol == Protocol.Posnet
                        || FiscalPrinterService.CurrentProtocol == Protocol.Novitus)
                    {
                        BuildReportTile(grid, 39, "Raport miesięczny drukarki fiskalnej", MonthlyReport);
                    }
                }));
                content.CloseComponent();

                content.OpenComponent<MudItem>(50);
                content.AddComponentParameter(51, "Class", "spacer");
                content.AddAttribute(52, "ChildContent", (RenderFragment)(spacer => spacer.AddContent(53, ".")));
                content.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Adds one grid item holding a Tile whose click calls onClick; it uses sequence through
        /// sequence + 9, so callers must space their bases at least ten apart.
        /// </summary>
        private void BuildReportTile(RenderTreeBuilder builder, int sequence, string title, Func<Task> onClick)
        {
            builder.OpenComponent<MudItem>(sequence);
            builder.AddComponentParameter(sequence + 1, "xs", 3);
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<Tile>(sequence + 3);
                item.AddComponentParameter(sequence + 4, "Height", "20%");
                item.AddComponentParameter(sequence + 5, "Width", "100%");
                item.AddComponentParameter(sequence + 6, "ButtonCaption", "Generuj raport");
                item.AddComponentParameter(sequence + 7, "Title", title);
                item.AddComponentParameter(sequence + 8, "Icon", CustomIcons.FileChartColumn24);
                item.AddComponentParameter(sequence + 9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private async Task TerminalDailyReport()
        {
            // This return happens before the try block, so no notification has been opened and
            // nothing needs hiding.
            if (!PaymentService.IsConnected)
            {
                await DialogMessageService.Error("Brak połączenia z termialem płatniczym. Sprawdź połączenie i spróbuj ponownie.", "Zamknięcie dnia");
                return;
            }

            DialogReference dialog = null;
            try
            {
                var progress = new SynchronousProgress<PaymentStatusMessage>();

                // The handler captures the dialog variable, so it uses the reference assigned
                // below; InvokeAsync moves the update onto the component's dispatcher, and the
                // as-cast with ?. skips the call when the dialog is not a CardPaymentStatus.
                progress.ProgressChanged += (sender, e) =>
                {
                    InvokeAsync(() =>
                    {
                        ((dialog.Dialog as CardPaymentStatus))?.ChangeMessage(e.Message, e.IsLongMessage);
                    });
                };

                // The source goes to the notification as a parameter and its token to the
                // retrieval, so the dialog holds what it needs to cancel the request.
                var cancelTokenSource = new CancellationTokenSource();

                // BackdropClick = false stops a click outside from closing the notification while
                // the request runs.
                dialog = (DialogReference)DialogMessageService.ShowNotification<CardPaymentStatus>(title: null,
                    parameters: new()
                    {
                        {"Message", "Zamknięcie dnia w toku..."},
                        {"Title", "Zamknięcie dnia" },
                        {"IsCloseDayRequest", true },
                        {"CancellationTokenSource", cancelTokenSource},

                },
                options: new()
                {
                    BackdropClick = false,
                    NoHeader = true
                }
                );

                var reportData = await PaymentService.RetrieveTerminalDailyReportData(cancelTokenSource.Token, progress);

                // For Eservice terminals nothing is printed here: a failed result only raises an
                // error, and both outcomes return.
                if (PaymentService.TerminalModel == Application.Models.POSSettingsModel.TerminalModelType.Eservice)
                {
                    if (!reportData.Succedeed)
                        await DialogMessageService.Error("Problem z zamknięciem dnia! Sprawdź status na terminalu", "Zamknięcie dnia");
                    return;
                }

                DialogResult answer = null;
                // A terminal with its own printer, or an unset value (null counts as true), skips
                // fiscal printing entirely; only terminals reported without a printer go on.
                if (PaymentService.IsTerminalWithPrinter ?? true)
                    return;

                // On failure the user is asked whether to print anyway, and printing happens only
                // when the answer is not canceled; on success the report prints without asking.
                if (!reportData.Succedeed)
                {
                    if (!(PaymentService.IsTerminalWithPrinter ?? true))
                    {
                        answer = await this.DialogMessageService.ShowQuestionDialog(CustomizableDialogType.Warning,
                            question: "Problem z zamknięciem dnia! Sprawdź status na terminalu",
                            title: "Zamknięcie dnia",
                            cancelText: "Nie", submitText: "Tak",
                            additionalText: "Czy chcesz wydrukować zamknięcie dnia?");
                        
                    }
                    else
                    {
                        await DialogMessageService.Error("Problem z zamknięciem dnia! Sprawdź status na terminalu", "Zamknięcie dnia");
                        answer = DialogResult.Cancel();
                    }

                    if (!answer.Canceled)
                        await FiscalPrinterService.PrintTerminalDailyReport(reportData.TerminalDailyRaportData);

                }
                else
                    await FiscalPrinterService.PrintTerminalDailyReport(reportData.TerminalDailyRaportData);

                return;

            }
            catch (Exception)
            {
                await DialogMessageService.Error("Problem z zamknięciem dnia! Sprawdź status na terminalu", "Zamknięcie dnia");
                return;
            }
            finally
            {
                // Also runs on every return above; dialog is still null when the exception came
                // before the notification was shown.
                if (dialog != null)
                    DialogMessageService.HideNotification(dialog);
            }
        }

        /// <summary>
        /// Checks the fiscal printer connection, then prints the daily report; the monthly report
        /// below follows the same pattern.
        /// </summary>
        private async Task DailyReport()
        {
            if (!FiscalPrinterService.IsConnected)
            {
                await DialogMessageService.Error("Brak połączenia z drukarką fiskalną. Sprawdź połączenie i spróbuj ponownie.", "Zamknięcie dnia");
                return;
            }
            await FiscalPrinterService.PrintDailyReport();
        }

        private async Task MonthlyReport()
        {
            if (!FiscalPrinterService.IsConnected)
            {
                await DialogMessageService.Error("Brak połączenia z drukarką fiskalną. Sprawdź połączenie i spróbuj ponownie.", "Zamknięcie dnia");
                return;
            }
            await FiscalPrinterService.PrintMonthlyReport();
        }

        private void CashSettlements()
        {
            navigationManager.NavigateTo("/CashSettlement", false);
        }
    }
}
