/*
 * Builds one step of a company setup wizard that collects six settings for a standalone warehouse
 * document: document type, document series, department, kind, catalog and marker.
 * OnInitializedAsync fills five of the option lists through MediatR queries. The series list is
 * filled only when OnDocumentTypeChanged runs after a document type is picked. Each selection is
 * written straight into the shared WizardModel, and each of the six error strings is shown under
 * its select. Validate rewrites all six errors from the model's current selections, and
 * BuildRenderTree draws the selects in two columns through RenderSelect.
 */
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Application.Features.WarehouseDocuments.Queries;
using Lorvomex.Detal.Server.Shared.WellKnown;
namespace Lorvomex.Detal.Common.UI.Components.AddCompanyWizard;
public class StandaloneWarehouseDocumentSettings : ComponentBase, ICompanyWizardStep
{
    /// <summary>
    /// Must be set before initialization, because OnInitializedAsync writes the default marker into
    /// it.
    /// </summary>
    [Parameter]public CompanyWizardModel WizardModel { get ; set ; }

    [Inject] private IReceiptQueueService ReceiptQueue { get; set; }
    [Inject] private IOSKService OSKService { get; set; }
    [Inject] private INavigationService NavigationService { get; set; }
    [Inject] private IWaiterService WaiterService { get; set; }
    [Inject] private IDialogMessageService DialogMessageService { get; set; }
    [Inject] private IMediator Mediator { get; set; }
    [Inject] private IBarcodeScannerService BarcodeScanner { get; set; }
    [Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; }

    public int Columns => 2;

    /// <summary>
    /// Each error string holds either a load-failure message from OnInitializedAsync or
    /// OnDocumentTypeChanged, or a required-field message from Validate. Any non-empty value turns
    /// its select's error state on.
    /// </summary>
    public string SelectedDocumentTypeError { get; set; }
    public string SelectedDocumentSerieError { get; set; }
    public string SelectedDepartmentError { get; set; }
    public string SelectedKindError { get; set; }
    public string SelectedCatalogError { get; set; }
    public string SelectedMarkerError { get; set; }

    /// <summary>
    /// A list stays null if its query fails. RenderSelect then draws the select with no options.
    /// </summary>
    public IReadOnlyList<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> DocumentTypesDataSource { get; set; }
    public IReadOnlyList<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie> DocumentSeriesDataSource { get; set; }
    public IReadOnlyList<RetrieveAllDepartmentsQueryReponse.Department> DepartmentsDataSource { get; set; }
    public IReadOnlyList<RetrieveAllSaleKindsQueryResponse.Kind> KindsDataSource { get; set; }
    public IReadOnlyList<RetrieveAllSaleCatalogsQueryResponse.Catalog> CatalogsDataSource { get; set; }
    public IReadOnlyList<RetrieveAllSaleMarkersQueryResponse.Marker> MarkersDataSource { get; set; }
    /// <summary>
    /// The queries run one after another, and a failed query does not stop the rest. It only sets
    /// that field's error and leaves its list null.
    /// </summary>
    protected async override Task OnInitializedAsync()
    {
        var documentTypesResult = await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(LorvomexEnums.DocumentCharacter.WzRozchodWewnetrzny));
        if (documentTypesResult.IsSuccess)
        {
            DocumentTypesDataSource = documentTypesResult.Data.DocumentTypes;
        }
        else
        {
            SelectedDocumentTypeError = "Nie udało się pobrać typów dokumentów WZ";
        }

        var departmentsResult = await Mediator.Send(new RetrieveAllDepartmentsQuery());
        if (departmentsResult.IsSuccess)
        {
            DepartmentsDataSource = departmentsResult.Data.Departments;
        }
        else
        {
            SelectedDepartmentError = "Nie udało się pobrać działów";
        }

        var kindsResult = await Mediator.Send(new RetrieveWarehouseDocumentKindsQuery());
        if (kindsResult.IsSuccess)
        {
            KindsDataSource = kindsResult.Data.Kinds;
        }
        else
        {
            SelectedKindError = "Nie udało się pobrać rodzajów";
        }

        var catalogsResult = await Mediator.Send(new RetrieveWarehouseDocumentCatalogsQuery());
        if (catalogsResult.IsSuccess)
        {
            CatalogsDataSource = catalogsResult.Data.Catalogs;
        }
        else
        {
            SelectedCatalogError = "Nie udało się pobrać katalogów";
        }

        var markersResult = await Mediator.Send(new RetrieveAllSaleMarkersQuery());
        if (markersResult.IsSuccess)
        {
            MarkersDataSource = markersResult.Data.Markers;
            // `??=` keeps a marker the model already holds, for example when the user comes back
            // to this step. Otherwise it defaults to the marker named ".pusty", or null if there
            // is none.
            WizardModel.StandaloneWarehouseSelectedMarker ??= MarkersDataSource.FirstOrDefault(x => x.Name == ".pusty");
        }
        else
        {
            SelectedMarkerError = "Nie udało się pobrać znaczników";
        }

        // Refreshes the view once, after all lists and errors are set.
        StateHasChanged();
    }
    /// <summary>
    /// Returns true only when all six selections are non-null. Every error is rewritten, so an
    /// earlier load-failure message is cleared once its field has a value. For example, if only the
    /// marker is missing, the method returns false and only the marker select shows an error.
    /// </summary>
    public async Task<bool> Validate()
    {
        try
        {
            SelectedDocumentTypeError = WizardModel.StandaloneWarehouseSelectedDocumentType == null ? "Pole nie może być puste" : null;
            SelectedDocumentSerieError = WizardModel.StandaloneWarehouseSelectedDocumentSerie == null ? "Pole nie może być puste" : null;
            SelectedDepartmentError = WizardModel.StandaloneWarehouseSelectedDepartment == null ? "Pole nie może być puste" : null;
            SelectedKindError = WizardModel.StandaloneWarehouseSelectedKind == null ? "Pole nie może być puste" : null;
            SelectedCatalogError = WizardModel.StandaloneWarehouseSelectedCatalog == null ? "Pole nie może być puste" : null;
            SelectedMarkerError = WizardModel.StandaloneWarehouseSelectedMarker == null ? "Pole nie może być puste" : null;

            // Yields once before the result is computed.
            await Task.Delay(1);
            return string.IsNullOrEmpty(SelectedDocumentTypeError)
                && string.IsNullOrEmpty(SelectedDocumentSerieError)
                && string.IsNullOrEmpty(SelectedDepartmentError)
                && string.IsNullOrEmpty(SelectedKindError)
                && string.IsNullOrEmpty(SelectedCatalogError)
                && string.IsNullOrEmpty(SelectedMarkerError);
        }
        finally
        {
            // Runs on every exit, so the new error texts are rendered whether the method returns
            // or throws.
            StateHasChanged();
        }
    }
    /// <summary>
    /// Wired as the ValueChanged callback of the document-type select. The chosen type drives which
    /// series can be picked.
    /// </summary>
    private async Task OnDocumentTypeChanged(RetrieveDocumentTypesByCharacterQueryResponse.DocumentType newDocumentType)
    {
        // If another document type is being selected reset the document series reference
        // Waiver if user selecting the same type again
        if (WizardModel.StandaloneWarehouseSelectedDocumentType != newDocumentType)
        {
            WizardModel.StandaloneWarehouseSelectedDocumentSerie = null;
        }

        WizardModel.StandaloneWarehouseSelectedDocumentType = newDocumentType;

        if (newDocumentType == null)
        {
            // Clearing the type leaves an empty series list, so no series can be picked.
            DocumentSeriesDataSource = new List<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>();
        }
        else
        {
            var docSeriesResult = await Mediator.Send(new RetrieveDocumentSeriesByDocumentTypeQuery(newDocumentType.Id));
            if (docSeriesResult.IsSuccess)
            {
                DocumentSeriesDataSource = docSeriesResult.Data.DocumentSeries;
            }
            else
            {
                // On failure, the error is set and DocumentSeriesDataSource is not reassigned.
                SelectedDocumentSerieError = "Nie udało się pobrać serii wybranego typu dokumentu";
            }
        }

        StateHasChanged();
    }

    /// <summary>
    /// Builds the markup by hand instead of from Razor. The constant sequence numbers let Blazor
    /// match frames between renders. The left column holds type, series and department, and the
    /// right column holds kind, catalog and marker.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>Ustawienia stanowiska - samodzielny dokument WZ</h3>\r\n");
        builder.OpenComponent<MudGrid>(1);
        // The grid's children are passed as a RenderFragment delegate. They are built when MudGrid
        // renders, so they read the component's current state at that moment.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(gridBuilder =>
        {
            gridBuilder.OpenComponent<MudItem>(3);
            gridBuilder.AddAttribute(4, "md", 6);
            gridBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                RenderSelect(itemBuilder, 6, "Typ dokumentu",
                    WizardModel.StandaloneWarehouseSelectedDocumentType,
                    EventCallback.Factory.Create<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>(this, OnDocumentTypeChanged),
                    SelectedDocumentTypeError, DocumentTypesDataSource);

                RenderSelect(itemBuilder, 7, "Seria dokumentu",
                    WizardModel.StandaloneWarehouseSelectedDocumentSerie,
                    EventCallback.Factory.Create<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>(this, value => WizardModel.StandaloneWarehouseSelectedDocumentSerie = value),
                    SelectedDocumentSerieError, DocumentSeriesDataSource);

                RenderSelect(itemBuilder, 8, "Dział",
                    WizardModel.StandaloneWarehouseSelectedDepartment,
                    EventCallback.Factory.Create<RetrieveAllDepartmentsQueryReponse.Department>(this, value => WizardModel.StandaloneWarehouseSelectedDepartment = value),
                    SelectedDepartmentError, DepartmentsDataSource);
            }));
            gridBuilder.CloseComponent();

            gridBuilder.OpenComponent<MudItem>(9);
            gridBuilder.AddAttribute(10, "md", 6);
            gridBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                RenderSelect(itemBuilder, 12, "Rodzaj",
                    WizardModel.StandaloneWarehouseSelectedKind,
                    EventCallback.Factory.Create<RetrieveAllSaleKindsQueryResponse.Kind>(this, value => WizardModel.StandaloneWarehouseSelectedKind = value),
                    SelectedKindError, KindsDataSource);

                RenderSelect(itemBuilder, 13, "Katalog",
                    WizardModel.StandaloneWarehouseSelectedCatalog,
                    EventCallback.Factory.Create<RetrieveAllSaleCatalogsQueryResponse.Catalog>(this, value => WizardModel.StandaloneWarehouseSelectedCatalog = value),
                    SelectedCatalogError, CatalogsDataSource);

                RenderSelect(itemBuilder, 14, "Znacznik",
                    WizardModel.StandaloneWarehouseSelectedMarker,
                    EventCallback.Factory.Create<RetrieveAllSaleMarkersQueryResponse.Marker>(this, value => WizardModel.StandaloneWarehouseSelectedMarker = value),
                    SelectedMarkerError, MarkersDataSource,
                    marker => marker.Name == ".pusty" ? "(pusty)" : marker.Name);
            }));
            gridBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders one MudSelect bound to value and valueChanged, with one MudSelectItem per entry in
    /// items. The generic T lets all six selects share this code.
    /// </summary>
    private static void RenderSelect<T>(RenderTreeBuilder builder, int sequence, string label, T value, EventCallback<T> valueChanged, string error, IReadOnlyList<T> items, Func<T, string> itemText = null)
    {
        // The region gives this call its own sequence-number space. The numbers 0 to 15 used below
        // cannot clash with the caller's numbers 6 to 14, and each call site is told apart by the
        // sequence passed in.
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudSelect<T>>(0);
        builder.AddAttribute(1, "Label", label);
        builder.AddAttribute(2, "AnchorOrigin", Origin.BottomCenter);
        builder.AddAttribute(3, "AdornmentIcon", CustomIcons.ChevronDown);
        builder.AddAttribute(4, "Class", "formField");
        builder.AddAttribute(5, "Value", value);
        builder.AddAttribute(6, "ValueChanged", valueChanged);
        builder.AddAttribute(7, "Underline", false);
        builder.AddAttribute(8, "Variant", Variant.Text);
        // A null or empty error leaves the select in its normal state.
        builder.AddAttribute(9, "Error", !string.IsNullOrEmpty(error));
        builder.AddAttribute(10, "ErrorText", error);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(itemsBuilder =>
        {
            // A list that failed to load, or is not loaded yet, renders the select with no
            // options.
            if (items != null)
            {
                foreach (var item in items)
                {
                    // The same sequence number on each loop pass is allowed for repeated frames.
                    // Items have no key, so they are matched by position.
                    itemsBuilder.OpenComponent<MudSelectItem<T>>(12);
                    itemsBuilder.AddAttribute(13, "Value", item);
                    // Without itemText no ChildContent is added, and the item shows whatever
                    // MudSelectItem displays by default for its value.
                    if (itemText != null)
                    {
                        itemsBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(15, itemText(item))));
                    }
                    itemsBuilder.CloseComponent();
                }
            }
        }));
        builder.CloseComponent();
        // Closes the region after the component, matching the order the two were opened in.
        builder.CloseRegion();
    }
}
