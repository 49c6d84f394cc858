/*
 * Renders one contractor as a single row, with a ten-column block showing its name and code beside
 * its street and city, and a two-column block of buttons. The parent passes in the Contractor view
 * model, the IsFromGus flag and up to three callbacks. IsFromGus decides which buttons are built.
 * Each button's private handler hands the same Contractor back to one of those callbacks. The
 * markup is built by hand in BuildRenderTree as nested RenderFragment lambdas, and each one opens
 * a MudBlazor component, sets its parameters and closes it before the next one starts.
 */
using Lorvomex.Detal.Common.UI.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Web;
using MediatR;
using MudBlazor;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.Application.Interfaces;

namespace Lorvomex.Detal.Common.UI.Components.Collections
{
    /// <summary>
    /// The component is written purely in C#, so BuildRenderTree fully defines the output, and
    /// every Open call must be matched by a Close on the same builder.
    /// </summary>
    public class ContractorElement : ComponentBase
    {
        /// <summary>
        /// The view model that is shown. Each handler passes this same reference back to the parent
        /// unchanged.
        /// </summary>
        [Parameter] public ContractorViewModel Contractor { get; set; }

        /// <summary>
        /// When this is true, only the Dodaj button is rendered. When it is false, Wybierz and
        /// Edytuj are rendered instead.
        /// </summary>
        [Parameter] public bool IsFromGus { get; set; }

        /// <summary>
        /// These three callbacks are optional. If the parent leaves one unset, InvokeAsync on the
        /// default EventCallback completes without doing anything, so the button click simply has
        /// no effect.
        /// </summary>
        [Parameter] public EventCallback<ContractorViewModel> OnEditClick { get; set; }
        [Parameter] public EventCallback<ContractorViewModel> OnSelectClick { get; set; }
        [Parameter] public EventCallback<ContractorViewModel> OnSelectGus { get; set; }

        [Inject] IReceiptQueueService ReceiptQueue { get; set; }
        [Inject] IOSKService OSKService { get; set; }

        [Inject] INavigationService NavigationService { get; set; }
        [Inject] IWaiterService WaiterService { get; set; }

        [Inject] IDialogMessageService DialogMessageService { get; set; }

        [Inject] IMediator Mediator { get; set; }

        [Inject] IBarcodeScannerService BarcodeScanner { get; set; }

        [Inject] IWebApplicationStyleSupplier StyleSupplier { get; set; }

        /// <summary>
        /// The integer passed to each frame is its sequence number, which Blazor's diffing uses to
        /// match frames between renders. The numbers must stay constant and increasing in source
        /// order, and gaps are allowed. Renumbering them or reusing one inside a sibling lambda can
        /// make the diff rebuild subtrees or mismatch them.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The outer div and the root MudItem are closed in reverse order at the end of the
            // method.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "b-uwkii695eq");
            builder.OpenComponent<MudItem>(2);
            builder.AddComponentParameter(3, "Class", "contractorItem");
            // Child content is given as a RenderFragment attribute. Each lambda gets its own
            // builder, so its sequence numbers only need to be ordered within that lambda.
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(itemContent =>
            {
                itemContent.OpenComponent<MudGrid>(5);
                itemContent.AddComponentParameter(6, "Class", "d-flex align-center justify-start contractorGrid");
                itemContent.AddComponentParameter(7, "Spacing", 0);
                itemContent.AddAttribute(8, "ChildContent", (RenderFragment)(gridContent =>
                {
                    gridContent.OpenComponent<MudItem>(9);
                    // MudBlazor's grid has twelve columns. The info block takes 10 and the buttons
                    // block takes 2, which adds up to a full row of 12.
                    gridContent.AddComponentParameter(10, "xs", 10);
                    gridContent.AddComponentParameter(11, "Class", "infoContainer");
                    gridContent.AddAttribute(12, "ChildContent", (RenderFragment)(infoContent =>
                    {
                        infoContent.OpenComponent<MudItem>(13);
                        // Wybierz is filled while Edytuj is outlined, so Wybierz is shown as the
                        // main action.
                        infoContent.AddComponentParameter(14, "xs", 5);
                        infoContent.AddComponentParameter(15, "Class", "dataContainer nameContainer");
                        infoContent.AddAttribute(16, "ChildContent", (RenderFragment)(nameColumn =>
                        {
                            nameColumn.OpenComponent<MudItem>(17);
                            nameColumn.AddComponentParameter(18, "Class", "d-inline");
                            nameColumn.AddAttribute(19, "ChildContent", (RenderFragment)(nameContent =>
                            {
                                nameContent.OpenComponent<MudText>(20);
                                nameContent.AddComponentParameter(21, "Class", "d-block");
                                nameContent.AddComponentParameter(22, "Color", Color.Secondary);
                                nameContent.AddAttribute(23, "ChildContent", (RenderFragment)(text => text.AddContent(24, Contractor.Name)));
                                nameContent.CloseComponent();

                                nameContent.OpenComponent<MudText>(26);
                                nameContent.AddComponentParameter(27, "Typo", Typo.body2);
                                nameContent.AddComponentParameter(28, "Class", "d-inline");
                                nameContent.AddComponentParameter(29, "Color", Color.Dark);
                                nameContent.AddAttribute(30, "ChildContent", (RenderFragment)(text => text.AddContent(31, Contractor.Code)));
                                nameContent.CloseComponent();
                            }));
                            nameColumn.CloseComponent();
                        }));
                        infoContent.CloseComponent();

                        infoContent.OpenComponent<MudItem>(33);
                        infoContent.AddComponentParameter(34, "xs", 5);
                        infoContent.AddComponentParameter(35, "Class", "dataContainer");
                        infoContent.AddAttribute(36, "ChildContent", (RenderFragment)(addressColumn =>
                        {
                            addressColumn.OpenComponent<MudItem>(37);
                            addressColumn.AddComponentParameter(38, "Class", "d-inline");
                            addressColumn.AddAttribute(39, "ChildContent", (RenderFragment)(addressContent =>
                            {
                                addressContent.OpenComponent<MudText>(40);
                                addressContent.AddComponentParameter(41, "Class", "d-block");
                                addressContent.AddComponentParameter(42, "Color", Color.Secondary);
                                // The null-conditional and "-" fallback cover both a null
                                // Contractor and a null StreetFull. For example, a contractor with
                                // no street data renders "-" instead of an empty line.
                                addressContent.AddAttribute(43, "ChildContent", (RenderFragment)(text => text.AddContent(44, Contractor?.StreetFull ?? "-")));
                                addressContent.CloseComponent();

                                addressContent.OpenComponent<MudText>(46);
                                addressContent.AddComponentParameter(47, "Typo", Typo.body2);
                                addressContent.AddComponentParameter(48, "Class", "d-inline");
                                addressContent.AddComponentParameter(49, "Color", Color.Dark);
                                // CityFull uses the same fallback, so the second address line
                                // always has some text.
                                addressContent.AddAttribute(50, "ChildContent", (RenderFragment)(text => text.AddContent(51, Contractor?.CityFull ?? "-")));
                                addressContent.CloseComponent();
                            }));
                            addressColumn.CloseComponent();
                        }));
                        infoContent.CloseComponent();
                    }));
                    gridContent.CloseComponent();

                    gridContent.OpenComponent<MudItem>(53);
                    gridContent.AddComponentParameter(54, "xs", 2);
                    gridContent.AddComponentParameter(55, "Class", "buttonsContainer");
                    gridContent.AddAttribute(56, "ChildContent", (RenderFragment)(buttons =>
                    {
                        // The GUS and non-GUS branches use separate sequence ranges (57 to 77 and
                        // 78 to 87). Because of this, switching IsFromGus replaces the button
                        // frames instead of trying to patch one button into another.
                        if (!IsFromGus)
                        {
                            buttons.OpenComponent<MudButton>(57);
                            buttons.AddComponentParameter(58, "Class", "buttonAdd");
                            buttons.AddComponentParameter(59, "FullWidth", true);
                            buttons.AddComponentParameter(60, "Variant", Variant.Filled);
                            buttons.AddComponentParameter(61, "Color", Color.Primary);
                            // The handler takes no parameters. EventCallback.Factory.Create
                            // accepts a parameterless Func<Task> here and discards the
                            // MouseEventArgs. Passing this as the receiver makes this component
                            // re-render after the click is handled.
                            buttons.AddComponentParameter(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectClicked));
                            buttons.AddAttribute(63, "ChildContent", (RenderFragment)(label =>
                            {
                                label.OpenComponent<MudText>(64);
                                label.AddAttribute(65, "ChildContent", (RenderFragment)(text => text.AddContent(66, "Wybierz")));
                                label.CloseComponent();
                            }));
                            buttons.CloseComponent();

                            buttons.OpenComponent<MudButton>(68);
                            buttons.AddComponentParameter(69, "Class", "buttonAdd");
                            buttons.AddComponentParameter(70, "FullWidth", true);
                            buttons.AddComponentParameter(71, "Variant", Variant.Outlined);
                            buttons.AddComponentParameter(72, "Color", Color.Primary);
                            buttons.AddComponentParameter(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditClicked));
                            buttons.AddAttribute(74, "ChildContent", (RenderFragment)(label =>
                            {
                                label.OpenComponent<MudText>(75);
                                label.AddAttribute(76, "ChildContent", (RenderFragment)(text => text.AddContent(77, "Edytuj")));
                                label.CloseComponent();
                            }));
                            buttons.CloseComponent();
                            // This early return ends the fragment, so the Dodaj button below is
                            // never added alongside Wybierz and Edytuj.
                            return;
                        }

                        // This point is reached only when IsFromGus is true, and then Dodaj is the
                        // only button in the column.
                        buttons.OpenComponent<MudButton>(78);
                        buttons.AddComponentParameter(79, "Class", "buttonAdd");
                        buttons.AddComponentParameter(80, "FullWidth", true);
                        buttons.AddComponentParameter(81, "Variant", Variant.Outlined);
                        buttons.AddComponentParameter(82, "Color", Color.Primary);
                        buttons.AddComponentParameter(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectGusClicked));
                        buttons.AddAttribute(84, "ChildContent", (RenderFragment)(label =>
                        {
                            label.OpenComponent<MudText>(85);
                            label.AddAttribute(86, "ChildContent", (RenderFragment)(text => text.AddContent(87, "Dodaj")));
                            label.CloseComponent();
                        }));
                        buttons.CloseComponent();
                    }));
                    gridContent.CloseComponent();
                }));
                itemContent.CloseComponent();
            }));
            // This closes the root MudItem opened at sequence 2. The next line closes the wrapping
            // div, which keeps the element stack balanced.
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// This forwards the clicked row's Contractor to the parent's edit callback and awaits it,
        /// so any exception from the parent's handler surfaces through this click.
        /// </summary>
        private async Task EditClicked()
        {
            await OnEditClick.InvokeAsync(Contractor);
        }

        /// <summary>
        /// This forwards the Contractor to OnSelectClick. Only the Wybierz button reaches it, and
        /// only when IsFromGus is false.
        /// </summary>
        private async Task SelectClicked()
        {
            await OnSelectClick.InvokeAsync(Contractor);
        }

        /// <summary>
        /// This forwards the Contractor to OnSelectGus. Only the Dodaj button reaches it, and only
        /// when IsFromGus is true.
        /// </summary>
        private async Task SelectGusClicked()
        {
            await OnSelectGus.InvokeAsync(Contractor);
        }
    }
}
