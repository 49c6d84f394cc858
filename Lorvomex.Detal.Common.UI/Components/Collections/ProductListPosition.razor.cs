/*
 * Renders one product as a list row: a paper-wrapped grid with an optional print checkbox, a cart
 * icon, the product's name and codes, and a nested grid of stock, unit, price, optional quantity
 * controls and an add button. The markup is built by hand through chained RenderFragment methods,
 * and each method numbers its own subtree from zero. Clicks on the icon or texts raise
 * OnItemClick, and the add button raises OnAddClick, both passing Model. Checkbox and quantity
 * edits write straight into Model, while QuickSaleLayout, ShowQuantity and ShowPrintCheckbox
 * choose which columns appear and how wide they are.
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
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;

namespace Lorvomex.Detal.Common.UI.Components.Collections;

public class ProductListPosition : ComponentBase
{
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
    /// Raised with Model when the add button is pressed; the parent decides what adding means.
    /// </summary>
    [Parameter]
    public EventCallback<ProductViewModel> OnAddClick { get; set; }

    /// <summary>
    /// Raised with Model when the cart icon, name, EAN or product code text is clicked.
    /// </summary>
    [Parameter]
    public EventCallback<ProductViewModel> OnItemClick { get; set; }

    /// <summary>
    /// Read on every render and mutated in place by the checkbox and quantity controls, so it must
    /// be non-null before the first render.
    /// </summary>
    [Parameter]
    public ProductViewModel Model { get; set; }

    [Parameter]
    public bool QuickSaleLayout { get; set; }

    [Parameter]
    public string IconStyle { get; set; }

    [Parameter]
    public bool ShowQuantity { get; set; } = true;

    [Parameter]
    public bool ShowPrintCheckbox { get; set; }

    /// <summary>
    /// Each nested part is passed as its own RenderFragment, so its sequence numbers live in a
    /// separate space and may restart at zero. Numbers must stay fixed per position so the diffing
    /// can match elements across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.OpenComponent<MudPaper>(1);
        builder.AddComponentParameter(2, "Class", "product");
        builder.AddComponentParameter(3, "Elevation", 0);
        builder.AddAttribute(4, "ChildContent", new RenderFragment(RenderGrid));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// A fresh callback is made on each render; passing this as receiver makes the component
    /// re-render after the parent's handler finishes.
    /// </summary>
    private EventCallback<MouseEventArgs> CreateItemClickCallback()
    {
        return EventCallback.Factory.Create<MouseEventArgs>(this, () => OnItemClick.InvokeAsync(Model));
    }

    /// <summary>
    /// Wraps any value as a fragment that renders its string form, so labels, codes and formatted
    /// numbers share one helper.
    /// </summary>
    private static RenderFragment TextContent(object content)
    {
        return builder => builder.AddContent(0, content);
    }

    private void RenderGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Class", "d-flex justify-center align-center gridContainer");
        builder.AddAttribute(2, "ChildContent", new RenderFragment(RenderGridItems));
        builder.CloseComponent();
    }

    private void RenderGridItems(RenderTreeBuilder builder)
    {
        // The outer columns always add up to the 12-column grid width. With the checkbox: 1 + 1 +
        // 3 + 7 in quick-sale layout. Without it: 2 + 4 + 6 when quantity is hidden outside quick
        // sale. The icon column shrinks from 2 to 1 to make room for the checkbox.
        if (ShowPrintCheckbox)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 1);
            builder.AddComponentParameter(2, "Class", "d-flex justify-center align-center");
            builder.AddAttribute(3, "ChildContent", new RenderFragment(RenderPrintCheckbox));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudItem>(4);
        builder.AddComponentParameter(5, "xs", ShowPrintCheckbox ? 1 : 2);
        builder.AddComponentParameter(6, "Class", "d-flex justify-center align-center");
        builder.AddAttribute(7, "ChildContent", new RenderFragment(RenderIcon));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(8);
        // QuickSaleLayout wins over ShowQuantity, so quick sale always gets 3 here and 7 for
        // metrics, whatever ShowQuantity says.
        builder.AddComponentParameter(9, "xs", QuickSaleLayout ? 3 : ShowQuantity ? 3 : 4);
        builder.AddComponentParameter(10, "Class", QuickSaleLayout ? "productInfo productPage quickSaleProductInfo" : "productInfo productPage");
        builder.AddAttribute(11, "ChildContent", new RenderFragment(RenderProductInfo));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(12);
        builder.AddComponentParameter(13, "xs", QuickSaleLayout ? 7 : ShowQuantity ? 7 : 6);
        builder.AddComponentParameter(14, "Class", QuickSaleLayout ? "d-inline quickSaleMetrics" : "d-inline");
        builder.AddAttribute(15, "ChildContent", new RenderFragment(RenderMetrics));
        builder.CloseComponent();
    }

    private void RenderPrintCheckbox(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudCheckBox<bool>>(0);
        builder.AddComponentParameter(1, "Class", "printCheckBox");
        // Value and ValueChanged together form a manual two-way binding; the new value is stored
        // on Model and the re-render shows it.
        builder.AddComponentParameter(2, "Value", Model.CheckedPrint);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Model.CheckedPrint = value));
        builder.CloseComponent();
    }

    private void RenderIcon(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudIcon>(0);
        builder.AddComponentParameter(1, "Style", IconStyle);
        builder.AddComponentParameter(2, "onclick", CreateItemClickCallback());
        builder.AddComponentParameter(3, "Class", "d-inline iconContent");
        builder.AddComponentParameter(4, "Size", Size.Small);
        builder.AddComponentParameter(5, "Icon", CustomIcons.ShoppingCart);
        builder.CloseComponent();
    }

    private void RenderProductInfo(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "onclick", CreateItemClickCallback());
        builder.AddComponentParameter(2, "Class", "d-block productName");
        builder.AddComponentParameter(3, "Color", Color.Secondary);
        builder.AddAttribute(4, "ChildContent", TextContent(Model.ProductName));
        builder.CloseComponent();

        // The EAN line appears only when the code is not null; an empty string still produces an
        // empty text element.
        if (Model.EANCode != null)
        {
            builder.OpenComponent<MudText>(5);
            builder.AddComponentParameter(6, "onclick", CreateItemClickCallback());
            builder.AddComponentParameter(7, "Typo", Typo.body2);
            builder.AddComponentParameter(8, "Class", "d-inline productSecondaryInfo");
            builder.AddComponentParameter(9, "Color", Color.Dark);
            builder.AddAttribute(10, "ChildContent", TextContent(Model.EANCode));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudText>(11);
        builder.AddComponentParameter(12, "onclick", CreateItemClickCallback());
        builder.AddComponentParameter(13, "Typo", Typo.body2);
        builder.AddComponentParameter(14, "Class", "d-block productSecondaryInfo");
        builder.AddComponentParameter(15, "Color", Color.Info);
        builder.AddAttribute(16, "ChildContent", TextContent(Model.ProductCode));
        builder.CloseComponent();
    }

    private void RenderMetrics(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Class", "align-center");
        builder.AddAttribute(2, "ChildContent", new RenderFragment(RenderMetricItems));
        builder.CloseComponent();
    }

    private void RenderMetricItems(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(0);
        // The stock column is always emitted, even when RenderStock draws nothing, so the sibling
        // widths stay the same. For example, outside quick sale with ShowQuantity on, the metric
        // widths are 2, 1, 2, 3 and 3.
        builder.AddComponentParameter(1, "xs", QuickSaleLayout ? 4 : ShowQuantity ? 2 : 3);
        builder.AddComponentParameter(2, "Class", "d-inline productPriceAfterDiscount");
        builder.AddAttribute(3, "ChildContent", new RenderFragment(RenderStock));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(4);
        builder.AddComponentParameter(5, "xs", ShowQuantity ? 1 : 2);
        builder.AddComponentParameter(6, "Class", "d-inline productUnitMeasure");
        // The lambda captures Model at render time, and the literal label is shown as given above
        // the unit.
        builder.AddAttribute(7, "ChildContent", new RenderFragment(content => RenderLabeledValue(content, "JM", Model.UnitOfMeasure)));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(8);
        builder.AddComponentParameter(9, "xs", ShowQuantity ? 2 : 3);
        builder.AddComponentParameter(10, "Class", "d-inline productPriceAfterDiscount");
        // The "n2" format gives two decimals with group separators under the current culture; in
        // en-US, 1234.5 becomes "1,234.50".
        builder.AddAttribute(11, "ChildContent", new RenderFragment(content => RenderLabeledValue(content, "Cena", Model.Price.ToString("n2"))));
        builder.CloseComponent();

        // The quantity column exists only when ShowQuantity is set; the widths above widen the
        // stock, unit and price columns when it is absent.
        if (ShowQuantity)
        {
            builder.OpenComponent<MudItem>(12);
            builder.AddComponentParameter(13, "xs", 3);
            builder.AddComponentParameter(14, "Class", "d-flex justify-center");
            builder.AddAttribute(15, "ChildContent", new RenderFragment(RenderQuantity));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudItem>(16);
        builder.AddComponentParameter(17, "xs", 3);
        builder.AddComponentParameter(18, "Class", "d-inline ");
        builder.AddAttribute(19, "ChildContent", new RenderFragment(RenderAddButton));
        builder.CloseComponent();
    }

    private void RenderStock(RenderTreeBuilder builder)
    {
        // Stock is shown only for types other than Service and Set. For those two types the column
        // stays but is empty.
        if (Model.ProductType != ProductType.Service && Model.ProductType != ProductType.Set)
        {
            RenderLabeledValue(builder, "Stan", Model.AmountToSale.ToString("n2"));
        }
    }

    /// <summary>
    /// Static and parameterised so the stock, unit and price columns share one two-line layout: a
    /// small label over a larger value. Sequence numbers 0 to 8 are local to whichever fragment
    /// calls it.
    /// </summary>
    private static void RenderLabeledValue(RenderTreeBuilder builder, string label, object value)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Color", Color.Info);
        builder.AddComponentParameter(2, "Class", "d-block");
        builder.AddAttribute(3, "ChildContent", TextContent(label));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(4);
        builder.AddComponentParameter(5, "Class", "d-block");
        builder.AddComponentParameter(6, "Typo", Typo.h5);
        builder.AddComponentParameter(7, "Color", Color.Dark);
        builder.AddAttribute(8, "ChildContent", TextContent(value));
        builder.CloseComponent();
    }

    private void RenderQuantity(RenderTreeBuilder builder)
    {
        // Products with a weight unit get no quantity controls, which leaves the reserved 3-wide
        // column blank.
        if (Model.IsWeightUnitOfMeasure)
        {
            return;
        }

        builder.OpenComponent<MudIconButton>(0);
        // The decrement and increment buttons call Model's own methods, so any limits on Quantity
        // live in the view model. Because the receiver is this, the field re-renders with the new
        // value.
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Model.DecrementQuantity));
        builder.AddComponentParameter(2, "Class", "d-inline decrementButton");
        builder.AddComponentParameter(3, "Icon", CustomIcons.BlueMinus);
        builder.CloseComponent();

        builder.OpenComponent<MudNumericField<int>>(4);
        builder.AddComponentParameter(5, "HideSpinButtons", true);
        builder.AddComponentParameter(6, "Underline", false);
        // Immediate makes ValueChanged fire while typing rather than only when the field loses
        // focus, so Model.Quantity tracks each keystroke.
        builder.AddComponentParameter(7, "Immediate", true);
        builder.AddComponentParameter(8, "Style", "height:50px;");
        // The pattern is handed to the input as given; the field itself is typed as int.
        builder.AddComponentParameter(9, "Pattern", "[0-9]");
        builder.AddComponentParameter(10, "Class", "d-inline inputColors productCount productToAddInput");
        builder.AddComponentParameter(11, "Value", Model.Quantity);
        builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<int>(this, value => Model.Quantity = value));
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(13);
        builder.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Model.IncrementQuantity));
        builder.AddComponentParameter(15, "Class", "d-inline incremenButton");
        builder.AddComponentParameter(16, "Icon", CustomIcons.BluePlus);
        builder.CloseComponent();
    }

    private void RenderAddButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        // Passes the current Model to the parent; this component itself changes no state when
        // adding.
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAddClick.InvokeAsync(Model)));
        builder.AddComponentParameter(2, "FullWidth", true);
        builder.AddComponentParameter(3, "Class", "addProductToReceiptButton");
        builder.AddComponentParameter(4, "Color", Color.Primary);
        builder.AddComponentParameter(5, "Variant", Variant.Filled);
        builder.AddAttribute(6, "ChildContent", new RenderFragment(RenderAddButtonContent));
        builder.CloseComponent();
    }

    /// <summary>
    /// The button caption is fixed text.
    /// </summary>
    private static void RenderAddButtonContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddAttribute(1, "ChildContent", TextContent("Dodaj"));
        builder.CloseComponent();
    }
}
