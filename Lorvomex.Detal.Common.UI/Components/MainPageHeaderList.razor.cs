/*
 * Renders a fixed column-header row for a list, built directly with RenderTreeBuilder rather than
 * markup. BuildRenderTree nests a MudItem and then a two-column MudGrid that splits its 12 columns
 * 5 and 7. Each column holds an inner MudGrid whose captioned cells are all produced by
 * AddHeaderCell, so every cell has the same MudItem-around-MudText shape. Captions and widths are
 * constants, and the rendering code reads no parameters or injected services.
 */
#pragma warning disable 1591

namespace Lorvomex.Detal.Common.UI.Components
{
    using Interfaces;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using MudBlazor;


    public class MainPageHeaderList : ComponentBase
    {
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

        #region Rendering
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // Adds a valueless attribute to the root div, the form Blazor's scoped CSS matches, so
            // styles scoped to it apply to this element.
            builder.AddAttribute(1, "b-jg85bhrljr");
            builder.OpenComponent<MudItem>(2);
            builder.AddAttribute(3, "Class", "listHeader");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<MudGrid>(5);
                row.AddAttribute(6, "Spacing", 0);
                row.AddAttribute(7, "ChildContent", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<MudItem>(8);
                    // The left column takes 5 of the 12 grid columns and the right one takes 7,
                    // together filling the row.
                    columns.AddAttribute(9, "xs", 5);
                    columns.AddAttribute(10, "Style", "padding-left:20px;");
                    columns.AddAttribute(11, "ChildContent", (RenderFragment)(left =>
                    {
                        left.OpenComponent<MudGrid>(12);
                        left.AddAttribute(13, "ChildContent", (RenderFragment)(cells =>
                        {
                            // Starts are 10 apart because AddHeaderCell uses start through
                            // start+7, so 20..27 and 30..37 never overlap. Widths 1 and 11 fill
                            // the inner 12-column grid.
                            AddHeaderCell(cells, 20, 1, "lpTag", "d-inline headerTags ", "LP");
                            AddHeaderCell(cells, 30, 11, "nameTag", "d-inline headerTags nameTag", "Nazwa produktu / Kod paskowy / Kod");
                        }));
                        left.CloseComponent();
                    }));
                    columns.CloseComponent();

                    columns.OpenComponent<MudItem>(40);
                    columns.AddAttribute(41, "xs", 7);
                    columns.AddAttribute(42, "ChildContent", (RenderFragment)(right =>
                    {
                        right.OpenComponent<MudGrid>(43);
                        right.AddAttribute(44, "Class", "d-flex align-center justify-end");
                        right.AddAttribute(45, "Spacing", 2);
                        right.AddAttribute(46, "ChildContent", (RenderFragment)(cells =>
                        {
                            // Widths 4+1+2+2+2, plus the trailing blank item's 1, add up to 12. A
                            // null itemClass makes AddHeaderCell leave out the Class attribute for
                            // this cell.
                            AddHeaderCell(cells, 50, 4, null, "d-inline quantity headerTags", "Ilość");
                            AddHeaderCell(cells, 60, 1, "d-flex justify-center", "d-inline headerTags", "JM");
                            AddHeaderCell(cells, 70, 2, "priceTags", "d-inline headerTags", "Cena");
                            AddHeaderCell(cells, 80, 2, "discount", "d-inline headerTags", "Rabat");
                            AddHeaderCell(cells, 90, 2, "priceTags", "d-inline headerTags", "Wartość zł");
                            // An empty one-column item completes the 12 and leaves the last column
                            // blank. Its sequence of 100 sits past the 90..97 range used by the
                            // cell before it.
                            cells.OpenComponent<MudItem>(100);
                            cells.AddAttribute(101, "xs", 1);
                            cells.CloseComponent();
                        }));
                        right.CloseComponent();
                    }));
                    columns.CloseComponent();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Emits one header cell: a MudItem of width xs wrapping a MudText that shows caption with
        /// textClass. Frames use fixed offsets 0 to 7 from sequence, so each call site keeps stable
        /// sequence numbers across renders for Blazor's diffing. The nested fragments run later,
        /// when MudItem and MudText render their ChildContent.
        /// </summary>
        private static void AddHeaderCell(RenderTreeBuilder builder, int sequence, int xs, string itemClass, string textClass, string caption)
        {
            builder.OpenComponent<MudItem>(sequence);
            builder.AddAttribute(sequence + 1, "xs", xs);
            // Skipping sequence+2 when there is no class is allowed, because sequence numbers need
            // only rise in source order and need not be contiguous.
            if (itemClass != null)
            {
                builder.AddAttribute(sequence + 2, "Class", itemClass);
            }
            builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudText>(sequence + 4);
                item.AddAttribute(sequence + 5, "Class", textClass);
                item.AddAttribute(sequence + 6, "ChildContent", (RenderFragment)(textContent => textContent.AddContent(sequence + 7, caption)));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }
        #endregion
    }
}
