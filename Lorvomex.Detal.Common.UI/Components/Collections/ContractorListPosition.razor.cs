/*
 * Renders one contractor as a row: a person icon, the name and code, the address, an optional card
 * number, and two buttons. Everything is built directly in BuildRenderTree from the Model and
 * IconStyle parameters. The component keeps no state of its own. Clicking either button only
 * raises the matching callback with the current Model, so the parent component does the actual
 * card assignment or sale handling. The layout relies on MudBlazor's 12-column grid, nested once
 * inside the address column.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.ViewModels;

namespace Lorvomex.Detal.Common.UI.Components.Collections;

public class ContractorListPosition : ComponentBase
{
    /// <summary>
    /// Raised with the current Model when the first button is clicked. The same callback serves
    /// both the assign and change cases; the button label is the only difference between them.
    /// </summary>
    [Parameter]
    public EventCallback<ContractorViewModel> OnSignCardClick { get; set; }

    [Parameter]
    public EventCallback<ContractorViewModel> OnAddToSaleClick { get; set; }

    /// <summary>
    /// Must be non-null before the first render, because Name, Code, StreetFull, CityFull and
    /// CardNumber are read from it without checks.
    /// </summary>
    [Parameter]
    public ContractorViewModel Model { get; set; }

    /// <summary>
    /// Passed unchanged to the MudIcon Style parameter, so any inline CSS given here applies only
    /// to the person icon.
    /// </summary>
    [Parameter]
    public string IconStyle { get; set; }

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
    /// The sequence numbers are fixed literals, so the diff can match frames across renders. A
    /// conditional block that appears or disappears then keeps its own numbers (55-60, 65-74) and
    /// does not shift the frames after it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "b-ff4sr6ythv");
        // Elevation 0 renders the paper flat, with no shadow.
        builder.OpenComponent<MudPaper>(2);
        builder.AddComponentParameter(3, "Class", "contractor");
        builder.AddComponentParameter(4, "Elevation", 0);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudGrid>(6);
            paper.AddComponentParameter(7, "Class", "d-flex justify-center align-center gridContainer");
            // The three top-level columns take xs 1 + 4 + 7 = 12, filling one full grid row at
            // every breakpoint.
            paper.AddAttribute(8, "ChildContent", (RenderFragment)(grid =>
            {
                // CONTRACTORS ICON
                grid.OpenComponent<MudItem>(9);
                grid.AddComponentParameter(10, "xs", 1);
                grid.AddComponentParameter(11, "Class", "d-flex justify-center align-center");
                grid.AddAttribute(12, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudIcon>(13);
                    item.AddComponentParameter(14, "Style", IconStyle);
                    item.AddComponentParameter(15, "Class", "d-inline iconContent");
                    item.AddComponentParameter(16, "Size", Size.Large);
                    item.AddComponentParameter(17, "Icon", MudBlazor.Icons.Material.Filled.Person);
                    item.AddComponentParameter(18, "Color", Color.Primary);
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                // CONTRACTOR NAME AND CODE
                grid.OpenComponent<MudItem>(19);
                grid.AddComponentParameter(20, "xs", 4);
                grid.AddComponentParameter(21, "Class", " contractorInfo contractorPage");
                grid.AddAttribute(22, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudText>(23);
                    item.AddComponentParameter(24, "Class", "d-block");
                    item.AddComponentParameter(25, "Color", Color.Secondary);
                    // Name sits on its own line (d-block) above the code, which is rendered inline
                    // in body2 typography.
                    item.AddAttribute(26, "ChildContent", (RenderFragment)(text => text.AddContent(27, Model.Name)));
                    item.CloseComponent();

                    item.OpenComponent<MudText>(28);
                    item.AddComponentParameter(29, "Typo", Typo.body2);
                    item.AddComponentParameter(30, "Class", "d-inline");
                    item.AddComponentParameter(31, "Color", Color.Dark);
                    item.AddAttribute(32, "ChildContent", (RenderFragment)(text => text.AddContent(33, Model.Code)));
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                // CONTRACTORS ADDRESS
                grid.OpenComponent<MudItem>(34);
                // The widest column holds a nested grid, so the address, card and buttons share
                // this 7/12 of the row instead of the whole row.
                grid.AddComponentParameter(35, "xs", 7);
                grid.AddComponentParameter(36, "Class", "d-inline");
                grid.AddAttribute(37, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudGrid>(38);
                    item.AddComponentParameter(39, "Class", "align-center contractorGrid");
                    // The inner columns are sized xs 4 + 3 + 5 = 12, so they fill the address
                    // column exactly.
                    item.AddAttribute(40, "ChildContent", (RenderFragment)(innerGrid =>
                    {
                        innerGrid.OpenComponent<MudItem>(41);
                        innerGrid.AddComponentParameter(42, "xs", 4);
                        innerGrid.AddComponentParameter(43, "Class", "d-inline contractorAddress");
                        innerGrid.AddAttribute(44, "ChildContent", (RenderFragment)(address =>
                        {
                            address.OpenComponent<MudText>(45);
                            address.AddComponentParameter(46, "Color", Color.Info);
                            address.AddComponentParameter(47, "Class", "d-block");
                            address.AddAttribute(48, "ChildContent", (RenderFragment)(text => text.AddContent(49, "Adres")));
                            address.CloseComponent();

                            address.OpenComponent<MudText>(50);
                            address.AddComponentParameter(51, "Class", "d-block");
                            address.AddComponentParameter(52, "Color", Color.Secondary);
                            address.AddAttribute(53, "ChildContent", (RenderFragment)(text => text.AddContent(54, Model.StreetFull)));
                            address.CloseComponent();

                            // Only null hides the city line. An empty string still renders an
                            // empty MudText, unlike the card check below, which also skips empty
                            // strings.
                            if (Model.CityFull != null)
                            {
                                address.OpenComponent<MudText>(55);
                                address.AddComponentParameter(56, "Typo", Typo.body2);
                                address.AddComponentParameter(57, "Class", "d-inline");
                                address.AddComponentParameter(58, "Color", Color.Dark);
                                address.AddAttribute(59, "ChildContent", (RenderFragment)(text => text.AddContent(60, Model.CityFull)));
                                address.CloseComponent();
                            }
                        }));
                        innerGrid.CloseComponent();

                        innerGrid.OpenComponent<MudItem>(61);
                        innerGrid.AddComponentParameter(62, "xs", 3);
                        innerGrid.AddComponentParameter(63, "Class", "d-inline contractorAddress");
                        // The column is always rendered, even when there is no card number, so the
                        // buttons column keeps its position.
                        innerGrid.AddAttribute(64, "ChildContent", (RenderFragment)(card =>
                        {
                            // With a null or empty CardNumber, nothing appears under the card
                            // heading. With a value such as "123", both the label and "123" are
                            // shown.
                            if (!string.IsNullOrEmpty(Model.CardNumber))
                            {
                                card.OpenComponent<MudText>(65);
                                card.AddComponentParameter(66, "Color", Color.Info);
                                card.AddComponentParameter(67, "Class", "d-block");
                                card.AddAttribute(68, "ChildContent", (RenderFragment)(text => text.AddContent(69, "Numer karty ")));
                                card.CloseComponent();

                                card.OpenComponent<MudText>(70);
                                card.AddComponentParameter(71, "Class", "d-block");
                                card.AddComponentParameter(72, "Color", Color.Secondary);
                                card.AddAttribute(73, "ChildContent", (RenderFragment)(text => text.AddContent(74, Model.CardNumber)));
                                card.CloseComponent();
                            }
                        }));
                        innerGrid.CloseComponent();

                        // BUTTONS
                        innerGrid.OpenComponent<MudItem>(75);
                        innerGrid.AddComponentParameter(76, "xs", 5);
                        innerGrid.AddComponentParameter(77, "Class", "d-inline ");
                        innerGrid.AddAttribute(78, "ChildContent", (RenderFragment)(buttons =>
                        {
                            buttons.OpenComponent<MudButton>(79);
                            // The lambda reads Model when the click happens, not when it is
                            // rendered, so the callback gets the parameter value current at that
                            // moment. Passing this as the receiver makes the component re-render
                            // after the handler finishes.
                            buttons.AddComponentParameter(80, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSignCardClick.InvokeAsync(Model)));
                            buttons.AddComponentParameter(81, "FullWidth", true);
                            buttons.AddComponentParameter(82, "Class", "addProductToReceiptButton");
                            buttons.AddComponentParameter(83, "Color", Color.Primary);
                            buttons.AddComponentParameter(84, "Variant", Variant.Filled);
                            buttons.AddAttribute(85, "ChildContent", (RenderFragment)(button =>
                            {
                                button.OpenComponent<MudText>(86);
                                button.AddAttribute(87, "ChildContent", (RenderFragment)(text =>
                                    text.AddContent(88, string.IsNullOrEmpty(Model.CardNumber) ? "Przypisz kartę" : "Zmień kartę")));
                                button.CloseComponent();
                            }));
                            buttons.CloseComponent();

                            buttons.OpenComponent<MudButton>(89);
                            // Same pattern as the first button: the current Model is forwarded to
                            // OnAddToSaleClick. If the parent did not bind it, the default
                            // EventCallback makes the click do nothing.
                            buttons.AddComponentParameter(90, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAddToSaleClick.InvokeAsync(Model)));
                            buttons.AddComponentParameter(91, "FullWidth", true);
                            buttons.AddComponentParameter(92, "Class", "addProductToReceiptButton");
                            buttons.AddComponentParameter(93, "Color", Color.Primary);
                            buttons.AddComponentParameter(94, "Variant", Variant.Filled);
                            buttons.AddAttribute(95, "ChildContent", (RenderFragment)(button =>
                            {
                                button.OpenComponent<MudText>(96);
                                button.AddAttribute(97, "ChildContent", (RenderFragment)(text => text.AddContent(98, "Dodaj do sprzedaży")));
                                button.CloseComponent();
                            }));
                            buttons.CloseComponent();
                        }));
                        innerGrid.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        // Closes in reverse order of opening: first the MudPaper component, then the outer div.
        // Every Open call in the nested fragments is paired with its Close in the same fragment,
        // or the tree would be malformed.
        builder.CloseComponent();
        builder.CloseElement();
    }
}
