/*
 * Renders an on-screen numeric keypad and reports each press to the parent as a string through
 * OnKeyboardItemClick: a digit, "back" for backspace, or "," for the optional decimal key.
 * BuildRenderTree builds the container and grid and leaves the keys to RenderKeys, which decides
 * which keys appear and how wide they are. Every key goes through AddKeyboardButton, so all keys
 * share one MudItem-MudButton-MudText shape. The optional full-width extra button raises
 * OnAdditionalButtonClick instead of the string callback.
 */
using Microsoft.AspNetCore.Components;

#pragma warning disable 1591

namespace Lorvomex.Detal.Common.UI.Components
{
    using Interfaces;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using MudBlazor;

    public class NumericKeyboard : ComponentBase
    {
        private const string KeyboardButtonClass = "numericKeyboardButton d-flex flex-column align-center justify-center mud-width-full py-8";

        /// <summary>
        /// SVG path markup handed to MudIcon as the Icon value of the backspace key.
        /// </summary>
        private const string BackspaceIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M22 3H7c-.69 0-1.23.35-1.59.88L0 12l5.41 8.11c.36.53.9.89 1.59.89h15c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-3 12.59L17.59 17 14 13.41 10.41 17 9 15.59 12.59 12 9 8.41 10.41 7 14 10.59 17.59 7 19 8.41 15.41 12 19 15.59z\"/>";

        #region Properties
        /// <summary>
        /// Receives the pressed key's text: "0" to "9", "back" or ",".
        /// </summary>
        [Parameter]
        public EventCallback<string> OnKeyboardItemClick { get; set; }
        /// <summary>
        /// When true, a comma key is added and the 0 key narrows from 8 columns to 4.
        /// </summary>
        [Parameter]
        public bool ShowDecimalSeparator { get; set; } = false;
        [Parameter]
        public bool ShowAdditionalButton { get; set; } = false;
        [Parameter]
        public string AdditionalButtonText { get; set; }
        [Parameter]
        public string AdditionalButtonIcon { get; set; }
        [Parameter]
        public EventCallback OnAdditionalButtonClick { get; set; }
        #endregion

        #region Injections
        [Inject] Lorvomex.Detal.Common.Application.Interfaces.IReceiptQueueService ReceiptQueue { get; set; }
        [Inject]
        IOSKService OSKService
        {
            get;
            set;
        }
        [Inject]
        INavigationService NavigationService
        {
            get;
            set;
        }
        [Inject]
        IWaiterService WaiterService
        {
            get;
            set;
        }
        [Inject]
        IDialogMessageService DialogMessageService
        {
            get;
            set;
        }
        [Inject]
        MediatR.IMediator Mediator
        {
            get;
            set;
        }
        [Inject]
        IBarcodeScannerService BarcodeScanner
        {
            get;
            set;
        }
        [Inject]
        IWebApplicationStyleSupplier StyleSupplier
        {
            get;
            set;
        }
        #endregion

        #region Public methods
		/// <summary>
		/// Builds the DOM id for a digit key; for example, 7 gives "numeric-keyboard-7-button".
		/// Only the ten digit keys get an id.
		/// </summary>
		public string getButtonId(int number) => $"numeric-keyboard-{number}-button";
        #endregion

        #region Rendering
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // Valueless attribute of the kind Blazor's scoped CSS matches, so component-scoped
            // styles reach this div.
            builder.AddAttribute(1, "b-23f6ftf1gw");
            builder.OpenComponent<MudContainer>(2);
            builder.AddAttribute(3, "Class", "keyboardView ");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(container =>
            {
                container.OpenComponent<MudGrid>(5);
                container.AddAttribute(6, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(7);
                    grid.AddAttribute(8, "xs", 12);
                    grid.AddAttribute(9, "Class", "keyboardPanel");
                    grid.AddAttribute(10, "ChildContent", (RenderFragment)(panel =>
                    {
                        panel.OpenComponent<MudGrid>(11);
                        panel.AddAttribute(12, "Spacing", 1);
                        panel.AddAttribute(13, "Justify", Justify.Center);
                        // RenderKeys becomes a RenderFragment here, so it runs whenever MudGrid
                        // renders its child content and reads the parameters' current values.
                        panel.AddAttribute(14, "ChildContent", (RenderFragment)RenderKeys);
                        panel.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void RenderKeys(RenderTreeBuilder keys)
        {
            // Each digit key is 4 of 12 columns wide, giving three rows: 1-3, 4-6 and 7-9. All
            // nine calls share sequence 20, as Blazor expects for one source position emitted in a
            // loop.
            for (int i = 1; i < 10; i++)
            {
                // A for loop has one i for all iterations, so lambdas capturing i directly would
                // all send "10" when clicked. The copy gives each lambda its own digit.
                int number = i;
                AddKeyboardButton(keys, 20, 4, getButtonId(number), null,
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => OnKeyboardItemClick.InvokeAsync(number.ToString())),
                    content => content.AddContent(0, number));
            }

            // The bottom row is backspace(4) + 0(8) = 12, or backspace(4) + 0(4) + comma(4) = 12
            // when ShowDecimalSeparator is set. A tabindex of -1 takes backspace and 0 out of the
            // Tab order.
            AddKeyboardButton(keys, 40, 4, null, "-1",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OnKeyboardItemClick.InvokeAsync("back")),
                content =>
                {
                    content.OpenComponent<MudIcon>(0);
                    content.AddAttribute(1, "Icon", BackspaceIcon);
                    content.CloseComponent();
                });

            AddKeyboardButton(keys, 60, ShowDecimalSeparator ? 4 : 8, getButtonId(0), "-1",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OnKeyboardItemClick.InvokeAsync(0.ToString())),
                content => content.AddContent(0, "0"));

            if (ShowDecimalSeparator)
            {
                AddKeyboardButton(keys, 80, 4, null, null,
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => OnKeyboardItemClick.InvokeAsync(','.ToString())),
                    content => content.AddContent(0, ","));
            }

            // The extra button spans all 12 columns, so it sits on its own row below the keypad
            // and shows AdditionalButtonText.
            if (ShowAdditionalButton)
            {
                AddKeyboardButton(keys, 100, 12, null, null,
                    EventCallback.Factory.Create<MouseEventArgs>(this, OnAdditionalButtonClick),
                    content => content.AddContent(0, AdditionalButtonText));
            }
        }

        /// <summary>
        /// Emits one key: a MudItem of width xs holding a MudButton with the shared classes, whose
        /// content sits in a centered h4 MudText. Frames use offsets 0 to 12 from sequence, which
        /// is why callers space their starts 20 apart. The id and tabIndex attributes are left out
        /// when null. The caller's content fragment has its own sequence numbering, which starts at
        /// 0.
        /// </summary>
        private static void AddKeyboardButton(RenderTreeBuilder builder, int sequence, int xs, string id, string tabIndex, EventCallback<MouseEventArgs> onClick, RenderFragment content)
        {
            builder.OpenComponent<MudItem>(sequence);
            builder.AddAttribute(sequence + 1, "xs", xs);
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudButton>(sequence + 3);
                if (id != null)
                {
                    item.AddAttribute(sequence + 4, "id", id);
                }
                if (tabIndex != null)
                {
                    item.AddAttribute(sequence + 5, "tabindex", tabIndex);
                }
                // Each callback was created with this component as receiver, so handling a click
                // also re-renders the keypad.
                item.AddAttribute(sequence + 6, "onclick", onClick);
                item.AddAttribute(sequence + 7, "Class", KeyboardButtonClass);
                item.AddAttribute(sequence + 8, "ChildContent", (RenderFragment)(button =>
                {
                    button.OpenComponent<MudText>(sequence + 9);
                    button.AddAttribute(sequence + 10, "Typo", Typo.h4);
                    button.AddAttribute(sequence + 11, "Align", Align.Center);
                    button.AddAttribute(sequence + 12, "ChildContent", content);
                    button.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }
        #endregion
    }
}
