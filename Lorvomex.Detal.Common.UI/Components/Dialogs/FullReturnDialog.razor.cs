/*
 * Asks the user to confirm a full return of RefundValue, choose a correction reason and pick a
 * card or cash refund, then hands the choice back through the dialog result. Each time parameters
 * are set, the reasons are fetched with a MediatR query and mapped into view models that fill the
 * reason select. The two selects write into Reason and RefundType. The Tak button runs Confirm,
 * which calls Validate, stores error texts that the next render shows on the selects, and closes
 * the dialog only when both checks pass. Nie cancels, and both closing paths also hide the waiter
 * overlay.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using MediatR;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.ViewModels;
using AutoMapper;
using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Common.UI.Icons;
using static Lorvomex.Detal.Server.Shared.WellKnown.AppEnums;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs
{
    public class FullReturnDialog : ComponentBase
    {
        /// <summary>
        /// True while the correction reasons are being fetched; it is reset in a finally block so a
        /// thrown query cannot leave it set.
        /// </summary>
        private bool isLoading;

        [Inject] protected IMapper Mapper { get; set; } = null!;

        [Inject] private IPaymentService PaymentService { get; set; } = null!;

        /// <summary>
        /// Supplied by the MudBlazor dialog host; Confirm and Cancel close the dialog through it.
        /// </summary>
        [CascadingParameter] public MudDialogInstance MudDialog { get; set; } = null!;

        /// <summary>
        /// Amount shown in the prompt text; it is only displayed, never validated or returned.
        /// </summary>
        [Parameter] public decimal RefundValue { get; set; }

        [Inject] private IReceiptQueueService ReceiptQueue { get; set; } = null!;

        [Inject] private IOSKService OSKService { get; set; } = null!;

        [Inject] private INavigationService NavigationService { get; set; } = null!;

        [Inject] private IWaiterService WaiterService { get; set; } = null!;

        [Inject] private IDialogMessageService DialogMessageService { get; set; } = null!;

        [Inject] private IMediator Mediator { get; set; } = null!;

        [Inject] private IBarcodeScannerService BarcodeScanner { get; set; } = null!;

        [Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; } = null!;

        /// <summary>
        /// Starts as Card, so the type select shows a value before the user touches it, and
        /// Validate then also checks the terminal connection.
        /// </summary>
        public RefundType RefundType { get; set; } = RefundType.Card;
        /// <summary>
        /// Error texts set by Validate; a non-empty string turns on the matching select's error
        /// state on the next render.
        /// </summary>
        public string ReasonTextError { get; set; } = string.Empty;
        public string RefundTypeErrorText { get; set; } = string.Empty;
        /// <summary>
        /// Null until the query succeeds; while it is null the reason select renders no options, so
        /// no reason can be chosen and Validate keeps failing.
        /// </summary>
        public List<CorrectionReasonsViewModel>? CorrectionReasons { get; set; }
        public CorrectionReasonsViewModel? Reason { get; set; }

        /// <summary>
        /// Runs when the component first receives parameters and again whenever the parent passes
        /// them, so the reasons are queried again each time; a failed result leaves the previous
        /// list untouched.
        /// </summary>
        protected async override Task OnParametersSetAsync()
        {
            try
            {
                isLoading = true;

                var result = await Mediator.Send(new RetrieveAllCorrectionReasonQuery());

                if (result.IsSuccess)
                {
                    // Replaces the whole list with newly mapped view models rather than merging
                    // into it.
                    CorrectionReasons = Mapper.Map<List<CorrectionReasonsViewModel>>(result.Data);
                }

                await base.OnParametersSetAsync();
            }
            finally
            {
                isLoading = false;
            }
        }

        public void Confirm()
        {
            // Validate also writes the error texts, so it must run before the render below.
            var result = Validate();

            if (!result)
            {
                // Re-renders so the error texts written by Validate reach the selects' Error and
                // ErrorText attributes while the dialog stays open.
                StateHasChanged();
                return;
            }

            // Reason is non-null here because Validate returned true; the caller receives it
            // together with the refund type inside an Ok result.
            MudDialog.Close(DialogResult.Ok(new FullReturnDialogResult(Reason, RefundType)));
            // Hides the waiter overlay after the dialog closes, on the confirming path just as on
            // Cancel.
            WaiterService.HideWaiter();

            StateHasChanged();
        }

        public void Cancel()
        {
            // Closes the dialog with a cancelled result, so no reason or refund type is returned.
            MudDialog.Cancel();
            WaiterService.HideWaiter();

            StateHasChanged();
        }

        /// <summary>
        /// Checks the reason first and returns at the first failure, so when the reason is missing
        /// the refund type text keeps whatever it held from an earlier attempt. Example: Reason
        /// null and Card with no terminal gives only the reason error; after a reason is picked,
        /// the next Confirm clears that error and shows the terminal error.
        /// </summary>
        private bool Validate()
        {
            if (Reason == null)
            {
                ReasonTextError = "Powód zwrotu jest wymagany";
                return false;
            }
            else
            {
                ReasonTextError = null;
            }

            // Uses the generic Enum.IsDefined, so an integer cast to RefundType that matches no
            // member fails here even though the select only offers Card and Cash.
            if (!Enum.IsDefined(RefundType))
            {
                RefundTypeErrorText = "Typ zwrotu jest wymagany";
                return false;
            }
            else if (RefundType == RefundType.Card && !PaymentService.IsConnected)
            {
                // The card path needs a connected payment terminal; a Cash refund skips this check
                // entirely.
                RefundTypeErrorText = "Brak połączenia z terminalem płatniczym.";
                return false;
            }
            else
            {
                RefundTypeErrorText = null;
            }

            // Reached only with a reason set and a defined refund type that is either not Card or
            // has a connected terminal.
            return true;
        }

        /// <summary>
        /// Builds the dialog by hand: a heading, an info icon with the amount prompt, the reason
        /// select, the refund type select and the Tak and Nie buttons. Sequence numbers are
        /// literals tied to source positions so the renderer can diff frames between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "max-width: 395px;");
            builder.OpenComponent<MudItem>(2);
            builder.AddAttribute(3, "Class", "mainDialog mainDialogWithAdditional");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<MudText>(5);
                dialog.AddAttribute(6, "Color", Color.Primary);
                dialog.AddAttribute(7, "Class", "headerTextLabel");
                dialog.AddAttribute(8, "ChildContent", (RenderFragment)(header => header.AddContent(9, "Potwierdź operację")));
                dialog.CloseComponent();

                dialog.OpenComponent<MudItem>(10);
                dialog.AddAttribute(11, "Class", "container");
                dialog.AddAttribute(12, "ChildContent", (RenderFragment)(container =>
                {
                    container.OpenComponent<MudItem>(13);
                    container.AddAttribute(14, "Class", "dialogIcon");
                    container.AddAttribute(15, "ChildContent", (RenderFragment)(iconItem =>
                    {
                        iconItem.OpenComponent<MudIcon>(16);
                        iconItem.AddAttribute(17, "Icon", CustomIcons.Info);
                        iconItem.CloseComponent();
                    }));
                    container.CloseComponent();

                    container.OpenComponent<MudItem>(18);
                    container.AddAttribute(19, "Class", "textLabel");
                    container.AddAttribute(20, "ChildContent", (RenderFragment)(label =>
                    {
                        label.OpenComponent<MudText>(21);
                        label.AddAttribute(22, "Color", Color.Secondary);
                        label.AddAttribute(23, "Class", "textSize");
                        label.AddAttribute(24, "ChildContent", (RenderFragment)(text =>
                        {
                            text.AddContent(25, "Zwrot na kwotę ");
                            // N2 formats with two decimals and group separators in the current
                            // culture; for example, 1234.5 becomes 1,234.50 under en-US.
                            text.AddContent(26, RefundValue.ToString("N2"));
                            text.AddContent(27, " zł. Czy na pewno dokonać zwrotu całkowitego?");
                        }));
                        label.CloseComponent();
                    }));
                    container.CloseComponent();
                }));
                dialog.CloseComponent();

                dialog.OpenComponent<MudItem>(28);
                dialog.AddAttribute(29, "Class", "mud-select-reason");
                dialog.AddAttribute(30, "ChildContent", (RenderFragment)(reasonItem =>
                {
                    reasonItem.OpenComponent<MudText>(31);
                    reasonItem.AddAttribute(32, "Color", Color.Primary);
                    reasonItem.AddAttribute(33, "Class", "textSize");
                    reasonItem.AddAttribute(34, "ChildContent", (RenderFragment)(text => text.AddContent(35, "Wybierz powód zwrotu")));
                    reasonItem.CloseComponent();

                    reasonItem.OpenComponent<MudSelect<CorrectionReasonsViewModel>>(36);
                    reasonItem.AddAttribute(37, "FullWidth", false);
                    reasonItem.AddAttribute(38, "Label", "Powód zwrotu");
                    reasonItem.AddAttribute(39, "TransformOrigin", Origin.TopCenter);
                    reasonItem.AddAttribute(40, "AnchorOrigin", Origin.BottomCenter);
                    reasonItem.AddAttribute(41, "Class", "inputColors inputTextField");
                    reasonItem.AddAttribute(42, "AdornmentIcon", CustomIcons.ChevronDown);
                    reasonItem.AddAttribute(43, "Underline", false);
                    reasonItem.AddAttribute(44, "Variant", Variant.Text);
                    // The error flag and text come from the last Validate call, so they appear
                    // only after Confirm has run and its StateHasChanged renders.
                    reasonItem.AddAttribute(45, "Error", !string.IsNullOrEmpty(ReasonTextError));
                    reasonItem.AddAttribute(46, "ErrorText", ReasonTextError);
                    reasonItem.AddAttribute(47, "Value", Reason);
                    // Together with Value this forms a manual two-way binding; the callback
                    // targets this component, so a re-render follows the assignment.
                    reasonItem.AddAttribute(48, "ValueChanged", EventCallback.Factory.Create<CorrectionReasonsViewModel>(this, value => Reason = value));
                    reasonItem.AddAttribute(49, "ChildContent", (RenderFragment)(options =>
                    {
                        if (CorrectionReasons != null)
                        {
                            foreach (var item in CorrectionReasons)
                            {
                                // Every option reuses sequences 50 to 53, the usual pattern for
                                // loops; the options carry no key, so the diff pairs them by
                                // position.
                                options.OpenComponent<MudSelectItem<CorrectionReasonsViewModel>>(50);
                                options.AddAttribute(51, "Value", item);
                                // The option shows the reason's Shortcut while its value is the
                                // whole view model, which becomes Reason when chosen.
                                options.AddAttribute(52, "ChildContent", (RenderFragment)(text => text.AddContent(53, item.Shortcut)));
                                options.CloseComponent();
                            }
                        }
                    }));
                    reasonItem.CloseComponent();
                }));
                dialog.CloseComponent();

                dialog.OpenComponent<MudItem>(54);
                dialog.AddAttribute(55, "Class", "mud-select-reason");
                dialog.AddAttribute(56, "ChildContent", (RenderFragment)(typeItem =>
                {
                    typeItem.OpenComponent<MudText>(57);
                    typeItem.AddAttribute(58, "Color", Color.Primary);
                    typeItem.AddAttribute(59, "Class", "textSize");
                    typeItem.AddAttribute(60, "ChildContent", (RenderFragment)(text => text.AddContent(61, "Wybierz typ zwrotu")));
                    typeItem.CloseComponent();

                    typeItem.OpenComponent<MudSelect<RefundType>>(62);
                    typeItem.AddAttribute(63, "FullWidth", false);
                    typeItem.AddAttribute(64, "Label", "Typ zwrotu");
                    typeItem.AddAttribute(65, "TransformOrigin", Origin.TopCenter);
                    typeItem.AddAttribute(66, "AnchorOrigin", Origin.BottomCenter);
                    typeItem.AddAttribute(67, "Class", "inputColors inputTextField");
                    typeItem.AddAttribute(68, "AdornmentIcon", CustomIcons.ChevronDown);
                    typeItem.AddAttribute(69, "Underline", false);
                    typeItem.AddAttribute(70, "Variant", Variant.Text);
                    typeItem.AddAttribute(71, "Error", !string.IsNullOrEmpty(RefundTypeErrorText));
                    typeItem.AddAttribute(72, "ErrorText", RefundTypeErrorText);
                    typeItem.AddAttribute(73, "Value", RefundType);
                    // Writes the chosen type back to RefundType; checking it waits until Confirm.
                    typeItem.AddAttribute(74, "ValueChanged", EventCallback.Factory.Create<RefundType>(this, value => RefundType = value));
                    typeItem.AddAttribute(75, "ChildContent", (RenderFragment)(options =>
                    {
                        // Only Card and Cash are offered, so any other RefundType value can only
                        // come from setting the public property directly.
                        options.OpenComponent<MudSelectItem<RefundType>>(76);
                        options.AddAttribute(77, "Value", RefundType.Card);
                        options.AddAttribute(78, "ChildContent", (RenderFragment)(text => text.AddContent(79, "Karta")));
                        options.CloseComponent();

                        options.OpenComponent<MudSelectItem<RefundType>>(80);
                        options.AddAttribute(81, "Value", RefundType.Cash);
                        options.AddAttribute(82, "ChildContent", (RenderFragment)(text => text.AddContent(83, "Gotówka")));
                        options.CloseComponent();
                    }));
                    typeItem.CloseComponent();
                }));
                dialog.CloseComponent();

                dialog.OpenComponent<MudItem>(84);
                dialog.AddAttribute(85, "xs", 12);
                dialog.AddAttribute(86, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<MudButton>(87);
                    // Tak runs Confirm, which keeps the dialog open when validation fails.
                    buttons.AddAttribute(88, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
                    buttons.AddAttribute(89, "Color", Color.Primary);
                    buttons.AddAttribute(90, "Variant", Variant.Outlined);
                    buttons.AddAttribute(91, "Class", "button optionButtons paymentsButtons");
                    buttons.AddAttribute(92, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<MudText>(93);
                        content.AddAttribute(94, "ChildContent", (RenderFragment)(text => text.AddContent(95, "Tak")));
                        content.CloseComponent();
                    }));
                    buttons.CloseComponent();

                    buttons.OpenComponent<MudButton>(96);
                    // Nie runs Cancel, which closes without validating.
                    buttons.AddAttribute(97, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                    buttons.AddAttribute(98, "Color", Color.Primary);
                    buttons.AddAttribute(99, "Variant", Variant.Filled);
                    buttons.AddAttribute(100, "Class", "button optionButtons paymentsButtons");
                    buttons.AddAttribute(101, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenComponent<MudText>(102);
                        content.AddAttribute(103, "ChildContent", (RenderFragment)(text => text.AddContent(104, "Nie")));
                        content.CloseComponent();
                    }));
                    buttons.CloseComponent();
                }));
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}
