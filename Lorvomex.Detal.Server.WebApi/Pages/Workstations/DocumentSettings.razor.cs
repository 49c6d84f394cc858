/*
 * Renders a form for the default settings of a sales document, built by hand in BuildRenderTree
 * instead of Razor markup. The parent passes in lookup lists and a shared Model.
 * OnParametersSetAsync copies the lists onto that Model and then reloads two dependent lists
 * through the mediator: document series for the chosen document type, and payment forms for the
 * chosen payment registry. The document type and payment registry selects go through change
 * handlers, which clear the dependent choice and refetch its list. The other selects write
 * straight into Model. MudForm validates the Model with the FluentValidation validator.
 */
using System.Linq.Expressions;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.WebApi.Pages.Workstations.Models;
using Lorvomex.Detal.Server.WebApi.Pages.Workstations.Validators;

namespace Lorvomex.Detal.Server.WebApi.Pages.Workstations;

public class DocumentSettings : ComponentBase
{
	[Inject]
	private WebApi.BlazorServices.DefaultDialogService DefaultDialogService
	{
		get;
		set;
	}

	[Inject]
	protected MediatR.IMediator Mediator
	{
		get;
		private set;
	}

	/// <summary>
	/// Created once per component instance and handed to MudForm on every render.
	/// </summary>
	public DocumentSettingsModelValidator ModelValidator
	{
		get;
	} = new();

	[Parameter]
	public string DocumentCharacter
	{
		get;
		set;
	}

	[Parameter]
	public IReadOnlyList<RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry> PaymentRegistryDataSource
	{
		get;
		set;
	}

	[Parameter]
	public IReadOnlyList<RetrieveAllDepartmentsQueryReponse.Department> DepartmentDataSource
	{
		get;
		set;
	}

	[Parameter]
	public IReadOnlyList<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> DocumentTypeDataSource
	{
		get;
		set;
	}

	[Parameter]
	public IReadOnlyList<Application.Features.Sales.Responses.RetrieveAllSaleCatalogsQueryResponse.Catalog> SaleCatalogDataSource
	{
		get;
		set;
	}

	[Parameter]
	public IReadOnlyList<Application.Features.Sales.Responses.RetrieveAllSaleKindsQueryResponse.Kind> SaleKindDataSource
	{
		get;
		set;
	}

	[Parameter]
	public IReadOnlyList<Application.Features.Sales.Responses.RetrieveAllSaleMarkersQueryResponse.Marker> SaleMarkerDataSource
	{
		get;
		set;
	}

	/// <summary>
	/// Must be non-null when parameters are set, because OnParametersSetAsync writes into it
	/// without checking.
	/// </summary>
	[Parameter]
	public DocumentSettingsModel Model
	{
		get;
		set;
	}

	protected override async Task OnParametersSetAsync()
	{
		// The select fragments read their items from Model, not from these parameters, so the
		// lists are copied across first.
		this.Model.PaymentRegistryDataSource = this.PaymentRegistryDataSource;
		this.Model.DepartmentDataSource = this.DepartmentDataSource;
		this.Model.DocumentTypeDataSource = this.DocumentTypeDataSource;
		this.Model.SaleCatalogDataSource = this.SaleCatalogDataSource;
		this.Model.SaleKindDataSource = this.SaleKindDataSource;
		this.Model.SaleMarkerDataSource = this.SaleMarkerDataSource;

		// Passing the model's own current values makes both change checks see no change, so a
		// saved series and payment form are kept while their lists load. This runs on every
		// parameter update, so both queries run again each time.
		await this.OnDocumentTypeChanged(this.Model.DocumentType);
		await this.OnPaymentRegistryChanged(this.Model.PaymentRegistry);
	}

	private async Task OnDocumentTypeChanged(RetrieveDocumentTypesByCharacterQueryResponse.DocumentType documentType)
	{
		// When the type actually changes, for example from A to B, the old series is cleared so
		// that a series of A cannot stay selected under B.
		if (this.Model.DocumentType != documentType)
		{
			this.Model.DocumentSerie = null;
		}

		this.Model.DocumentType = documentType;

		// A cleared type gets an empty series list, and no query is sent.
		if (this.Model.DocumentType is null)
		{
			this.Model.DocumentSerieDataSource = Array.Empty<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>();
		}
		else
		{
			var result = await this.Mediator.Send(new RetrieveDocumentSeriesByDocumentTypeQuery(documentType.Id));

			// A failed query leaves an empty list, and no error is shown.
			this.Model.DocumentSerieDataSource = result.IsSuccess
				? result.Data.DocumentSeries
				: Array.Empty<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>()
				;
		}

		// Asks for a re-render so the series select shows the list loaded above.
		this.StateHasChanged();
	}

	/// <summary>
	/// Does the same as OnDocumentTypeChanged, for the payment registry and its dependent payment
	/// form.
	/// </summary>
	private async Task OnPaymentRegistryChanged(RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry paymentRegistry)
	{
		if (this.Model.PaymentRegistry != paymentRegistry)
		{
			this.Model.PaymentForm = null;
		}

		this.Model.PaymentRegistry = paymentRegistry;

		if (this.Model.PaymentRegistry == null)
		{
			this.Model.PaymentFormDataSource = Array.Empty<RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm>();
		}
		else
		{
			var result = await this.Mediator.Send(new RetrieveAllPaymentFormsByPaymentRegistryQuery(paymentRegistry.Id));

			this.Model.PaymentFormDataSource = result.IsSuccess
				? result.Data.PaymentForms
				: Array.Empty<RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm>()
				;
		}

		this.StateHasChanged();
	}

	/// <summary>
	/// Blazor diffing matches frames by these constant sequence numbers, so each number must stay
	/// tied to its place in the code.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudForm>(0);
		builder.AddComponentParameter(1, "Model", this.Model);
		// A delay of 0 validates on each change, with no debounce.
		builder.AddComponentParameter(2, "Validation", FluentValidationExt.ValidateValue<DocumentSettingsModel>(this.ModelValidator));
		builder.AddComponentParameter(3, "ValidationDelay", 0);
		builder.AddAttribute(4, "ChildContent", (RenderFragment)(formBuilder =>
		{
			formBuilder.OpenComponent<MudPaper>(5);
			formBuilder.AddComponentParameter(6, "Class", "pa-4");
			formBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(paperBuilder =>
			{
				paperBuilder.OpenComponent<MudGrid>(8);
				paperBuilder.AddAttribute(9, "ChildContent", (RenderFragment)this.BuildGrid);
				paperBuilder.CloseComponent();
			}));
			formBuilder.CloseComponent();
		}));
		builder.CloseComponent();
	}

	/// <summary>
	/// Lays out rows on MudGrid's 12-column scale. The header takes 12, and each pair of 6 fills
	/// one row. Catalog, kind and marker take 4 each (4+4+4=12). Outer sequence numbers step by 10
	/// per item.
	/// </summary>
	private void BuildGrid(RenderTreeBuilder builder)
	{
		AddItem(builder, 10, 12, textBuilder =>
		{
			textBuilder.OpenComponent<MudText>(0);
			textBuilder.AddAttribute(1, "ChildContent", (RenderFragment)(contentBuilder =>
			{
				contentBuilder.AddContent(0, "Domyślne parametry dokumentu sprzedaży o charakterze ");
				contentBuilder.AddContent(1, this.DocumentCharacter);
			}));
			textBuilder.CloseComponent();
		});

		AddItem(builder, 20, 6, SelectFragment(
			"Dział",
			() => this.Model.Department,
			this.Model.Department,
			EventCallback.Factory.Create<RetrieveAllDepartmentsQueryReponse.Department>(this, value => this.Model.Department = value),
			() => this.Model.DepartmentDataSource));

		// An empty half-width cell completes the department row (6+6=12), so the registry and
		// payment form start a new row together.
		AddItem(builder, 30, 6, null);

		AddItem(builder, 40, 6, SelectFragment(
			"Rejestr pieniężny",
			() => this.Model.PaymentRegistry,
			this.Model.PaymentRegistry,
			EventCallback.Factory.Create<RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry>(this, this.OnPaymentRegistryChanged),
			() => this.Model.PaymentRegistryDataSource));

		AddItem(builder, 50, 6, SelectFragment(
			"Forma płatności",
			() => this.Model.PaymentForm,
			this.Model.PaymentForm,
			EventCallback.Factory.Create<RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm>(this, value => this.Model.PaymentForm = value),
			() => this.Model.PaymentFormDataSource));

		AddItem(builder, 60, 6, SelectFragment(
			"Typ dokumentu",
			() => this.Model.DocumentType,
			this.Model.DocumentType,
			EventCallback.Factory.Create<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>(this, this.OnDocumentTypeChanged),
			() => this.Model.DocumentTypeDataSource));

		AddItem(builder, 70, 6, SelectFragment(
			"Seria dokumentu",
			() => this.Model.DocumentSerie,
			this.Model.DocumentSerie,
			EventCallback.Factory.Create<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>(this, value => this.Model.DocumentSerie = value),
			() => this.Model.DocumentSerieDataSource));

		AddItem(builder, 80, 4, SelectFragment(
			"Katalog",
			() => this.Model.Catalog,
			this.Model.Catalog,
			EventCallback.Factory.Create<Application.Features.Sales.Responses.RetrieveAllSaleCatalogsQueryResponse.Catalog>(this, value => this.Model.Catalog = value),
			() => this.Model.SaleCatalogDataSource));

		AddItem(builder, 90, 4, SelectFragment(
			"Rodzaj",
			() => this.Model.Kind,
			this.Model.Kind,
			EventCallback.Factory.Create<Application.Features.Sales.Responses.RetrieveAllSaleKindsQueryResponse.Kind>(this, value => this.Model.Kind = value),
			() => this.Model.SaleKindDataSource));

		AddItem(builder, 100, 4, SelectFragment(
			"Znacznik",
			() => this.Model.Marker,
			this.Model.Marker,
			EventCallback.Factory.Create<Application.Features.Sales.Responses.RetrieveAllSaleMarkersQueryResponse.Marker>(this, value => this.Model.Marker = value),
			() => this.Model.SaleMarkerDataSource));
	}

	/// <summary>
	/// The region gives each item its own sequence scope, which lets the inner numbers restart at 0
	/// in every call. A null content gives an empty cell.
	/// </summary>
	private static void AddItem(RenderTreeBuilder builder, int sequence, int size, RenderFragment content)
	{
		builder.OpenRegion(sequence);
		builder.OpenComponent<MudItem>(0);
		builder.AddComponentParameter(1, "xs", size);

		if (content is not null)
		{
			builder.AddAttribute(2, "ChildContent", content);
		}

		builder.CloseComponent();
		builder.CloseRegion();
	}

	/// <summary>
	/// The value is captured when the grid is built, but the items are read through a delegate when
	/// the ChildContent renders. This makes the select show whichever list is on Model at that
	/// moment. The For expression lets MudForm link validation messages to the matching Model
	/// property.
	/// </summary>
	private static RenderFragment SelectFragment<T>(string label, Expression<Func<T>> forExpression, T value, EventCallback<T> valueChanged, Func<IEnumerable<T>> items) => builder =>
	{
		builder.OpenComponent<MudSelect<T>>(0);
		builder.AddComponentParameter(1, "Label", label);
		builder.AddComponentParameter(2, "AnchorOrigin", Origin.BottomCenter);
		builder.AddComponentParameter(3, "For", forExpression);
		builder.AddComponentParameter(4, "Value", value);
		builder.AddComponentParameter(5, "ValueChanged", valueChanged);
		builder.AddAttribute(6, "ChildContent", (RenderFragment)(itemsBuilder =>
		{
			// items() is enumerated directly, so each data source has to be non-null at render
			// time. The dependent lists fall back to empty arrays, not null.
			foreach (var item in items())
			{
				// A loop reuses one sequence number for every item. Items are then matched by
				// position, because no key is set.
				itemsBuilder.OpenComponent<MudSelectItem<T>>(7);
				itemsBuilder.AddComponentParameter(8, "Value", item);
				itemsBuilder.CloseComponent();
			}
		}));
		builder.CloseComponent();
	};
}
