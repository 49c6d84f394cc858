/*
 * A wizard step that collects gift card settings into the shared WizardModel. On initialization it
 * loads lookup lists through MediatR queries: payment registries, departments, payment document
 * types of three characters and warehouse release document types. It then renders a MudGrid of
 * hand-built MudSelect fields. The selects cascade. Choosing a registry narrows the payment
 * document types to the character matched to that registry's type. Choosing a document type
 * fetches its series. Validate checks that all six selections are set and writes an error text for
 * each empty one, which the matching select shows beneath itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Common.UI.Components.AddCompanyWizard;

/// <summary>
/// The component builds its markup in BuildRenderTree rather than in a template. Its selections
/// live on WizardModel, while the lists offered to the user live in the DataSource properties.
/// </summary>
public class GiftCardSettings : ComponentBase, ICompanyWizardStep
{
    [Parameter]
    public CompanyWizardModel WizardModel { get; set; }

    [Inject]
    private ICurrentCompanyService CurrentCompanyService { get; set; }

    /// <summary>
    /// Always returns 1; the step reports this constant through ICompanyWizardStep.
    /// </summary>
    public int Columns => 1;

    /// <summary>
    /// Each Selected…Error property holds the text shown under its select. A null or empty value
    /// means the select is not in an error state, because AddSelect derives its Error flag from
    /// string.IsNullOrEmpty.
    /// </summary>
    public string SelectedGiftCardRegistryError { get; set; }

    public string SelectedGiftCardDepartmentError { get; set; }

    public string SelectedGiftCardPaymentDocumentTypeError { get; set; }

    public string SelectedGiftCardPaymentDocumentSerieError { get; set; }

    public string SelectedGiftCardWarehouseDocumentTypeError { get; set; }

    public string SelectedGiftCardWarehouseDocumentSerieError { get; set; }

    /// <summary>
    /// Holds the combined unfiltered pool of CashInflow, CashOutflow and MixedDocument types loaded
    /// once at startup. OnGiftCardPaymentRegistryChanged filters this pool into
    /// GiftCardPaymentDocumentTypeDataSource, so the pool must be filled before a registry is
    /// picked.
    /// </summary>
    public List<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> PaymentDocumentTypeDataSource { get; set; }


    public IReadOnlyList<RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry> GiftCardRegistryDataSource { get; set; }

    public IReadOnlyList<RetrieveAllDepartmentsQueryReponse.Department> GiftCardDepartmentDataSource { get; set; }

    /// <summary>
    /// Stays null until a registry is chosen through the select, and AddSelect renders no items for
    /// a null source. Until then the payment document type select is empty.
    /// </summary>
    public IReadOnlyList<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> GiftCardPaymentDocumentTypeDataSource { get; set; }

    public IReadOnlyList<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie> GiftCardPaymentDocumentSerieDataSource { get; set; }

    public IReadOnlyList<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> GiftCardWarehouseDocumentTypeDataSource { get; set; }

    public IReadOnlyList<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie> GiftCardWarehouseDocumentSerieDataSource { get; set; }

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
    /// Runs the queries one after another in a fixed order. Each result is stored only when its
    /// IsSuccess is true, so a failed query leaves its list as it was and sets an error text
    /// instead of throwing.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Starts true and is AND-ed with each query result, so it turns false on the first failure
        // and stays false.
        var success = true;

        PaymentDocumentTypeDataSource = new List<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();

        var paymentDocumentCharacter = LorvomexEnums.DocumentCharacter.CashInflow;

        var responsePaymentDocumentTypes =
            await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(paymentDocumentCharacter));

        // A failed query does not stop the following ones. For example, if only the CashOutflow
        // query fails, the pool still holds the CashInflow and MixedDocument types, and one shared
        // error is set below.
        success = success && responsePaymentDocumentTypes.IsSuccess;

        if (responsePaymentDocumentTypes.IsSuccess)
        {
            PaymentDocumentTypeDataSource.AddRange(responsePaymentDocumentTypes.Data
                .DocumentTypes);
        }

        paymentDocumentCharacter = LorvomexEnums.DocumentCharacter.CashOutflow;
        responsePaymentDocumentTypes = await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(paymentDocumentCharacter));

        success = success && responsePaymentDocumentTypes.IsSuccess;

        if (responsePaymentDocumentTypes.IsSuccess)
        {
            PaymentDocumentTypeDataSource.AddRange(responsePaymentDocumentTypes.Data.DocumentTypes);
        }

        paymentDocumentCharacter = LorvomexEnums.DocumentCharacter.MixedDocument;
        responsePaymentDocumentTypes = await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(paymentDocumentCharacter));

        success = success && responsePaymentDocumentTypes.IsSuccess;

        if (responsePaymentDocumentTypes.IsSuccess)
        {
            PaymentDocumentTypeDataSource.AddRange(responsePaymentDocumentTypes.Data
                .DocumentTypes);
        }

        // At this point the flag reflects only the three payment document type queries. Any
        // failure among them is reported on the payment document type select.
        if (!success)
        {
            SelectedGiftCardPaymentDocumentTypeError = "Nie udało się pobrać typów dokumentów";
        }

        // Unlike the payment types, the registries, departments and warehouse types are assigned
        // straight to the lists bound to their selects, with no filtering step.
        var responseRegistry = await Mediator.Send(new RetrieveAllPaymentRegistriesQuery());

        success = success && responseRegistry.IsSuccess;

        if (responseRegistry.IsSuccess)
        {
            GiftCardRegistryDataSource = responseRegistry.Data.PaymentRegistries;
        }
        else
        {
            SelectedGiftCardRegistryError = "Nie udało się rejestrów płatności";
        }

        var responseDepartments = await Mediator.Send(new RetrieveAllDepartmentsQuery());

        success = success && responseDepartments.IsSuccess;

        if (responseDepartments.IsSuccess)
        {
            GiftCardDepartmentDataSource = responseDepartments.Data.Departments;
        }
        else
        {
            SelectedGiftCardDepartmentError = "Nie udało się dzaiłów";
        }

        // Warehouse release document types are loaded once and do not depend on the chosen
        // registry.
        var warehouseDocumentCharacter = LorvomexEnums.DocumentCharacter.WarehouseReleaseDocument;
        var responseWarehouseDocumentTypes =
            await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(warehouseDocumentCharacter));

        success = success && responseWarehouseDocumentTypes.IsSuccess;

        if (responseWarehouseDocumentTypes.IsSuccess)
        {
            GiftCardWarehouseDocumentTypeDataSource = responseWarehouseDocumentTypes.Data.DocumentTypes;
        }
        else
        {
            SelectedGiftCardWarehouseDocumentTypeError = "Nie udało się typów dokumentów WZ";
        }

        // Requests a render now that the lists and any error texts are in place.
        StateHasChanged();
    }

    /// <summary>
    /// Recomputes all six errors from scratch and returns false if any selection on WizardModel is
    /// null. For example, with every field set except the warehouse series, only that select shows
    /// its error and the method returns false.
    /// </summary>
    public async Task<bool> Validate()
    {
        try
        {
            var isValid = true;

            SelectedGiftCardRegistryError = null;
            SelectedGiftCardDepartmentError = null;
            SelectedGiftCardPaymentDocumentTypeError = null;
            SelectedGiftCardPaymentDocumentSerieError = null;
            SelectedGiftCardWarehouseDocumentTypeError = null;
            SelectedGiftCardWarehouseDocumentSerieError = null;

            // Each check replaces any earlier text, including load errors from OnInitializedAsync.
            // It is based only on whether the model value is null.
            SelectedGiftCardRegistryError = WizardModel.SelectedGiftCardRegistry is null ? "Pole nie może być puste" : null;
            SelectedGiftCardDepartmentError = WizardModel.SelectedGiftCardDepartment is null ? "Pole nie może być puste" : null;
            SelectedGiftCardPaymentDocumentTypeError = WizardModel.SelectedGiftCardPaymentDocumentType is null ? "Pole nie może być puste" : null;
            SelectedGiftCardPaymentDocumentSerieError = WizardModel.SelectedGiftCardPaymentDocumentSerie is null ? "Pole nie może być puste" : null;
            SelectedGiftCardWarehouseDocumentTypeError = WizardModel.SelectedGiftCardWarehouseDocumentType is null ? "Pole nie może być puste" : null;
            SelectedGiftCardWarehouseDocumentSerieError = WizardModel.SelectedGiftCardWarehouseDocumentSerie is null ? "Pole nie może być puste" : null;

            if (!string.IsNullOrEmpty(SelectedGiftCardRegistryError) || !string.IsNullOrEmpty(SelectedGiftCardDepartmentError) || !string.IsNullOrEmpty(SelectedGiftCardPaymentDocumentTypeError)
                || !string.IsNullOrEmpty(SelectedGiftCardPaymentDocumentSerieError) || !string.IsNullOrEmpty(SelectedGiftCardWarehouseDocumentTypeError) || !string.IsNullOrEmpty(SelectedGiftCardWarehouseDocumentSerieError))
            {
                isValid = false;
            }

            await Task.Delay(1);

            return isValid;
        }
        finally
        {
            // Sits in finally so that the updated error texts are rendered even if a check throws.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Called from the registry select's ValueChanged. It clears dependent choices only when the
    /// registry type changes, because the document type list depends only on that type. Switching
    /// between two Cash registries keeps the chosen payment type and series.
    /// </summary>
    private void OnGiftCardPaymentRegistryChanged(RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry newPaymentRegistry)
    {
        // The null-conditional comparison also treats a change from or to no registry as a type
        // change when the other side has a type.
        if (WizardModel.SelectedGiftCardRegistry?.Type != newPaymentRegistry?.Type)
        {
            WizardModel.SelectedGiftCardPaymentDocumentType = null;
            WizardModel.SelectedGiftCardPaymentDocumentSerie = null;
        }

        WizardModel.SelectedGiftCardRegistry = newPaymentRegistry;

        // With no registry, the type list becomes an empty list rather than null. The select then
        // shows no options either way.
        if (newPaymentRegistry is null)
        {
            GiftCardPaymentDocumentTypeDataSource = new List<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();
        }
        else
        {
            // Throws NotSupportedException for registry types outside the three mapped ones. The
            // exception escapes this event handler.
            var paymentCharacter = GetRelatedPaymentDocumentCharacterToPaymentRegistryType(newPaymentRegistry.Type);

            // For example, a Deposit registry maps to CashOutflow, so only the CashOutflow types
            // from the pool remain selectable.
            GiftCardPaymentDocumentTypeDataSource = PaymentDocumentTypeDataSource.Where(x => x.Character == paymentCharacter).ToList();
        }
    }

    /// <summary>
    /// Called from the payment document type select. It clears the chosen series when the type
    /// differs under the type's != operator, then loads the series of the new type.
    /// </summary>
    private async Task OnGiftCardPaymentDocumentTypeChanged(RetrieveDocumentTypesByCharacterQueryResponse.DocumentType newDocumentType)
    {
        if (WizardModel.SelectedGiftCardPaymentDocumentType != newDocumentType)
        {
            WizardModel.SelectedGiftCardPaymentDocumentSerie = null;
        }

        WizardModel.SelectedGiftCardPaymentDocumentType = newDocumentType;

        if (newDocumentType is null)
        {
            GiftCardPaymentDocumentSerieDataSource = new List<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>();
        }
        else
        {
            // The series are looked up by the document type's Id each time a type is picked; they
            // are not cached.
            var request = new RetrieveDocumentSeriesByDocumentTypeQuery(newDocumentType.Id);
            var response = await Mediator.Send(request);

            // On failure only the error text is set, and the series list keeps whatever it held
            // before.
            if (!response.IsSuccess)
            {
                SelectedGiftCardPaymentDocumentSerieError = "Nie udało się pobrać serii wybranego typu dokumentu";
            }
            else
            {
                GiftCardPaymentDocumentSerieDataSource = response.Data.DocumentSeries;
            }
        }

        StateHasChanged();
    }

    /// <summary>
    /// Maps each registry type to the document character used to filter payment document types:
    /// Cash to CashInflow, Deposit to CashOutflow and PaymentCard to MixedDocument.
    /// </summary>
    private LorvomexEnums.DocumentCharacter GetRelatedPaymentDocumentCharacterToPaymentRegistryType(LorvomexEnums.PaymentRegistryType paymentRegistryType)
    {
        return paymentRegistryType switch
        {
            LorvomexEnums.PaymentRegistryType.Cash => LorvomexEnums.DocumentCharacter.CashInflow,
            LorvomexEnums.PaymentRegistryType.Deposit => LorvomexEnums.DocumentCharacter.CashOutflow,
            LorvomexEnums.PaymentRegistryType.PaymentCard => LorvomexEnums.DocumentCharacter.MixedDocument,
            _ => throw new NotSupportedException(),
        };
    }

    /// <summary>
    /// Follows the same steps as OnGiftCardPaymentDocumentTypeChanged, but for the warehouse
    /// document type and series pair on WizardModel.
    /// </summary>
    private async Task OnWarehouseDocumentTypeChanged(RetrieveDocumentTypesByCharacterQueryResponse.DocumentType newDocumentType)
    {
        if (WizardModel.SelectedGiftCardWarehouseDocumentType != newDocumentType)
        {
            WizardModel.SelectedGiftCardWarehouseDocumentSerie = null;
        }

        WizardModel.SelectedGiftCardWarehouseDocumentType = newDocumentType;

        if (newDocumentType is null)
        {
            GiftCardWarehouseDocumentSerieDataSource = new List<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>();
        }
        else
        {
            var request = new RetrieveDocumentSeriesByDocumentTypeQuery(newDocumentType.Id);
            var response = await Mediator.Send(request);

            if (!response.IsSuccess)
            {
                SelectedGiftCardWarehouseDocumentSerieError = "Nie udało się pobrać serii wybranego typu dokumentu";
            }
            else
            {
                GiftCardWarehouseDocumentSerieDataSource = response.Data.DocumentSeries;
            }
        }

        StateHasChanged();
    }

    /// <summary>
    /// Always renders the heading and grid. The fields inside the grid appear only when the current
    /// company has gift cards enabled.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>Ustawienia stanowiska - Karty podarunkowe</h3>\r\n");
        builder.OpenComponent<MudGrid>(1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(gridBuilder =>
        {
            // This value is read on every render, so the fields appear or disappear with the
            // service's current value.
            if (CurrentCompanyService.IsGiftCardEnable)
            {
                gridBuilder.OpenComponent<MudItem>(3);
                gridBuilder.AddComponentParameter(4, "md", 12);
                gridBuilder.AddAttribute(5, "ChildContent", (RenderFragment)BuildGiftCardFields);
                gridBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Lays out the fields in order: registry, payment form, payment document type and series,
    /// department, then warehouse document type and series. Every select reads its value from
    /// WizardModel on each render.
    /// </summary>
    private void BuildGiftCardFields(RenderTreeBuilder builder)
    {
        AddSelect(builder, 0, "Rejestr pieniężny",
            WizardModel.SelectedGiftCardRegistry,
            () => WizardModel.SelectedGiftCardRegistry,
            EventCallback.Factory.Create<RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry>(this, OnGiftCardPaymentRegistryChanged),
            SelectedGiftCardRegistryError,
            GiftCardRegistryDataSource);

        // The payment form picker is keyed to the selected registry's Id, which is null when no
        // registry is chosen. Its value is written straight to WizardModel.GiftCardPaymentFormId.
        builder.OpenComponent<PaymentFormSelect>(1);
        builder.AddComponentParameter(2, "RegistryId", WizardModel.SelectedGiftCardRegistry?.Id);
        builder.AddComponentParameter(3, "Value", WizardModel.GiftCardPaymentFormId);
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<int?>(this, (int? value) =>
        {
            WizardModel.GiftCardPaymentFormId = value;
        }));
        builder.CloseComponent();

        // Sequences 0 and 5 to 9 only need to differ from each other and from the 1 to 4 used by
        // the payment form picker. Each AddSelect call opens its own region with its own
        // numbering.
        AddSelect(builder, 5, "Typ dokumentu wpłaty",
            WizardModel.SelectedGiftCardPaymentDocumentType,
            () => WizardModel.SelectedGiftCardPaymentDocumentType,
            EventCallback.Factory.Create<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>(this, OnGiftCardPaymentDocumentTypeChanged),
            SelectedGiftCardPaymentDocumentTypeError,
            GiftCardPaymentDocumentTypeDataSource);

        AddSelect(builder, 6, "Seria dokumentu wpłaty",
            WizardModel.SelectedGiftCardPaymentDocumentSerie,
            () => WizardModel.SelectedGiftCardPaymentDocumentSerie,
            EventCallback.Factory.Create<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>(this, (RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie value) =>
            {
                WizardModel.SelectedGiftCardPaymentDocumentSerie = value;
            }),
            SelectedGiftCardPaymentDocumentSerieError,
            GiftCardPaymentDocumentSerieDataSource);

        AddSelect(builder, 7, "Dział",
            WizardModel.SelectedGiftCardDepartment,
            () => WizardModel.SelectedGiftCardDepartment,
            EventCallback.Factory.Create<RetrieveAllDepartmentsQueryReponse.Department>(this, (RetrieveAllDepartmentsQueryReponse.Department value) =>
            {
                WizardModel.SelectedGiftCardDepartment = value;
            }),
            SelectedGiftCardDepartmentError,
            GiftCardDepartmentDataSource);

        AddSelect(builder, 8, "Typ dokumentu wydania",
            WizardModel.SelectedGiftCardWarehouseDocumentType,
            () => WizardModel.SelectedGiftCardWarehouseDocumentType,
            EventCallback.Factory.Create<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>(this, OnWarehouseDocumentTypeChanged),
            SelectedGiftCardWarehouseDocumentTypeError,
            GiftCardWarehouseDocumentTypeDataSource);

        AddSelect(builder, 9, "Seria dokumentu wydania",
            WizardModel.SelectedGiftCardWarehouseDocumentSerie,
            () => WizardModel.SelectedGiftCardWarehouseDocumentSerie,
            EventCallback.Factory.Create<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>(this, (RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie value) =>
            {
                WizardModel.SelectedGiftCardWarehouseDocumentSerie = value;
            }),
            SelectedGiftCardWarehouseDocumentSerieError,
            GiftCardWarehouseDocumentSerieDataSource);
    }

    /// <summary>
    /// Emits one MudSelect with a fixed look, inside a region keyed by sequence. This lets every
    /// call reuse the inner sequence numbers 0 to 13 without clashing. The value, For expression
    /// and ValueChanged callback together make up the binding, so a change reaches WizardModel only
    /// through valueChanged.
    /// </summary>
    private void AddSelect<T>(RenderTreeBuilder builder, int sequence, string label, T value, Expression<Func<T>> valueExpression,
        EventCallback<T> valueChanged, string error, IEnumerable<T> dataSource)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSelect<T>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "AnchorOrigin", Origin.BottomCenter);
        builder.AddComponentParameter(3, "AdornmentIcon", CustomIcons.ChevronDown);
        builder.AddComponentParameter(4, "Class", "formField");
        builder.AddComponentParameter(5, "Value", value);
        // The expression identifies the bound model member to the select.
        builder.AddComponentParameter(6, "For", valueExpression);
        builder.AddComponentParameter(7, "ValueChanged", valueChanged);
        builder.AddComponentParameter(8, "Underline", false);
        builder.AddComponentParameter(9, "Variant", Variant.Text);
        // The error flag and text come from the same string, so setting an error property to null
        // removes both.
        builder.AddComponentParameter(10, "Error", !string.IsNullOrEmpty(error));
        builder.AddComponentParameter(11, "ErrorText", error);
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(itemsBuilder =>
        {
            // A null source renders a select with no options instead of failing.
            if (dataSource != null)
            {
                foreach (var item in dataSource)
                {
                    // All items share sequence 13. Without keys, the renderer matches them by
                    // position when the list changes.
                    itemsBuilder.OpenComponent<MudSelectItem<T>>(13);
                    itemsBuilder.AddComponentParameter(14, "Value", item);
                    itemsBuilder.CloseComponent();
                }
            }
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
