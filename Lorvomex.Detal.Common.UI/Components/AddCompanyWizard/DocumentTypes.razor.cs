/*
 * Drives one company-wizard step where the user picks a warehouse, a sale price type, a
 * warehouse-document flag, and, for receipts and invoices separately, a department, payment
 * registry, payment form, document type, series, catalog, kind and marker. OnInitializedAsync
 * loads each option list through the mediator and fills some defaults into the shared WizardModel.
 * BuildRenderTree draws the selects through the AddSelect helpers. Changing a registry or document
 * type reloads the dependent list for that column and clears its choice. Validate, called from
 * outside through ICompanyWizardStep, turns every missing selection into an error text and returns
 * whether the step may proceed.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System;
using System.Linq;
using System.Threading.Tasks;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using System.Collections.Generic;

namespace Lorvomex.Detal.Common.UI.Components.AddCompanyWizard;

/// <summary>
/// Renders its own tree in code rather than markup, so every select, error text and option list
/// comes from the properties below at each render.
/// </summary>
public class DocumentTypes : ComponentBase, ICompanyWizardStep
{
    [Inject] private IReceiptQueueService ReceiptQueue { get; set; } = default!;

    [Inject] private IOSKService OSKService { get; set; } = default!;
    [Inject] private INavigationService NavigationService { get; set; } = default!;
    [Inject] private IWaiterService WaiterService { get; set; } = default!;
    [Inject] private IDialogMessageService DialogMessageService { get; set; } = default!;
    [Inject] private IMediator Mediator { get; set; } = default!;
    [Inject] private IBarcodeScannerService BarcodeScanner { get; set; } = default!;
    [Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; } = default!;

    /// <summary>
    /// Holds the selections this step reads and writes. It must be set before initialization,
    /// because OnInitializedAsync dereferences it without a null check.
    /// </summary>
    [Parameter] public CompanyWizardModel WizardModel { get; set; }

    public int Columns { get { return 2; } }

    #region Errors

    /// <summary>
    /// Each error property holds the message shown under its select; null or empty means no error.
    /// They are set both by failed list loads and by Validate.
    /// </summary>
    public string SelectedWarehouseError { get; set; }
    public string SelectedSalePriceTypeError { get; set; }

    public string ReceiptSelectedDepartmentError { get; set; }
    public string ReceiptSelectedPaymentRegistryError { get; set; }
    public string ReceiptSelectedPaymentFormError { get; set; }
    public string ReceiptSelectedDocumentTypeError { get; set; }
    public string ReceiptSelectedDocumentSerieError { get; set; }
    public string ReceiptSelectedCatalogError { get; set; }
    public string ReceiptSelectedKindError { get; set; }
    public string ReceiptSelectedMarkerError { get; set; }

    public string InvoiceSelectedDepartmentError { get; set; }
    public string InvoiceSelectedPaymentRegistryError { get; set; }
    public string InvoiceSelectedPaymentFormError { get; set; }
    public string InvoiceSelectedDocumentTypeError { get; set; }
    public string InvoiceSelectedDocumentSerieError { get; set; }
    public string InvoiceSelectedCatalogError { get; set; }
    public string InvoiceSelectedKindError { get; set; }
    public string InvoiceSelectedMarkerError { get; set; }

    #endregion

    #region DataSource Lists

    /// <summary>
    /// Each data source stays null until its query succeeds. AddSelect then renders a select with
    /// no items rather than failing.
    /// </summary>
    public IReadOnlyList<RetrieveAllWarehousesQueryReponse.Warehouse> WarehousesDataSource { get; set; }
    public IReadOnlyList<RetrieveAllSalePriceTypesQueryResponse.SalePriceType> SalePriceTypesDataSource { get; set; }

    public IReadOnlyList<RetrieveAllDepartmentsQueryReponse.Department> DepartmentsDataSource { get; set; }
    public IReadOnlyList<RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry> PaymentRegistriesDataSource { get; set; }
    /// <summary>
    /// Payment forms and document series are kept per column because each list depends on the
    /// registry or document type chosen in that column only.
    /// </summary>
    public IReadOnlyList<RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm> ReceiptPaymentFormsDataSource { get; set; }
    public IReadOnlyList<RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm> InvoicePaymentFormsDataSource { get; set; }
    public IReadOnlyList<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> ReceiptDocumentTypesDataSource { get; set; }
    public IReadOnlyList<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> InvoiceDocumentTypesDataSource { get; set; }
    public IReadOnlyList<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie> ReceiptDocumentSeriesDataSource { get; set; }
    public IReadOnlyList<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie> InvoiceDocumentSeriesDataSource { get; set; }
    public IReadOnlyList<RetrieveAllSaleCatalogsQueryResponse.Catalog> CatalogsDataSource { get; set; }
    public IReadOnlyList<RetrieveAllSaleKindsQueryResponse.Kind> KindsDataSource { get; set; }
    public IReadOnlyList<RetrieveAllSaleMarkersQueryResponse.Marker> MarkersDataSource { get; set; }

    #endregion

    #region Lifecycle
    /// <summary>
    /// The queries run one after another, each awaited in turn. A failure in one leaves its data
    /// source null and sets an error, and loading goes on with the next query.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var warehousesResult = await Mediator.Send(new RetrieveAllWarehousesQuery());
        if (warehousesResult.IsSuccess)
        {
            WarehousesDataSource = warehousesResult.Data.Warehouses;
        }
        else
        {
            SelectedWarehouseError = "Nie udało się pobrać magazynów";
        }

        var salePriceTypesResult = await Mediator.Send(new RetrieveAllSalePriceTypesQuery());
        if (salePriceTypesResult.IsSuccess)
        {
            SalePriceTypesDataSource = salePriceTypesResult.Data.SalePriceTypes;
            // Swaps a preselected price type for the loaded item with the same Id, so the
            // selection refers to an object from the item list. If no Id matches, the old object
            // is kept.
            if (WizardModel.SelectedSalePriceType is not null)
            {
                WizardModel.SelectedSalePriceType = SalePriceTypesDataSource.FirstOrDefault(x => x.Id == WizardModel.SelectedSalePriceType.Id) ?? WizardModel.SelectedSalePriceType;
            }
        }
        else
        {
            SelectedSalePriceTypeError = "Nie udało się pobrać typów cen";
        }

        // Departments and registries feed both columns, but a load failure sets only the receipt
        // error text.
        var departmentsResult = await Mediator.Send(new RetrieveAllDepartmentsQuery());
        if (departmentsResult.IsSuccess)
        {
            DepartmentsDataSource = departmentsResult.Data.Departments;
        }
        else
        {
            ReceiptSelectedDepartmentError = "Nie udało się pobrać działów";
        }

        var paymentRegistriesResult = await Mediator.Send(new RetrieveAllPaymentRegistriesQuery());
        if (paymentRegistriesResult.IsSuccess)
        {
            PaymentRegistriesDataSource = paymentRegistriesResult.Data.PaymentRegistries;
        }
        else
        {
            ReceiptSelectedPaymentRegistryError = "Nie udało się pobrać rejestrów";
        }

        // Two calls with different document characters fill the receipt and invoice lists
        // separately; the same result variable is reused for the second call.
        var documentTypesResult = await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(LorvomexEnums.DocumentCharacter.Paragon));
        if (documentTypesResult.IsSuccess)
        {
            ReceiptDocumentTypesDataSource = documentTypesResult.Data.DocumentTypes;
        }
        else
        {
            ReceiptSelectedDocumentTypeError = "Nie udało się pobrać typów dokumentów";
        }
        documentTypesResult = await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(LorvomexEnums.DocumentCharacter.Invoice));
        if (documentTypesResult.IsSuccess)
        {
            InvoiceDocumentTypesDataSource = documentTypesResult.Data.DocumentTypes;
        }
        else
        {
            InvoiceSelectedDocumentTypeError = "Nie udało się pobrać typów dokumentów";
        }

        var catalogsResult = await Mediator.Send(new RetrieveAllSaleCatalogsQuery());
        if (catalogsResult.IsSuccess)
        {
            CatalogsDataSource = catalogsResult.Data.Catalogs;
            // Defaults apply only when nothing is selected yet, so choices kept in WizardModel
            // from an earlier visit survive. The invoice column copies the receipt default; if no
            // catalog has the exact name, both stay null and Validate later reports both as empty.
            if (WizardModel.ReceiptSelectedCatalog is null)
            {
                WizardModel.ReceiptSelectedCatalog = CatalogsDataSource.FirstOrDefault(x => x.Name == "Dokumenty sprzedaży");
            }
            if (WizardModel.InvoiceSelectedCatalog is null)
            {
                WizardModel.InvoiceSelectedCatalog = WizardModel.ReceiptSelectedCatalog;
            }
        }
        else
        {
            ReceiptSelectedCatalogError = "Nie udało się pobrać typów dokumentów";
        }

        var kindsResult = await Mediator.Send(new RetrieveAllSaleKindsQuery());
        if (kindsResult.IsSuccess)
        {
            KindsDataSource = kindsResult.Data.Kinds;
            if (WizardModel.ReceiptSelectedKind is null)
            {
                // This name is compared after trimming trailing whitespace, and the literal uses a
                // non-breaking space between the words, unlike the plain-space catalog name above.
                WizardModel.ReceiptSelectedKind = KindsDataSource.FirstOrDefault(x => x.Name.TrimEnd() == "Dokumenty\u00A0sprzedaży");
            }
            if (WizardModel.InvoiceSelectedKind is null)
            {
                WizardModel.InvoiceSelectedKind = WizardModel.ReceiptSelectedKind;
            }
        }
        else
        {
            ReceiptSelectedKindError = "Nie udało się pobrać rodzajów";
        }

        var markersResult = await Mediator.Send(new RetrieveAllSaleMarkersQuery());
        if (markersResult.IsSuccess)
        {
            MarkersDataSource = markersResult.Data.Markers;
            if (WizardModel.ReceiptSelectedMarker is null)
            {
                // The same receipt-then-invoice defaulting as for catalogs and kinds, looked up by
                // the marker name that MarkerText also special-cases.
                WizardModel.ReceiptSelectedMarker = MarkersDataSource.FirstOrDefault(x => x.Name == ".pusty");
            }
            if (WizardModel.InvoiceSelectedMarker is null)
            {
                WizardModel.InvoiceSelectedMarker = WizardModel.ReceiptSelectedMarker;
            }
        }
        else
        {
            ReceiptSelectedMarkerError = "Nie udało się pobrać znaczników";
        }
        // Forces a render so the loaded lists and any load-failure errors appear at once.
        StateHasChanged();
    }

    /// <summary>
    /// Recomputes one error per required selection from WizardModel and returns false if any is
    /// set. Because every recomputed error is overwritten here, earlier load-failure messages for
    /// those fields are replaced. The price-type error is checked but never recomputed, so only a
    /// failed price-type load can block on it.
    /// </summary>
    public async Task<bool> Validate()
    {
        try
        {
            SelectedWarehouseError = WizardModel.SelectedWarehouse is null ? "Magazyn nie może być pusty" : null;

            ReceiptSelectedDepartmentError = WizardModel.ReceiptSelectedDepartment is null ? "Dział nie może być pusty" : null;
            ReceiptSelectedPaymentRegistryError = WizardModel.ReceiptSelectedPaymentRegistry is null ? "Rejestr płatności nie może być pusty" : null;
            ReceiptSelectedPaymentFormError = WizardModel.ReceiptSelectedPaymentForm is null ? "Forma płatności nie może być pusta" : null;
            ReceiptSelectedDocumentTypeError = WizardModel.ReceiptSelectedDocumentType is null ? "Typ dokumentu nie może być pusty" : null;
            ReceiptSelectedDocumentSerieError = WizardModel.ReceiptSelectedDocumentSerie is null ? "Seria dokumentu nie może być pusta" : null;
            ReceiptSelectedCatalogError = WizardModel.ReceiptSelectedCatalog is null ? "Katalog nie może być pusty" : null;
            ReceiptSelectedKindError = WizardModel.ReceiptSelectedKind is null ? "Rodzaj nie może być pusty" : null;
            ReceiptSelectedMarkerError = WizardModel.ReceiptSelectedMarker is null ? "Znacznik nie może być pusty" : null;

            InvoiceSelectedDepartmentError = WizardModel.InvoiceSelectedDepartment is null ? "Dział nie może być pusty" : null;
            InvoiceSelectedPaymentRegistryError = WizardModel.InvoiceSelectedPaymentRegistry is null ? "Rejestr płatności nie może być pusty" : null;
            InvoiceSelectedPaymentFormError = WizardModel.InvoiceSelectedPaymentForm is null ? "Forma płatności nie może być pusta" : null;
            InvoiceSelectedDocumentTypeError = WizardModel.InvoiceSelectedDocumentType is null ? "Typ dokumentu nie może być pusty" : null;
            InvoiceSelectedDocumentSerieError = WizardModel.InvoiceSelectedDocumentSerie is null ? "Seria dokumentu nie może być pusta" : null;
            InvoiceSelectedCatalogError = WizardModel.InvoiceSelectedCatalog is null ? "Katalog nie może być pusty" : null;
            InvoiceSelectedKindError = WizardModel.InvoiceSelectedKind is null ? "Rodzaj nie może być pusty" : null;
            InvoiceSelectedMarkerError = WizardModel.InvoiceSelectedMarker is null ? "Znacznik nie może być pusty" : null;

            if (!string.IsNullOrEmpty(SelectedWarehouseError)
                || !string.IsNullOrEmpty(SelectedSalePriceTypeError)
                || !string.IsNullOrEmpty(ReceiptSelectedDepartmentError)
                || !string.IsNullOrEmpty(ReceiptSelectedPaymentRegistryError)
                || !string.IsNullOrEmpty(ReceiptSelectedPaymentFormError)
                || !string.IsNullOrEmpty(ReceiptSelectedDocumentTypeError)
                || !string.IsNullOrEmpty(ReceiptSelectedDocumentSerieError)
                || !string.IsNullOrEmpty(ReceiptSelectedCatalogError)
                || !string.IsNullOrEmpty(ReceiptSelectedKindError)
                || !string.IsNullOrEmpty(ReceiptSelectedMarkerError)
                || !string.IsNullOrEmpty(InvoiceSelectedDepartmentError)
                || !string.IsNullOrEmpty(InvoiceSelectedPaymentRegistryError)
                || !string.IsNullOrEmpty(InvoiceSelectedPaymentFormError)
                || !string.IsNullOrEmpty(InvoiceSelectedDocumentTypeError)
                || !string.IsNullOrEmpty(InvoiceSelectedDocumentSerieError)
                || !string.IsNullOrEmpty(InvoiceSelectedCatalogError)
                || !string.IsNullOrEmpty(InvoiceSelectedKindError)
                || !string.IsNullOrEmpty(InvoiceSelectedMarkerError))
            {
                return false;
            }

            // The true result comes back only after a one-millisecond asynchronous delay, so a
            // successful call always completes asynchronously.
            await Task.Delay(1);

            return true;
        }
        finally
        {
            // Runs on every exit, true, false or exception, so the fresh error texts are always
            // drawn.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Wired as the receipt registry select's ValueChanged callback in place of a plain setter,
    /// because a new registry needs a new payment form list.
    /// </summary>
    private async Task OnReceiptPaymentRegistryChanged(RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry newPaymentRegistry)
    {
        // Uses the type's != operator. When the registry changes, the old payment form is cleared,
        // since it belongs to the previous registry's list. Re-selecting the same registry keeps
        // it.
        if (WizardModel.ReceiptSelectedPaymentRegistry != newPaymentRegistry)
        {
            WizardModel.ReceiptSelectedPaymentForm = null;
        }
        WizardModel.ReceiptSelectedPaymentRegistry = newPaymentRegistry;
        if (newPaymentRegistry is null)
        {
            // Clearing the registry empties the form list instead of querying with a null Id.
            ReceiptPaymentFormsDataSource = new List<RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm>();
        }
        else
        {
            var paymentFormsResult = await Mediator.Send(new RetrieveAllPaymentFormsByPaymentRegistryQuery(newPaymentRegistry.Id));
            if (paymentFormsResult.IsSuccess)
            {
                ReceiptPaymentFormsDataSource = paymentFormsResult.Data.PaymentForms;
            }
            else
            {
                // On failure the previous form list stays in place. The message remains until
                // Validate recomputes this error.
                ReceiptSelectedPaymentFormError = "Nie udało się pobrać form płatności";
            }
        }
        StateHasChanged();
    }

    /// <summary>
    /// Same pattern as the registry handler: a changed document type clears the chosen series, a
    /// null type empties the series list, and otherwise the series for the new type Id are queried.
    /// </summary>
    private async Task OnReceiptDocumentTypeChanged(RetrieveDocumentTypesByCharacterQueryResponse.DocumentType newDocumentType)
    {
        if (WizardModel.ReceiptSelectedDocumentType != newDocumentType)
        {
            WizardModel.ReceiptSelectedDocumentSerie = null;
        }
        WizardModel.ReceiptSelectedDocumentType = newDocumentType;
        if (newDocumentType is null)
        {
            ReceiptDocumentSeriesDataSource = new List<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>();
        }
        else
        {
            var documentSeriesResult = await Mediator.Send(new RetrieveDocumentSeriesByDocumentTypeQuery(newDocumentType.Id));
            if (documentSeriesResult.IsSuccess)
            {
                ReceiptDocumentSeriesDataSource = documentSeriesResult.Data.DocumentSeries;
            }
            else
            {
                ReceiptSelectedDocumentSerieError = "Nie udało się pobrać serii wybranego typu dokumentu";
            }
        }
        StateHasChanged();
    }

    /// <summary>
    /// Invoice counterpart of OnReceiptPaymentRegistryChanged. It touches only invoice fields, so
    /// the two columns' payment forms stay independent.
    /// </summary>
    private async Task OnInvoicePaymentRegistryChanged(RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry newPaymentRegistry)
    {
        if (WizardModel.InvoiceSelectedPaymentRegistry != newPaymentRegistry)
        {
            WizardModel.InvoiceSelectedPaymentForm = null;
        }
        WizardModel.InvoiceSelectedPaymentRegistry = newPaymentRegistry;
        if (newPaymentRegistry is null)
        {
            InvoicePaymentFormsDataSource = new List<RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm>();
        }
        else
        {
            var paymentFormsResult = await Mediator.Send(new RetrieveAllPaymentFormsByPaymentRegistryQuery(newPaymentRegistry.Id));
            if (paymentFormsResult.IsSuccess)
            {
                InvoicePaymentFormsDataSource = paymentFormsResult.Data.PaymentForms;
            }
            else
            {
                InvoiceSelectedPaymentFormError = "Nie udało się pobrać form płatności";
            }
        }
        StateHasChanged();
    }

    /// <summary>
    /// Invoice counterpart of OnReceiptDocumentTypeChanged, touching only invoice series fields.
    /// </summary>
    private async Task OnInvoiceDocumentTypeChanged(RetrieveDocumentTypesByCharacterQueryResponse.DocumentType newDocumentType)
    {
        if (WizardModel.InvoiceSelectedDocumentType != newDocumentType)
        {
            WizardModel.InvoiceSelectedDocumentSerie = null;
        }
        WizardModel.InvoiceSelectedDocumentType = newDocumentType;
        if (newDocumentType is null)
        {
            InvoiceDocumentSeriesDataSource = new List<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>();
        }
        else
        {
            var documentSeriesResult = await Mediator.Send(new RetrieveDocumentSeriesByDocumentTypeQuery(newDocumentType.Id));
            if (documentSeriesResult.IsSuccess)
            {
                InvoiceDocumentSeriesDataSource = documentSeriesResult.Data.DocumentSeries;
            }
            else
            {
                InvoiceSelectedDocumentSerieError = "Nie udało się pobrać serii wybranego typu dokumentu";
            }
        }
        StateHasChanged();
    }
    #endregion

    #region Layout
    /// <summary>
    /// Builds a MudGrid whose items hold the warehouse, the price type, a full-width checkbox row,
    /// and then the receipt and invoice columns. Each column's selects pass sequences 0 to 7, which
    /// AddSelect uses as region numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>Ustawienia stanowiska - typy dokumentów</h3>\r\n");
        builder.OpenComponent<MudGrid>(1);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
        {
            grid.OpenComponent<MudItem>(3);
            // An md value of 6 gives the item half the grid width on medium screens, so two such
            // items share a row; 12 fills the row.
            grid.AddComponentParameter(4, "md", 6);
            grid.AddAttribute(5, "ChildContent", (RenderFragment)(column =>
            {
                AddSelect(column, 0, "Magazyn", WizardModel.SelectedWarehouse, value => WizardModel.SelectedWarehouse = value, SelectedWarehouseError, WarehousesDataSource);
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(6);
            grid.AddComponentParameter(7, "md", 6);
            grid.AddAttribute(8, "ChildContent", (RenderFragment)(column =>
            {
                AddSalePriceTypeSelect(column, 0);
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(9);
            grid.AddComponentParameter(10, "md", 12);
            grid.AddComponentParameter(11, "Style", "padding:0px;");
            grid.AddAttribute(12, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<MudCheckBox<bool>>(0);
                column.AddComponentParameter(1, "Style", "padding:0px;");
                column.AddComponentParameter(2, "Label", "Wystawiaj dokumenty magazynowe do dokumentów sprzedaży");
                column.AddComponentParameter(3, "Value", WizardModel.IssueWarehouseDocumentEnable);
                // Built with this component as receiver, so Blazor re-renders this step after the
                // flag is stored.
                column.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => WizardModel.IssueWarehouseDocumentEnable = value));
                column.CloseComponent();
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(13);
            grid.AddComponentParameter(14, "md", 6);
            grid.AddAttribute(15, "ChildContent", (RenderFragment)(column =>
            {
                AddSelect(column, 0, "Paragon - Dział", WizardModel.ReceiptSelectedDepartment, value => WizardModel.ReceiptSelectedDepartment = value, ReceiptSelectedDepartmentError, DepartmentsDataSource);
                // The registry and document type selects receive ready-made EventCallbacks that
                // run the async handlers, while the other selects pass a plain setter.
                AddSelect(column, 1, "Paragon - Rejestr pieniężny", WizardModel.ReceiptSelectedPaymentRegistry,
                    EventCallback.Factory.Create<RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry>(this, OnReceiptPaymentRegistryChanged),
                    ReceiptSelectedPaymentRegistryError, PaymentRegistriesDataSource);
                AddSelect(column, 2, "Paragon - Forma płatności", WizardModel.ReceiptSelectedPaymentForm, value => WizardModel.ReceiptSelectedPaymentForm = value, ReceiptSelectedPaymentFormError, ReceiptPaymentFormsDataSource);
                AddSelect(column, 3, "Paragon - Typ dokumentu", WizardModel.ReceiptSelectedDocumentType,
                    EventCallback.Factory.Create<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>(this, OnReceiptDocumentTypeChanged),
                    ReceiptSelectedDocumentTypeError, ReceiptDocumentTypesDataSource);
                AddSelect(column, 4, "Paragon - Seria dokumentu", WizardModel.ReceiptSelectedDocumentSerie, value => WizardModel.ReceiptSelectedDocumentSerie = value, ReceiptSelectedDocumentSerieError, ReceiptDocumentSeriesDataSource);
                AddSelect(column, 5, "Paragon - Katalog", WizardModel.ReceiptSelectedCatalog, value => WizardModel.ReceiptSelectedCatalog = value, ReceiptSelectedCatalogError, CatalogsDataSource);
                AddSelect(column, 6, "Paragon - Rodzaj", WizardModel.ReceiptSelectedKind, value => WizardModel.ReceiptSelectedKind = value, ReceiptSelectedKindError, KindsDataSource);
                // Marker selects pass MarkerText as the item formatter; the other selects fall
                // back to the item's own string form.
                AddSelect(column, 7, "Paragon - Znacznik", WizardModel.ReceiptSelectedMarker, value => WizardModel.ReceiptSelectedMarker = value, ReceiptSelectedMarkerError, MarkersDataSource, MarkerText);
            }));
            grid.CloseComponent();

            grid.OpenComponent<MudItem>(16);
            grid.AddComponentParameter(17, "md", 6);
            grid.AddAttribute(18, "ChildContent", (RenderFragment)(column =>
            {
                AddSelect(column, 0, "Faktura - Dział", WizardModel.InvoiceSelectedDepartment, value => WizardModel.InvoiceSelectedDepartment = value, InvoiceSelectedDepartmentError, DepartmentsDataSource);
                AddSelect(column, 1, "Faktura - Rejestr pieniężny", WizardModel.InvoiceSelectedPaymentRegistry,
                    EventCallback.Factory.Create<RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry>(this, OnInvoicePaymentRegistryChanged),
                    InvoiceSelectedPaymentRegistryError, PaymentRegistriesDataSource);
                AddSelect(column, 2, "Faktura - Forma płatności", WizardModel.InvoiceSelectedPaymentForm, value => WizardModel.InvoiceSelectedPaymentForm = value, InvoiceSelectedPaymentFormError, InvoicePaymentFormsDataSource);
                AddSelect(column, 3, "Faktura - Typ dokumentu", WizardModel.InvoiceSelectedDocumentType,
                    EventCallback.Factory.Create<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>(this, OnInvoiceDocumentTypeChanged),
                    InvoiceSelectedDocumentTypeError, InvoiceDocumentTypesDataSource);
                AddSelect(column, 4, "Faktura - Seria dokumentu", WizardModel.InvoiceSelectedDocumentSerie, value => WizardModel.InvoiceSelectedDocumentSerie = value, InvoiceSelectedDocumentSerieError, InvoiceDocumentSeriesDataSource);
                AddSelect(column, 5, "Faktura - Katalog", WizardModel.InvoiceSelectedCatalog, value => WizardModel.InvoiceSelectedCatalog = value, InvoiceSelectedCatalogError, CatalogsDataSource);
                AddSelect(column, 6, "Faktura - Rodzaj", WizardModel.InvoiceSelectedKind, value => WizardModel.InvoiceSelectedKind = value, InvoiceSelectedKindError, KindsDataSource);
                AddSelect(column, 7, "Faktura - Znacznik", WizardModel.InvoiceSelectedMarker, value => WizardModel.InvoiceSelectedMarker = value, InvoiceSelectedMarkerError, MarkersDataSource, MarkerText);
            }));
            grid.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Shows the ".pusty" marker as "(pusty)" in the list; every other marker name is shown
    /// unchanged.
    /// </summary>
    private static string MarkerText(RetrieveAllSaleMarkersQueryResponse.Marker marker)
    {
        return marker.Name == ".pusty" ? "(pusty)" : marker.Name;
    }

    /// <summary>
    /// Wraps a plain setter in an EventCallback bound to this component, so after the value is
    /// stored the component re-renders as it would for an async handler.
    /// </summary>
    private void AddSelect<T>(RenderTreeBuilder builder, int sequence, string label, T value, Action<T> setValue,
        string error, IEnumerable<T> items, Func<T, string> itemText = null)
    {
        AddSelect(builder, sequence, label, value, EventCallback.Factory.Create(this, setValue), error, items, itemText);
    }

    /// <summary>
    /// Opens a region at the caller's sequence so the fixed sequences 0 to 18 inside can be reused
    /// by every select without clashing in render diffing. Parameters take sequences 1 to 12
    /// through AddSelectParameters, and items start at 13.
    /// </summary>
    private void AddSelect<T>(RenderTreeBuilder builder, int sequence, string label, T value, EventCallback<T> valueChanged,
        string error, IEnumerable<T> items, Func<T, string> itemText = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSelect<T>>(0);
        AddSelectParameters(builder, label, value, valueChanged, error);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(content =>
        {
            // A null list, for example after a failed load or before a registry or type is chosen,
            // renders the select with no options.
            if (items != null)
            {
                foreach (var item in items)
                {
                    content.OpenComponent<MudSelectItem<T>>(14);
                    content.AddComponentParameter(15, "Value", item);
                    content.AddAttribute(16, "ChildContent", (RenderFragment)(text =>
                    {
                        // Without a formatter the item object itself is added as content, which
                        // renders its string form. The two branches use distinct sequences, 17 and
                        // 18, so the diff treats them as different content.
                        if (itemText is null)
                        {
                            text.AddContent(17, (object)item);
                        }
                        else
                        {
                            text.AddContent(18, itemText(item));
                        }
                    }));
                    content.CloseComponent();
                }
            }
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Like AddSelect, but adds a leading null option and a ToStringFunc, so the select can show
    /// and accept "no price type" as the default choice.
    /// </summary>
    private void AddSalePriceTypeSelect(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSelect<RetrieveAllSalePriceTypesQueryResponse.SalePriceType>>(0);
        AddSelectParameters(builder, "Typ ceny sprzedaży", WizardModel.SelectedSalePriceType,
            EventCallback.Factory.Create<RetrieveAllSalePriceTypesQueryResponse.SalePriceType>(this, value => WizardModel.SelectedSalePriceType = value),
            SelectedSalePriceTypeError);
        // The selected value's text comes from this function. For example, a null selection
        // displays the same default label as the first item.
        builder.AddComponentParameter(13, "ToStringFunc",
            new Func<RetrieveAllSalePriceTypesQueryResponse.SalePriceType, string>(priceType => priceType?.Name ?? "Domyślny"));
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(content =>
        {
            // When the price types failed to load, even the null default item is omitted, leaving
            // an empty list.
            if (SalePriceTypesDataSource != null)
            {
                content.OpenComponent<MudSelectItem<RetrieveAllSalePriceTypesQueryResponse.SalePriceType>>(15);
                content.AddComponentParameter(16, "Value", (RetrieveAllSalePriceTypesQueryResponse.SalePriceType)null);
                content.AddAttribute(17, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(18, "Domyślny")));
                content.CloseComponent();

                foreach (var item in SalePriceTypesDataSource)
                {
                    content.OpenComponent<MudSelectItem<RetrieveAllSalePriceTypesQueryResponse.SalePriceType>>(19);
                    // Inactive or non-sale price types are still listed but disabled, so a
                    // previously stored one can still be displayed without being newly picked.
                    content.AddComponentParameter(20, "Disabled", !item.Active || item.Kind != LorvomexEnums.PriceKind.Sale);
                    content.AddComponentParameter(21, "Value", item);
                    content.AddAttribute(22, "ChildContent", (RenderFragment)(text => text.AddContent(23, item.Name)));
                    content.CloseComponent();
                }
            }
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Writes the parameters shared by every select at sequences 1 to 12, leaving 0 for the
    /// component itself and 13 onward for the caller's extra parameters and items.
    /// </summary>
    private static void AddSelectParameters<T>(RenderTreeBuilder builder, string label, T value, EventCallback<T> valueChanged, string error)
    {
        builder.AddComponentParameter(1, "FullWidth", false);
        builder.AddComponentParameter(2, "Label", label);
        builder.AddComponentParameter(3, "TransformOrigin", Origin.TopCenter);
        builder.AddComponentParameter(4, "AnchorOrigin", Origin.BottomCenter);
        builder.AddComponentParameter(5, "Class", "formField");
        builder.AddComponentParameter(6, "AdornmentIcon", CustomIcons.ChevronDown);
        builder.AddComponentParameter(7, "Underline", false);
        builder.AddComponentParameter(8, "Variant", Variant.Text);
        // The error flag is derived from the text, so any non-empty error message both marks the
        // field and is shown under it.
        builder.AddComponentParameter(9, "Error", !string.IsNullOrEmpty(error));
        builder.AddComponentParameter(10, "ErrorText", error);
        builder.AddComponentParameter(11, "Value", value);
        builder.AddComponentParameter(12, "ValueChanged", valueChanged);
    }
    #endregion
}
