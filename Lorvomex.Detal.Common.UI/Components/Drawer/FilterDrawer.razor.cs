/*
 * Hand-built Blazor component that renders a filter panel: a title bar with a close button, a sort
 * selector, optional date-range, price-range and out-of-stock sections, and Clear/Show buttons.
 * Every input reads from and writes into one shared FilterSubmitEventArgs held in Args, so the
 * panel's state is that single object rather than separate fields. OnInitializedAsync must run
 * ClearFilters before the first render, because every render method dereferences Args with the
 * null-forgiving operator. A parent can preset values with PrepareFilterValues and then call
 * RefreshMe to repaint. The panel never applies or closes anything itself; Show hands Args to
 * OnSubmitClick and the close button raises OnCloseClick.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Components.Inputs;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;

namespace Lorvomex.Detal.Common.UI.Components.Drawer;

public class FilterDrawer : ComponentBase
{
    /// <summary>
    /// Each instance gets its own random suffix, so two drawers rendered on one page do not produce
    /// duplicate DOM ids for their price fields; the ids are set once per component instance and
    /// stay stable across re-renders.
    /// </summary>
    private string minPriceFieldId = $"min_{Guid.NewGuid()}";
    private string maxPriceFieldId = $"max_{Guid.NewGuid()}";

    /// <summary>
    /// Shared CSS class list applied to the two date pickers and the two price fields, so all four
    /// range inputs are styled alike.
    /// </summary>
    private const string InputClass = "d-inline inputColors productCount productToAddInput product-quantity-input product-quantity-input-decimals";

    [Inject]
    private IReceiptQueueService ReceiptQueue { get; set; } = default!;

    [Inject]
    private IOSKService OSKService { get; set; } = default!;

    [Inject]
    private INavigationService NavigationService { get; set; } = default!;

    [Inject]
    private IWaiterService WaiterService { get; set; } = default!;

    [Inject]
    private IDialogMessageService DialogMessageService { get; set; } = default!;

    [Inject]
    private IMediator Mediator { get; set; } = default!;

    [Inject]
    private IBarcodeScannerService BarcodeScanner { get; set; } = default!;

    [Inject]
    private IWebApplicationStyleSupplier StyleSupplier { get; set; } = default!;

    /// <summary>
    /// Receives the current Args object when Show is pressed; nothing is raised when individual
    /// inputs change.
    /// </summary>
    [Parameter]
    public EventCallback<FilterSubmitEventArgs> OnSubmitClick { get; set; }

    /// <summary>
    /// Raised by the toolbar close button; the drawer takes no close action of its own, so the
    /// parent decides what closing means.
    /// </summary>
    [Parameter]
    public EventCallback OnCloseClick { get; set; }

    [Parameter]
    public bool PriceFilterEnabled { get; set; }

    [Parameter]
    public bool DateFilterEnable { get; set; }

    [Parameter]
    public bool OutOfStockFilterEnabled { get; set; }

    [Parameter]
    public bool IsSaleDocumentFilter { get; set; }

    /// <summary>
    /// Single mutable state object for all inputs; null until OnInitializedAsync runs, after which
    /// ClearFilters or PrepareFilterValues replace it and the ValueChanged callbacks mutate its
    /// properties in place.
    /// </summary>
    public FilterSubmitEventArgs? Args;

    /// <summary>
    /// Runs before the first render, so Args is non-null by the time BuildRenderTree and its helper
    /// methods dereference it.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        ClearFilters();
        base.OnInitialized();
    }

    /// <summary>
    /// Replaces Args with a fresh object rather than resetting its properties, so an object already
    /// handed to OnSubmitClick keeps the values it had; defaults are no prices, no dates,
    /// SortingOptions.None and the out-of-stock flag false.
    /// </summary>
    public void ClearFilters()
    {
        Args = new FilterSubmitEventArgs(null, null, SortingOptions.None, false, null, null);
    }

    /// <summary>
    /// Lets a parent preload the panel, for example with the filter last submitted; it does not
    /// re-render, so follow it with RefreshMe. No check is made that the minimum is below the
    /// maximum for either price or date.
    /// </summary>
    public void PrepareFilterValues(decimal? minPrice = null, decimal? maxPrice = null, SortingOptions sorting = SortingOptions.None, bool outOfStockProduct = false, DateTime? minDate = null, DateTime? maxDate = null)
    {
        Args = new FilterSubmitEventArgs(minPrice, maxPrice, sorting, outOfStockProduct, minDate, maxDate);
    }

    /// <summary>
    /// StateHasChanged is wrapped in InvokeAsync so it runs on the renderer's synchronization
    /// context, which lets a parent call this from code that is not already on the UI dispatcher.
    /// </summary>
    public async Task RefreshMe()
    {
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Sequence numbers are fixed per call site so Blazor's diff can match elements between
    /// renders; the gaps between them and the fixed numbers inside the conditional blocks keep the
    /// other sections aligned when a section is toggled on or off. Each nested RenderFragment
    /// starts its own sequence space, which is why helpers restart at 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "filterDrawerContent");
        builder.OpenComponent<MudItem>(3);
        builder.AddComponentParameter(4, "Class", "filterMainContainer");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(main =>
        {
            main.OpenComponent<MudGrid>(6);
            // The grid's CSS class is the only layout switch tied to PriceFilterEnabled here; the
            // price section itself is added further down.
            main.AddComponentParameter(7, "Class", PriceFilterEnabled ? "gridContent" : "gridContentPriceEnabled");
            main.AddAttribute(8, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(9);
                grid.AddComponentParameter(10, "xs", 12);
                grid.AddComponentParameter(11, "Class", "gidToolbarContent");
                // The helper is passed as a method-group RenderFragment, so it reads Args when
                // MudItem renders its child content, not when this outer tree is built.
                grid.AddAttribute(12, "ChildContent", (RenderFragment)RenderToolbar);
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(32);
                grid.AddComponentParameter(33, "xs", 12);
                grid.AddComponentParameter(34, "Class", "gidItemContent");
                grid.AddAttribute(35, "ChildContent", (RenderFragment)RenderSorting);
                grid.CloseComponent();

                // Sections appear in a fixed top-to-bottom order: toolbar, sorting, date, price,
                // out-of-stock, buttons; only the middle three depend on parameters.
                if (DateFilterEnable)
                {
                    grid.OpenComponent<MudItem>(66);
                    grid.AddComponentParameter(67, "xs", 12);
                    grid.AddComponentParameter(68, "Class", "gidItemContent");
                    grid.AddAttribute(69, "ChildContent", (RenderFragment)RenderDateFilter);
                    grid.CloseComponent();
                }

                if (PriceFilterEnabled)
                {
                    grid.OpenComponent<MudItem>(106);
                    grid.AddComponentParameter(107, "xs", 12);
                    grid.AddComponentParameter(108, "Class", "gidItemContent");
                    grid.AddAttribute(109, "ChildContent", (RenderFragment)RenderPriceFilter);
                    grid.CloseComponent();
                }

                if (OutOfStockFilterEnabled)
                {
                    // Unlike the other sections, no xs width or Class is given here, so this item
                    // uses MudItem's defaults.
                    grid.OpenComponent<MudItem>(138);
                    grid.AddAttribute(139, "ChildContent", (RenderFragment)RenderOutOfStockFilter);
                    grid.CloseComponent();
                }

                grid.OpenComponent<MudItem>(148);
                grid.AddComponentParameter(149, "xs", 12);
                grid.AddComponentParameter(150, "Class", "buttonContent");
                grid.AddAttribute(151, "ChildContent", (RenderFragment)RenderButtons);
                grid.CloseComponent();
            }));
            main.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Title bar: heading text, a spacer that pushes the close button to the far edge, and the
    /// button itself, which shows only an icon.
    /// </summary>
    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudToolBar>(0);
        builder.AddComponentParameter(1, "Style", "padding: 0px;");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<MudText>(3);
            toolbar.AddComponentParameter(4, "Typo", Typo.h5);
            toolbar.AddComponentParameter(5, "Color", Color.Primary);
            toolbar.AddAttribute(6, "ChildContent", (RenderFragment)(text => text.AddContent(7, "Filtry")));
            toolbar.CloseComponent();

            toolbar.OpenComponent<MudSpacer>(8);
            toolbar.CloseComponent();

            toolbar.OpenComponent<MudButton>(9);
            // The lambda only forwards to the parent's OnCloseClick; Args is left as it is, so
            // reopening the same instance shows the previous selections.
            toolbar.AddComponentParameter(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCloseClick.InvokeAsync()));
            toolbar.AddComponentParameter(11, "Variant", Variant.Filled);
            toolbar.AddComponentParameter(12, "Class", "closeButtons filterCloseButton");
            toolbar.AddAttribute(13, "ChildContent", (RenderFragment)(button =>
            {
                button.OpenComponent<MudIcon>(14);
                button.AddComponentParameter(15, "Icon", CustomIcons.RedCross);
                button.CloseComponent();
            }));
            toolbar.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Sort selector with three fixed choices; the enum values are the same in every mode, and only
    /// the labels for Ascending and Descending change with IsSaleDocumentFilter.
    /// </summary>
    private void RenderSorting(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddComponentParameter(2, "Color", Color.Dark);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(4, "Sortowanie")));
        builder.CloseComponent();

        builder.OpenComponent<MudSelect<SortingOptions>>(5);
        builder.AddComponentParameter(6, "Style", "");
        builder.AddComponentParameter(7, "Class", "inputTextField inputColors");
        builder.AddComponentParameter(8, "AdornmentIcon", CustomIcons.ChevronDown);
        builder.AddComponentParameter(9, "AnchorOrigin", Origin.BottomCenter);
        builder.AddComponentParameter(10, "Underline", false);
        builder.AddComponentParameter(11, "Variant", Variant.Text);
        // Value and ValueChanged together form a manual two-way binding: the select shows
        // Args.Sorting, and each pick writes straight back into it. Because the callback's
        // receiver is this component, Blazor re-renders it after the write.
        builder.AddComponentParameter(12, "Value", Args!.Sorting);
        builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<SortingOptions>(this, value => Args!.Sorting = value));
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(select =>
        {
            select.OpenComponent<MudSelectItem<SortingOptions>>(15);
            select.AddComponentParameter(16, "Value", SortingOptions.None);
            select.AddAttribute(17, "ChildContent", (RenderFragment)(item => item.AddContent(18, " Brak ")));
            select.CloseComponent();

            select.OpenComponent<MudSelectItem<SortingOptions>>(19);
            select.AddComponentParameter(20, "Value", SortingOptions.Ascending);
            select.AddAttribute(21, "ChildContent", (RenderFragment)(item => item.AddContent(22, IsSaleDocumentFilter ? "Kod: Rosnąco" : "Nazwa: od A do Z")));
            select.CloseComponent();

            select.OpenComponent<MudSelectItem<SortingOptions>>(23);
            select.AddComponentParameter(24, "Value", SortingOptions.Descending);
            select.AddAttribute(25, "ChildContent", (RenderFragment)(item => item.AddContent(26, IsSaleDocumentFilter ? "Kod: Malejąco" : "Nazwa: od Z do A")));
            select.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Date range as two side-by-side pickers (xs 6 each, half a 12-column row), bound to
    /// Args.MinDate and Args.MaxDate.
    /// </summary>
    private void RenderDateFilter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddComponentParameter(2, "Class", "");
        builder.AddComponentParameter(3, "Color", Color.Dark);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(5, "Data wystawienia")));
        builder.CloseComponent();

        builder.OpenComponent<MudGrid>(6);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(8);
            grid.AddComponentParameter(9, "xs", 6);
            grid.AddAttribute(10, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudDatePicker>(11);
                item.AddComponentParameter(12, "DateFormat", "dd.MM.yyyy");
                item.AddComponentParameter(13, "Color", Color.Primary);
                item.AddComponentParameter(14, "Class", InputClass);
                // Clearable lets the user set the bound back to null, which is how the lower date
                // bound is switched off.
                item.AddComponentParameter(15, "Clearable", true);
                item.AddComponentParameter(16, "AdornmentColor", Color.Primary);
                item.AddComponentParameter(17, "Underline", false);
                item.AddComponentParameter(18, "Label", "Od");
                item.AddComponentParameter(19, "Date", Args!.MinDate);
                // Writes the picked date, or null when cleared, into Args.MinDate; nothing here
                // compares it with MaxDate.
                item.AddComponentParameter(20, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => Args!.MinDate = value));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(21);
            grid.AddComponentParameter(22, "xs", 6);
            grid.AddAttribute(23, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudDatePicker>(24);
                item.AddComponentParameter(25, "DateFormat", "dd.MM.yyyy");
                item.AddComponentParameter(26, "Color", Color.Primary);
                item.AddComponentParameter(27, "Class", InputClass);
                item.AddComponentParameter(28, "Underline", false);
                item.AddComponentParameter(29, "Clearable", true);
                item.AddComponentParameter(30, "AdornmentColor", Color.Primary);
                item.AddComponentParameter(31, "Label", "Do");
                item.AddComponentParameter(32, "Date", Args!.MaxDate);
                // Same binding as the lower bound but into Args.MaxDate; an upper date earlier
                // than the lower one is accepted as is.
                item.AddComponentParameter(33, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, value => Args!.MaxDate = value));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Price range laid out like the date range, two half-width fields; the heading switches
    /// between two labels depending on IsSaleDocumentFilter, while the bound values stay MinPrice
    /// and MaxPrice.
    /// </summary>
    private void RenderPriceFilter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h6);
        builder.AddComponentParameter(2, "Class", "");
        builder.AddComponentParameter(3, "Color", Color.Dark);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(5, IsSaleDocumentFilter ? "Wartość zł" : "Cena zł")));
        builder.CloseComponent();

        builder.OpenComponent<MudGrid>(6);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(8);
            grid.AddComponentParameter(9, "xs", 6);
            grid.AddAttribute(10, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudNullableNumericFieldExt>(11);
                item.AddComponentParameter(12, "Class", InputClass);
                // The per-instance id from minPriceFieldId is passed through UserAttributes, so
                // the field's element carries an id unique to this drawer.
                item.AddComponentParameter(13, "UserAttributes", new Dictionary<string, object> { ["id"] = minPriceFieldId });
                item.AddComponentParameter(14, "Label", "Od");
                item.AddComponentParameter(15, "DecimalValue", Args!.MinPrice);
                // Bound through the field's DecimalValue and DecimalValueChanged parameters; a
                // null value leaves the lower price bound unset.
                item.AddComponentParameter(16, "DecimalValueChanged", EventCallback.Factory.Create<decimal?>(this, value => Args!.MinPrice = value));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(17);
            grid.AddComponentParameter(18, "xs", 6);
            grid.AddAttribute(19, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudNullableNumericFieldExt>(20);
                item.AddComponentParameter(21, "Class", InputClass);
                item.AddComponentParameter(22, "UserAttributes", new Dictionary<string, object> { ["id"] = maxPriceFieldId });
                item.AddComponentParameter(23, "Label", "Do");
                item.AddComponentParameter(24, "DecimalValue", Args!.MaxPrice);
                // Upper price bound, written into Args.MaxPrice; no ordering against MinPrice is
                // enforced here.
                item.AddComponentParameter(25, "DecimalValueChanged", EventCallback.Factory.Create<decimal?>(this, value => Args!.MaxPrice = value));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Single checkbox bound to Args.OutOfStockProduct, false after ClearFilters; its label text is
    /// the checkbox's ChildContent.
    /// </summary>
    private void RenderOutOfStockFilter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudCheckBox<bool>>(0);
        builder.AddComponentParameter(1, "Class", "checkButton");
        builder.AddComponentParameter(2, "Value", Args!.OutOfStockProduct);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => Args!.OutOfStockProduct = value));
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(checkBox =>
        {
            checkBox.OpenComponent<MudText>(5);
            checkBox.AddAttribute(6, "ChildContent", (RenderFragment)(text => text.AddContent(7, "Ukryj towary ze stanami zerowymi")));
            checkBox.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Action row with two half-width buttons: Clear on the left, Show on the right.
    /// </summary>
    private void RenderButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(0);
        builder.AddComponentParameter(1, "Style", "");
        builder.AddComponentParameter(2, "Class", "gridButtonContent");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(4);
            grid.AddComponentParameter(5, "xs", 6);
            grid.AddComponentParameter(6, "Class", "buttonItems");
            grid.AddAttribute(7, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudButton>(8);
                // Clear only calls ClearFilters; the parent is not notified, so a previously
                // applied filter stays in effect until Show is pressed. Since the receiver is this
                // component, the re-render after the callback shows the reset defaults.
                item.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFilters));
                item.AddComponentParameter(10, "FullWidth", true);
                item.AddComponentParameter(11, "Variant", Variant.Outlined);
                item.AddComponentParameter(12, "Color", Color.Primary);
                item.AddComponentParameter(13, "Class", "d-inline buttons");
                item.AddAttribute(14, "ChildContent", (RenderFragment)(button =>
                {
                    button.OpenComponent<MudText>(15);
                    button.AddAttribute(16, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(17, "Wyczyść filtry")));
                    button.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(18);
            grid.AddComponentParameter(19, "xs", 6);
            grid.AddComponentParameter(20, "Class", "buttonItems");
            grid.AddAttribute(21, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudButton>(22);
                // Passes the live Args object rather than a snapshot. Later edits in the panel
                // mutate that same object until ClearFilters or PrepareFilterValues replaces it,
                // so a parent that keeps the reference sees those edits.
                item.AddComponentParameter(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSubmitClick.InvokeAsync(Args)));
                item.AddComponentParameter(24, "FullWidth", true);
                item.AddComponentParameter(25, "Variant", Variant.Filled);
                item.AddComponentParameter(26, "Color", Color.Primary);
                item.AddComponentParameter(27, "Class", "d-inline buttons");
                item.AddAttribute(28, "ChildContent", (RenderFragment)(button =>
                {
                    button.OpenComponent<MudText>(29);
                    button.AddAttribute(30, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(31, "Pokaż")));
                    button.CloseComponent();
                }));
                item.CloseComponent();
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
