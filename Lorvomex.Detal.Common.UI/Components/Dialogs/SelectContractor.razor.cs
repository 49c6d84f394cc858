/*
 * Dialog that lists contractors matching ContractorIdentifier and returns the chosen one to
 * whoever opened it. On init it sends a mediator query by length: 11 characters goes to the PESEL
 * lookup, any other length to the NIP lookup. The result is mapped into Contractors for a
 * virtualized list. Picking an entry closes the dialog at once, while editing, creating or picking
 * a GUS entry first goes through the full-screen AddEditContractor form. NewContractorClick and
 * CancelRequest share _cts, isLoading, _showCancelButton and _isCancelled, and those fields drive
 * the layout's spinner and GUS cancel button.
 */
using AutoMapper;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Components.Collections;
using Lorvomex.Detal.Common.UI.Components.Layouts;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Server.Application.Features.Contractors.Queries;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs;

public class SelectContractor : ComponentBase
{
    [CascadingParameter] public MudDialogInstance MudDialog { get; set; }

    [Inject] protected IMapper Mapper { get; set; }

    [Inject] private IReceiptQueueService ReceiptQueue { get; set; }

    [Inject] private IOSKService OSKService { get; set; }

    [Inject] private INavigationService NavigationService { get; set; }

    [Inject] private IWaiterService WaiterService { get; set; }

    [Inject] private IDialogMessageService DialogMessageService { get; set; }

    [Inject] private IMediator Mediator { get; set; }

    [Inject] private IBarcodeScannerService BarcodeScanner { get; set; }

    [Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; }

    [Parameter] public string ContractorIdentifier { get; set; }

    /// <summary>
    /// Set only by NewContractorClick when GUS returns several matches; it switches the list to GUS
    /// mode, extends the title and hides the new-contractor button.
    /// </summary>
    public bool IsFromGus { get; set; }

    /// <summary>
    /// Null until a lookup succeeds; while null, the "not found" text is shown instead of the list.
    /// </summary>
    public List<ContractorViewModel> Contractors { get; set; }

    /// <summary>
    /// Closes this dialog with an Ok result whose data is the chosen view model, and every
    /// successful path ends here.
    /// </summary>
    void Submit(ContractorViewModel selected) => MudDialog.Close(DialogResult.Ok(selected));

    /// <summary>
    /// Created fresh by each NewContractorClick and disposed in its finally block; CancelRequest
    /// cancels whichever source is current.
    /// </summary>
    CancellationTokenSource _cts;
    bool _showCancelButton = false;
    bool _isCancelled = false;
    bool isLoading;

    /// <summary>
    /// Builds the model for a new contractor and, unless cancelled, opens the edit form with it.
    /// With a 10-character identifier it asks GUS first: one match prefills the form, while zero
    /// matches or a failed response give an empty model with only NIP set. With several matches it
    /// shows them in the list instead. Any other length gives a model with only Pesel set.
    /// </summary>
    async Task NewContractorClick()
    {
        try
        {
            // Resetting the cancel flags here lets a second attempt run after an earlier one was
            // cancelled.
            isLoading = true;
            _showCancelButton = false;
            _isCancelled = false;

            _cts = new CancellationTokenSource();

            // Not awaited, so the GUS request runs meanwhile. If nothing has cancelled the token
            // after 5 seconds, the cancel button appears. InvokeAsync marshals the re-render back
            // to the component's dispatcher, because the continuation runs off it.
            Task.Delay(5000).ContinueWith(async t =>
            {
                if (!_cts.Token.IsCancellationRequested)
                {
                    _showCancelButton = true;
                }
                await InvokeAsync(StateHasChanged);
            });

            ContractorViewModel data;

            if (ContractorIdentifier.Length == 10)
            {
                // The token goes inside the query, so CancelRequest can abort this call.
                var response = await Mediator.Send(new RetrieveContractorsFromGUSQuery(ContractorIdentifier, _cts.Token));

                if (response.IsSuccess)
                {
                    if (response.Data.Contractors.Count == 1)
                    {
                        data = Mapper.Map<ContractorViewModel>(response.Data.Contractors[0]);
                    }
                    else if (response.Data.Contractors.Count == 0)
                    {
                        data = new ContractorViewModel() { NIP = ContractorIdentifier };
                    }
                    else
                    {
                        // Returns without opening the form; the finally block still clears
                        // loading, and the list re-renders with GUS results whose selection goes
                        // through SelectContractorFromGusClick.
                        IsFromGus = true;
                        Contractors = Mapper.Map<List<ContractorViewModel>>(response.Data.Contractors);
                        return;
                    }
                }
                else
                {
                    data = new ContractorViewModel() { NIP = ContractorIdentifier };
                }
            }
            else
            {
                data = new ContractorViewModel() { Pesel = ContractorIdentifier };
            }

            // The _isCancelled check stops the form from opening when the user pressed cancel
            // while the lookup was running.
            if (!_isCancelled && data != null)
            {
                var parameters = new DialogParameters();

                parameters.Add("Model", data);
                // Same parameters and full-screen, backdrop-locked options as in
                // EditContractorClick, so both paths open an identical form.
                parameters.Add("IsFormCardIndex", false);

                var options = new DialogOptions()
                {
                    BackdropClick = false,
                    NoHeader = true,
                    FullScreen = true
                };

                var dialog = DialogMessageService.ShowNotification<UI.Components.Dialogs.AddEditContractor>(parameters: parameters, options: options);
                var result = await dialog.Result;

                // Cancelling the form leaves this dialog open so another contractor can be chosen.
                if (result.Canceled)
                {
                    return;
                }
                // A result that is not a ContractorViewModel becomes null, and then the dialog is
                // not closed.
                data = result.Data as ContractorViewModel;


                if (data != null)
                {
                    Submit(data);
                }
            }
        }
        finally
        {
            // Runs on every exit, including the early GUS-list return and a cancelled form, so the
            // spinner and cancel button never stay visible.
            isLoading = false;
            _showCancelButton = false;
            _cts.Dispose();
        }

    }

    /// <summary>
    /// Bound to the layout's OnGUSCancelledClick; it cancels the pending GUS request and sets
    /// _isCancelled so NewContractorClick skips the form.
    /// </summary>
    void CancelRequest()
    {
        _cts.Cancel();
        _showCancelButton = false;
        isLoading = false;
        _isCancelled = true;
        // Forces a re-render at once, so the spinner and cancel button vanish before the awaited
        // request returns.
        StateHasChanged();
    }

    /// <summary>
    /// A plain selection skips the form and returns the listed contractor unchanged.
    /// </summary>
    void SelectContractorClick(ContractorViewModel selected) => Submit(selected);

    /// <summary>
    /// GUS entries are not returned directly; they are opened in the form so the user can review
    /// them before submitting.
    /// </summary>
    async Task SelectContractorFromGusClick(ContractorViewModel selected) => await EditContractorClick(selected);

    /// <summary>
    /// Opens AddEditContractor with the given model and submits whatever model the form returns; a
    /// cancelled form or non-matching data keeps this dialog open.
    /// </summary>
    async Task EditContractorClick(ContractorViewModel selected)
    {
        var parameters = new DialogParameters();

        parameters.Add("Model", selected);
        parameters.Add("IsFormCardIndex", false);

        var options = new DialogOptions()
        {
            BackdropClick = false,
            NoHeader = true,
            FullScreen = true
        };

        var dialog = DialogMessageService.ShowNotification<UI.Components.Dialogs.AddEditContractor>(parameters: parameters, options: options);
        var result = await dialog.Result;

        if (result.Canceled)
        {
            return;
        }
        var data = result.Data as ContractorViewModel;


        if (data != null)
        {
            Submit(data);
        }
    }

    /// <summary>
    /// A null or empty identifier returns early, leaving Contractors null so the "not found"
    /// message shows. A failed response also leaves it unchanged. A successful response with no
    /// contractors gives an empty list instead.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            isLoading = true;
            if (string.IsNullOrEmpty(ContractorIdentifier))
                return;

            if (ContractorIdentifier.Length == 11)
            {
                var response = await Mediator.Send(new RetrieveContractorsFromLorvomexByPeselQuery(ContractorIdentifier));
                if (response.IsSuccess)
                {
                    Contractors = Mapper.Map<List<ContractorViewModel>>(response.Data.Contractors);
                }
            }
            else
            {
                var response = await Mediator.Send(new RetrieveContractorsFromLorvomexByNipQuery(ContractorIdentifier));
                if (response.IsSuccess)
                {
                    Contractors = Mapper.Map<List<ContractorViewModel>>(response.Data.Contractors);
                }
            }
        }
        finally
        {
            isLoading = false;
        }
    }

    /// <summary>
    /// The integer passed with each builder call is a sequence number that must stay fixed for that
    /// call site, so the renderer can match frames between renders and update only what changed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "b-8e3za1efqu");
        builder.OpenComponent<FullScreenDialogLayout>(2);
        // Appends " do dodania" when the list holds GUS results rather than existing contractors.
        builder.AddComponentParameter(3, "PageTitle", "Wybierz kontrahenta" + (IsFromGus ? " do dodania" : ""));
        // isLoading and _showCancelButton are read at each render, so changes to them only show
        // after StateHasChanged or an event callback re-renders.
        builder.AddComponentParameter(4, "IsLoading", isLoading);
        builder.AddComponentParameter(5, "OnGUSCancelledClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelRequest));
        builder.AddComponentParameter(6, "ShowCancelButton", _showCancelButton);
        builder.AddAttribute(7, "Content", new RenderFragment(RenderContent));
        builder.CloseComponent();
        builder.CloseElement();
    }

    void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(8);
        builder.AddComponentParameter(9, "Class", "contractorGridContainer");
        builder.AddAttribute(10, "ChildContent", new RenderFragment(RenderGridItems));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows either the list or the "not found" text, then the new-contractor button unless in GUS
    /// mode. The two branches use separate sequence ranges (11–14 and 60–67) so switching between
    /// them replaces the subtree cleanly.
    /// </summary>
    void RenderGridItems(RenderTreeBuilder builder)
    {
        if (Contractors != null)
        {
            builder.OpenComponent<MudItem>(11);
            builder.AddComponentParameter(12, "xs", 12);
            builder.AddComponentParameter(13, "Class", "gridListHeaderItem");
            builder.AddAttribute(14, "ChildContent", new RenderFragment(RenderContractorList));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudItem>(60);
            builder.AddComponentParameter(61, "xs", 12);
            builder.AddComponentParameter(62, "Style", "text-align:center");
            builder.AddAttribute(63, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<MudText>(64);
                itemBuilder.AddComponentParameter(65, "Class", "noContractorsText");
                itemBuilder.AddAttribute(66, "ChildContent", (RenderFragment)(textBuilder =>
                    textBuilder.AddContent(67, "Nie odnaleziono żadnych kontrahentów dla wprowadzonego NIP/PESEL")));
                itemBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        if (!IsFromGus)
        {
            builder.OpenComponent<MudItem>(68);
            builder.AddComponentParameter(69, "xs", 12);
            builder.AddComponentParameter(70, "Class", "paymentContainer");
            builder.AddAttribute(71, "ChildContent", new RenderFragment(RenderNewContractorButton));
            builder.CloseComponent();
        }
    }

    void RenderContractorList(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(15);
        builder.AddComponentParameter(16, "Class", "mainContent");
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(contentBuilder =>
        {
            contentBuilder.OpenComponent<MudItem>(18);
            contentBuilder.AddComponentParameter(19, "Class", "listHeader");
            contentBuilder.AddAttribute(20, "ChildContent", new RenderFragment(RenderListHeader));
            contentBuilder.CloseComponent();

            contentBuilder.OpenComponent<MudItem>(47);
            contentBuilder.AddComponentParameter(48, "xs", 12);
            contentBuilder.AddComponentParameter(49, "Class", "listContainer");
            contentBuilder.AddAttribute(50, "ChildContent", new RenderFragment(RenderContractorItems));
            contentBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Header row: the outer item takes 10 of 12 columns, split inside into 5 for name/code and 7
    /// for address.
    /// </summary>
    void RenderListHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudGrid>(21);
        builder.AddAttribute(22, "ChildContent", (RenderFragment)(gridBuilder =>
        {
            gridBuilder.OpenComponent<MudItem>(23);
            gridBuilder.AddComponentParameter(24, "xs", 10);
            gridBuilder.AddComponentParameter(25, "Class", "headerListContainer");
            gridBuilder.AddAttribute(26, "ChildContent", (RenderFragment)(containerBuilder =>
            {
                containerBuilder.OpenComponent<MudGrid>(27);
                containerBuilder.AddAttribute(28, "ChildContent", (RenderFragment)(tagsBuilder =>
                {
                    tagsBuilder.OpenComponent<MudItem>(29);
                    tagsBuilder.AddComponentParameter(30, "xs", 5);
                    tagsBuilder.AddComponentParameter(31, "Class", "headerTags");
                    tagsBuilder.AddAttribute(32, "ChildContent", (RenderFragment)(tagBuilder =>
                    {
                        tagBuilder.OpenComponent<MudText>(33);
                        tagBuilder.AddComponentParameter(34, "Class", "d-inline nameTag");
                        tagBuilder.AddAttribute(35, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(36, "Nazwa / Kod")));
                        tagBuilder.CloseComponent();
                    }));
                    tagsBuilder.CloseComponent();

                    tagsBuilder.OpenComponent<MudItem>(38);
                    tagsBuilder.AddComponentParameter(39, "xs", 7);
                    tagsBuilder.AddComponentParameter(40, "Class", "headerTags");
                    tagsBuilder.AddAttribute(41, "ChildContent", (RenderFragment)(tagBuilder =>
                    {
                        tagBuilder.OpenComponent<MudText>(42);
                        tagBuilder.AddComponentParameter(43, "Class", "d-inline adressTag");
                        tagBuilder.AddAttribute(44, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(45, "Adres")));
                        tagBuilder.CloseComponent();
                    }));
                    tagsBuilder.CloseComponent();
                }));
                containerBuilder.CloseComponent();
            }));
            gridBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// MudVirtualize renders only the rows in view, so long lists stay cheap. Each row gets select,
    /// edit and GUS callbacks, and IsFromGus tells it which to offer.
    /// </summary>
    void RenderContractorItems(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudVirtualize<ContractorViewModel>>(51);
        builder.AddComponentParameter(52, "Items", Contractors);
        builder.AddAttribute(53, "ChildContent", (RenderFragment<ContractorViewModel>)(item => itemBuilder =>
        {
            itemBuilder.OpenComponent<ContractorElement>(54);
            itemBuilder.AddComponentParameter(55, "Contractor", item);
            itemBuilder.AddComponentParameter(56, "OnSelectClick", EventCallback.Factory.Create<ContractorViewModel>(this, SelectContractorClick));
            itemBuilder.AddComponentParameter(57, "OnEditClick", EventCallback.Factory.Create<ContractorViewModel>(this, EditContractorClick));
            itemBuilder.AddComponentParameter(58, "OnSelectGus", EventCallback.Factory.Create<ContractorViewModel>(this, SelectContractorFromGusClick));
            itemBuilder.AddComponentParameter(59, "IsFromGus", IsFromGus);
            // Keying by Id lets the renderer keep each row's component tied to its contractor when
            // the list is replaced. Blazor rejects duplicate keys, so Ids must be unique within
            // Contractors.
            itemBuilder.SetKey(item.Id);
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The button's click runs NewContractorClick; the event callback re-renders this component
    /// when the handler finishes.
    /// </summary>
    void RenderNewContractorButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(72);
        builder.AddComponentParameter(73, "Class", "acceptPaymentButtonContainer");
        builder.AddAttribute(74, "ChildContent", (RenderFragment)(itemBuilder =>
        {
            itemBuilder.OpenComponent<MudButton>(75);
            itemBuilder.AddComponentParameter(76, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, NewContractorClick));
            itemBuilder.AddComponentParameter(77, "FullWidth", true);
            itemBuilder.AddComponentParameter(78, "Variant", Variant.Filled);
            itemBuilder.AddComponentParameter(79, "Color", Color.Primary);
            itemBuilder.AddComponentParameter(80, "Class", "d-block buttons");
            itemBuilder.AddAttribute(81, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.OpenComponent<MudText>(82);
                buttonBuilder.AddAttribute(83, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(84, "Nowy kontrahent")));
                buttonBuilder.CloseComponent();
            }));
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
