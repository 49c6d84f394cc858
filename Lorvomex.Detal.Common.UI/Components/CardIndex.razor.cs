/*
 * Shows a screen of navigation tiles, each opening a different listing page, plus a back button to
 * the sell page. On initialization it asks the injected permission service about three read
 * permissions and keeps the answers in flags. The render tree then emits a tile only for each
 * granted flag. Every tile and the back button route through the navigation service with a page
 * value and a null argument. The permission checks are awaited, so the first render can happen
 * before they finish; it shows no tiles until the component re-renders once initialization
 * completes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading.Tasks;
using Lorvomex.Detal.Common.UI.Models;
using MediatR;
using MudBlazor;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Common.UI.Components
{
    public class CardIndex : ComponentBase
    {
        /// <summary>
        /// SVG path markup handed to MudIcon as the sale-document tile's icon; the contractor
        /// constant below is used the same way, while the payments tile takes its icon from
        /// CustomIcons.
        /// </summary>
        private const string SaleDocumentIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 3H5c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h14c1.1 0 2-.9 2-2V5c0-1.1-.9-2-2-2zm-5 14H7v-2h7v2zm3-4H7v-2h10v2zm0-4H7V7h10v2z\"/>";
        private const string ContractorIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm0 2c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";

        /// <summary>
        /// The flags start as false, so a tile stays hidden until its permission check has returned
        /// true.
        /// </summary>
        private bool canOpenSaleDocumentCardIndex;
        private bool canOpenPaymentCardIndex;
        private bool canOpenContractorCardIndex;

        [Inject]
        private ICurrentUserPermission CurrentUserPermission { get; set; } = default!;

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

        protected override async Task OnInitializedAsync()
        {
            // The checks run one after another; each await can yield, and the component renders
            // again when the whole method completes, which is when granted tiles appear.
            canOpenSaleDocumentCardIndex = await CurrentUserPermission.HasAccessAsync(Permission.CardIndexSaleDocumentsRead);
            canOpenPaymentCardIndex = await CurrentUserPermission.HasAccessAsync(Permission.CardIndexPaymentsRead);
            canOpenContractorCardIndex = await CurrentUserPermission.HasAccessAsync(Permission.CardIndexContractors);
        }

        public void SaleDocumentClicked()
        {
            // Each of the four click handlers passes only a target page, with null as the second
            // argument.
            NavigationService.Navigate(ApplicationPage.SaleDocuments, null);
        }

        public void ContractorClicked()
        {
            NavigationService.Navigate(ApplicationPage.Contractors, null);
        }

        public void BackClicked()
        {
            NavigationService.Navigate(ApplicationPage.Sell, null);
        }

        public void PaymentsClicked()
        {
            NavigationService.Navigate(ApplicationPage.Payments, null);
        }

        /// <summary>
        /// Lays out a top bar row and, below it, a MudGrid whose items come from
        /// RenderCardIndexItems. Each nested RenderFragment lambda starts its sequence numbers at 0
        /// because each fragment builds its own frame list.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "height:100%");

            builder.OpenComponent<MudItem>(2);
            builder.AddComponentParameter(3, "Class", "d-flex align-center gap-2");
            builder.AddComponentParameter(4, "Style", "padding:20px 0 0 20px");
            // The method group is cast to RenderFragment so the top bar is built by RenderTopBar
            // each time this fragment renders.
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)RenderTopBar);
            builder.CloseComponent();

            builder.OpenComponent<MudItem>(6);
            builder.AddComponentParameter(7, "Class", "card-index-list");
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(list =>
            {
                list.OpenComponent<MudGrid>(0);
                list.AddComponentParameter(1, "ChildContent", (RenderFragment)RenderCardIndexItems);
                list.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void RenderTopBar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudButton>(0);
            // Binding BackClicked with this component as receiver sends the user to the sell page
            // and lets this component re-render after the handler.
            builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, BackClicked));
            builder.AddComponentParameter(2, "Class", "managmentButtonColors topBarManagmentButton");
            builder.AddComponentParameter(3, "Variant", Variant.Filled);
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudIcon>(0);
                content.AddComponentParameter(1, "Color", Color.Primary);
                content.AddComponentParameter(2, "Icon", CustomIcons.ChevronLeft);
                content.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudText>(5);
            builder.AddComponentParameter(6, "Color", Color.Primary);
            builder.AddComponentParameter(7, "Class", "productCategoryInfo");
            builder.AddComponentParameter(8, "Typo", Typo.h6);
            builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Kartoteki")));
            builder.CloseComponent();
        }

        /// <summary>
        /// On screen the tiles always appear in this order: sale documents, contractors, payments,
        /// whatever order the permissions were checked in. Each tile sits in its own region with a
        /// fixed number. If one tile is hidden, the others keep the same sequence identity, so
        /// diffing doesn't confuse them. Inside a region, RenderCardIndexButton can reuse sequence
        /// numbers from 0.
        /// </summary>
        private void RenderCardIndexItems(RenderTreeBuilder builder)
        {
            if (canOpenSaleDocumentCardIndex)
            {
                builder.OpenRegion(0);
                RenderCardIndexButton(builder, SaleDocumentClicked, SaleDocumentIcon, "Dokumenty sprzedaży");
                builder.CloseRegion();
            }
            if (canOpenContractorCardIndex)
            {
                builder.OpenRegion(1);
                RenderCardIndexButton(builder, ContractorClicked, ContractorIcon, "Kontrahenci");
                builder.CloseRegion();
            }
            if (canOpenPaymentCardIndex)
            {
                builder.OpenRegion(2);
                RenderCardIndexButton(builder, PaymentsClicked, CustomIcons.CoinDollar, "Płatności");
                builder.CloseRegion();
            }
        }

        /// <summary>
        /// Builds one tile: a grid item spanning 4 of MudGrid's 12 columns, so three tiles fit per
        /// row. The item holds a full-width button whose paper shows the icon above the label. The
        /// lambdas capture onClick, icon and name, so each fragment renders the values from the
        /// call that created it.
        /// </summary>
        private void RenderCardIndexButton(RenderTreeBuilder builder, Action onClick, string icon, string name)
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddComponentParameter(1, "xs", 4);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudButton>(0);
                // Creating the callback from the plain Action with this as receiver makes the
                // component re-render after the tile's handler runs.
                item.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
                item.AddComponentParameter(2, "Class", "card-index-button d-flex flex-column mud-width-full py-8");
                item.AddComponentParameter(3, "ChildContent", (RenderFragment)(button =>
                {
                    button.OpenComponent<MudPaper>(0);
                    button.AddComponentParameter(1, "Elevation", 0);
                    button.AddComponentParameter(2, "Class", "d-flex flex-column mud-width-full py-2");
                    button.AddComponentParameter(3, "ChildContent", (RenderFragment)(paper =>
                    {
                        paper.OpenComponent<MudItem>(0);
                        paper.AddComponentParameter(1, "Class", "card-index");
                        paper.AddComponentParameter(2, "ChildContent", (RenderFragment)(card =>
                        {
                            card.OpenComponent<MudIcon>(0);
                            card.AddComponentParameter(1, "Class", "card-index-icon");
                            card.AddComponentParameter(2, "Icon", icon);
                            card.AddComponentParameter(3, "Size", Size.Large);
                            card.CloseComponent();

                            card.OpenComponent<MudItem>(4);
                            card.AddComponentParameter(5, "ChildContent", (RenderFragment)(label =>
                            {
                                label.OpenComponent<MudText>(0);
                                label.AddComponentParameter(1, "Class", "card-index-name");
                                label.AddComponentParameter(2, "Typo", Typo.h6);
                                label.AddComponentParameter(3, "Align", Align.Start);
                                label.AddComponentParameter(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, name)));
                                label.CloseComponent();
                            }));
                            card.CloseComponent();
                        }));
                        paper.CloseComponent();
                    }));
                    button.CloseComponent();
                }));
                item.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
