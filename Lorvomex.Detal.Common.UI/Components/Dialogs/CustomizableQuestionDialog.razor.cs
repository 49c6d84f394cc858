/*
 * Renders a confirmation dialog inside a MudBlazor dialog host: a header, an icon beside the
 * question text, optional extra text, and a cancel and a submit button. OnParametersSet maps the
 * Type parameter to the icon and colors kept in private properties. BuildRenderTree reads those
 * properties and the text parameters on each render, so the mapping has to run before rendering.
 * Both buttons end the dialog through the cascaded MudDialogInstance: Cancel gives a canceled
 * result and Submit gives a confirmed one, which the code that opened the dialog can read from its
 * result.
 */
namespace Lorvomex.Detal.Common.UI.Components.Dialogs
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Lorvomex.Detal.Common.Application.Interfaces;
    using Lorvomex.Detal.Common.UI.Icons;
    using MediatR;
    using Lorvomex.Detal.Common.UI.Interfaces;
    using MudBlazor;

    /// <summary>
    /// Represent customizable question dialog component.
    /// </summary>
    public class CustomizableQuestionDialog : ComponentBase
    {
        #region Properties

        #region Public Properties

        /// <summary>
        /// Mud dialog instance.
        /// </summary>
        [CascadingParameter] public MudDialogInstance? MudDialog { get; set; }


        /// <summary>
        /// Selects the icon and colors applied in OnParametersSet; only Information and Warning are
        /// mapped there.
        /// </summary>
        [Parameter] public CustomizableDialogType Type { get; set; }

        /// <summary>
        /// Gets or seta the header text of dialog.
        /// </summary>
        [Parameter] public string? HeaderText { get; set; }

        /// <summary>
        /// Gets or sets the question text of dialog.
        /// </summary>
        [Parameter] public string? QuestionText { get; set; }

        /// <summary>
        /// Gets or sets the additional text of dialog.
        /// </summary>
        [Parameter] public string? AdditionalText { get; set; }

        /// <summary>
        /// Gets or sets the text of the cancellation button.
        /// </summary>
        [Parameter] public string? CancelText { get; set; }

        /// <summary>
        /// Gets or sets the text of the submit button.
        /// </summary>
        [Parameter] public string? SubmitText { get; set; }

        #endregion Public Properties

        #region Private Properties

        /// <summary>
        /// Set from Type in OnParametersSet; both mapped types give Error.
        /// </summary>
        private MudBlazor.Color SubmitButtonColor { get; set; }

        private MudBlazor.Color CancelButtonColor { get; set; }

        private MudBlazor.Color QuestionTextColor { get; set; }

        /// <summary>
        /// Icon handed to MudIcon; it stays null until a mapped Type is set, so MudIcon then
        /// receives null.
        /// </summary>
        private string? QuestionIcon { get; set; }

        #endregion Private Properties

        #region Injects

        [Inject] private IReceiptQueueService ReceiptQueue { get; set; } = null!;
        [Inject] private IOSKService OSKService { get; set; } = null!;

        [Inject] private INavigationService NavigationService { get; set; } = null!;

        [Inject] private IWaiterService WaiterService { get; set; } = null!;

        [Inject] private IDialogMessageService DialogMessageService { get; set; } = null!;

        [Inject] private IMediator Mediator { get; set; } = null!;

        [Inject] private IBarcodeScannerService BarcodeScanner { get; set; } = null!;

        [Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; } = null!;

        #endregion Injects
        #endregion Properties

        #region Protected methods

        /// <summary>
        /// Sets question icon and cancel button color for new customizable dialog.
        /// </summary>
        protected override void OnParametersSet()
        {
            // Types other than Information and Warning match no case, so the three values keep
            // what they held before: their defaults on the first render, or the values from an
            // earlier Type when parameters change.
            switch (Type)
            {
                case CustomizableDialogType.Information:
                    SubmitButtonColor = MudBlazor.Color.Error;
                    QuestionTextColor = MudBlazor.Color.Secondary;
                    QuestionIcon = CustomIcons.Info;
                    break;
                case CustomizableDialogType.Warning:
                    SubmitButtonColor = MudBlazor.Color.Error;
                    QuestionTextColor = MudBlazor.Color.Error;
                    QuestionIcon = CustomIcons.ExclamationMark;
                    break;
            }

            // Set outside the switch, so the cancel button is Primary for every Type.
            CancelButtonColor = MudBlazor.Color.Primary;
            base.OnParametersSet();
        }

        /// <summary>
        /// Builds the dialog layout.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals that rise in source order, so the renderer can
            // match frames between renders; computing them or reusing one would break that
            // matching.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "b-z0cqq1ob5i");
            builder.OpenComponent<MudItem>(2);
            // Example: a null AdditionalText gives class "mainDialog". An empty string is not
            // null, so it gives "mainDialog mainDialogWithAdditional" and also renders the empty
            // extra block below.
            builder.AddComponentParameter(3, "Class", AdditionalText == null ? "mainDialog" : "mainDialog mainDialogWithAdditional");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<MudText>(5);
                dialog.AddComponentParameter(6, "Color", MudBlazor.Color.Primary);
                dialog.AddComponentParameter(7, "Class", "headerTextLabel");
                // Header text is added as plain content, so a null HeaderText leaves the header
                // label empty.
                dialog.AddAttribute(8, "ChildContent", (RenderFragment)(header => header.AddContent(9, HeaderText)));
                dialog.CloseComponent();
                dialog.AddMarkupContent(10, "\r\n\r\n        ");

                dialog.OpenComponent<MudItem>(11);
                dialog.AddComponentParameter(12, "Class", "container");
                dialog.AddAttribute(13, "ChildContent", (RenderFragment)(container =>
                {
                    container.OpenComponent<MudItem>(14);
                    container.AddComponentParameter(15, "Class", "dialogIcon");
                    container.AddAttribute(16, "ChildContent", (RenderFragment)(icon =>
                    {
                        icon.OpenComponent<MudIcon>(17);
                        // Reads the QuestionIcon chosen in OnParametersSet for the current Type.
                        icon.AddComponentParameter(18, "Icon", QuestionIcon);
                        icon.CloseComponent();
                    }));
                    container.CloseComponent();
                    container.AddMarkupContent(19, "\r\n            ");

                    container.OpenComponent<MudItem>(20);
                    container.AddComponentParameter(21, "Class", "textLabel");
                    container.AddAttribute(22, "ChildContent", (RenderFragment)(label =>
                    {
                        label.OpenComponent<MudText>(23);
                        label.AddComponentParameter(24, "Color", QuestionTextColor);
                        label.AddComponentParameter(25, "Class", "textSize");
                        label.AddAttribute(26, "ChildContent", (RenderFragment)(question => question.AddContent(27, QuestionText)));
                        label.CloseComponent();
                    }));
                    container.CloseComponent();
                }));
                dialog.CloseComponent();

                // This is the same null test as the class choice above, so the wrapper class and
                // this block always agree.
                if (AdditionalText != null)
                {
                    // Sequences 28 to 35 appear only when this branch runs. Because they are
                    // literals, the renderer still matches the button frames from 36 on whether or
                    // not this block is present.
                    dialog.OpenComponent<MudItem>(28);
                    dialog.AddComponentParameter(29, "Class", "container additionalContainer");
                    dialog.AddAttribute(30, "ChildContent", (RenderFragment)(additional =>
                    {
                        additional.OpenComponent<MudText>(31);
                        additional.AddComponentParameter(32, "Color", MudBlazor.Color.Primary);
                        additional.AddComponentParameter(33, "Class", "textLabel");
                        additional.AddAttribute(34, "ChildContent", (RenderFragment)(text => text.AddContent(35, AdditionalText)));
                        additional.CloseComponent();
                    }));
                    dialog.CloseComponent();
                }

                dialog.OpenComponent<MudItem>(36);
                dialog.AddComponentParameter(37, "Class", "buttonContainer");
                dialog.AddAttribute(38, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<MudButton>(39);
                    // Cancel and Submit take no arguments, so the MouseEventArgs of the click is
                    // dropped.
                    buttons.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                    buttons.AddComponentParameter(41, "Variant", Variant.Outlined);
                    buttons.AddComponentParameter(42, "Color", CancelButtonColor);
                    // The buttonNo and buttonYes classes tell the two otherwise identically built
                    // buttons apart for styling.
                    buttons.AddComponentParameter(43, "Class", "d-inline button buttonNo");
                    buttons.AddAttribute(44, "ChildContent", (RenderFragment)(cancel =>
                    {
                        cancel.OpenComponent<MudText>(45);
                        cancel.AddAttribute(46, "ChildContent", (RenderFragment)(text => text.AddContent(47, CancelText)));
                        cancel.CloseComponent();
                    }));
                    buttons.CloseComponent();
                    buttons.AddMarkupContent(48, "\r\n            ");

                    buttons.OpenComponent<MudButton>(49);
                    // Submit is bound the same way as Cancel; only the callback, color and class
                    // differ.
                    buttons.AddComponentParameter(50, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
                    buttons.AddComponentParameter(51, "Variant", Variant.Outlined);
                    buttons.AddComponentParameter(52, "Color", SubmitButtonColor);
                    buttons.AddComponentParameter(53, "Class", "d-inline button buttonYes");
                    buttons.AddAttribute(54, "ChildContent", (RenderFragment)(submit =>
                    {
                        submit.OpenComponent<MudText>(55);
                        submit.AddAttribute(56, "ChildContent", (RenderFragment)(text => text.AddContent(57, SubmitText)));
                        submit.CloseComponent();
                    }));
                    buttons.CloseComponent();
                }));
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        #endregion Protected methods

        #region Private methods
        /// <summary>
        /// Closes the dialog.
        /// </summary>
        private void Cancel()
        {
            // The ! assumes the component is shown inside a MudBlazor dialog that cascades its
            // instance; if it is rendered anywhere else, MudDialog is null and the click throws.
            // Cancel ends the dialog with a canceled result.
            MudDialog!.Cancel();
        }

        /// <summary>
        /// Closes the dialog as confirmed.
        /// </summary>
        private void Submit()
        {
            // Close ends the dialog with a result that is not canceled, which lets the caller tell
            // submit from cancel.
            MudDialog!.Close();
        }

        #endregion Private methods

    }
}
