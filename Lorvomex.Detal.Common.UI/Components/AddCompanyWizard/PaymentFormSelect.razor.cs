/*
 * Renders a payment-form drop-down for one payment registry. OnParametersSetAsync loads that
 * registry's forms through MediatR whenever RegistryId changes. BuildRenderTree draws a MudSelect
 * whose first item is a null "Domyślna" entry, followed by one item per loaded form. The chosen id
 * goes out through Value and ValueChanged, and a registry change after the first load resets it to
 * null.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using MediatR;

namespace Lorvomex.Detal.Common.UI.Components.AddCompanyWizard;
public class PaymentFormSelect : ComponentBase
{
    /// <summary>
    /// Registry whose forms were last requested; it is checked after the await so that a response
    /// for a registry that has since been replaced is dropped.
    /// </summary>
    private int? loadedRegistryId;
    /// <summary>
    /// False until the first parameter set, so the first load never raises ValueChanged.
    /// </summary>
    private bool loaded;
    private IReadOnlyList<RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm> forms = [];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudSelect<int?>>(0);
        builder.AddComponentParameter(1, "Label", "Forma płatności");
        builder.AddComponentParameter(2, "Value", Value);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<int?>(this, ValueChanged));
        builder.AddComponentParameter(4, "ToStringFunc", new Func<int?, string>(id =>
        {
            if (id is null) return "Domyślna";
            // Returns null for an id that is not among the loaded forms, for example while the
            // list is empty during a reload.
            return forms.FirstOrDefault(form => form.Id == id)?.ToString();
        }));
        builder.AddComponentParameter(5, "Class", "formField");
        builder.AddComponentParameter(6, "Underline", false);
        builder.AddComponentParameter(7, "Variant", Variant.Text);
        builder.AddComponentParameter(8, "AdornmentIcon", CustomIcons.ChevronDown);
        builder.AddComponentParameter(9, "TransformOrigin", Origin.TopCenter);
        builder.AddComponentParameter(10, "AnchorOrigin", Origin.BottomCenter);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(itemsBuilder =>
        {
            itemsBuilder.OpenComponent<MudSelectItem<int?>>(12);
            // The null item selects no specific form, and ToStringFunc shows it with the same
            // text.
            itemsBuilder.AddComponentParameter(13, "Value", (int?)null);
            itemsBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddMarkupContent(15, "Domyślna")));
            itemsBuilder.CloseComponent();

            foreach (var form in forms)
            {
                itemsBuilder.OpenComponent<MudSelectItem<int?>>(16);
                itemsBuilder.AddComponentParameter(17, "Value", (int?)form.Id);
                itemsBuilder.AddAttribute(18, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(19, form)));
                itemsBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    [Parameter]
    public int? RegistryId { get; set; }

    [Parameter]
    public int? Value { get; set; }

    [Parameter]
    public EventCallback<int?> ValueChanged { get; set; }
    protected override async Task OnParametersSetAsync()
    {
        // Skips reloading when a parent re-render passes the same registry; a first call with a
        // null registry still runs once and marks itself loaded.
        if ((loaded) && (loadedRegistryId == RegistryId)) return;

        var registryId = RegistryId;
        var raiseChanged = loaded;
        loaded = true;
        loadedRegistryId = registryId;
        // Cleared before the query, so until the result arrives only the default item is listed.
        forms = Array.Empty<RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm>();

        // On a change, for example from registry 3 to 5, the bound form id is reset to null before
        // the new forms load.
        if (raiseChanged) { await ValueChanged.InvokeAsync(null); }

        if (registryId is not null)
        {
            var formsResult = await this.Mediator.Send(new RetrieveAllPaymentFormsByPaymentRegistryQuery(registryId.Value));
            // If RegistryId moved on to 7 while the query for 5 was awaited, the later call has
            // set loadedRegistryId to 7, so the result for 5 is ignored.
            if (loadedRegistryId == registryId)
            {
                this.forms = formsResult.IsSuccess ? formsResult.Data.PaymentForms : Array.Empty<RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm>();
            }
        }

        
    }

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

}
