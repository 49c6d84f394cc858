/*
 * Fills the pick lists of a settings form for warehouse expense documents and keeps the series
 * list matched to the chosen document type. On initialization it sends five MediatR queries one
 * after another and writes each result into the supplied model, using an empty list when a query
 * fails. If the model already holds a document type, that type's series are loaded too. Changing
 * the type clears the selected series and reloads the series list.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Application.Features.WarehouseDocuments.Queries;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.WebApi.Pages.Workstations.Models;
using Lorvomex.Detal.Server.WebApi.Pages.Workstations.Validators;

namespace Lorvomex.Detal.Server.WebApi.Pages.Workstations
{
	public partial class StandaloneWarehouseDocumentSettings: ComponentBase
	{
		[Inject]
		private MediatR.IMediator Mediator { get; set; }

		/// <summary>
		/// The parent supplies this model and it is changed in place, so it must be set before
		/// initialization writes to it.
		/// </summary>
		[Parameter, EditorRequired]
		public StandaloneWarehouseDocumentSettingsModel Model { get; set; }

		[Inject]
		private Lorvomex.Detal.Server.WebApi.BlazorServices.DefaultDialogService DefaultDialogService { get; set; }

		protected override async Task OnInitializedAsync()
		{
			// Only document types with the warehouse expense character are offered.
			var typeResult = await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(LorvomexEnums.DocumentCharacter.WarehouseExpense), default);
			var departmentResult = await Mediator.Send(new RetrieveAllDepartmentsQuery(), default);
			var kindResult = await Mediator.Send(new RetrieveWarehouseDocumentKindsQuery(), default);
			var catalogResult = await Mediator.Send(new RetrieveWarehouseDocumentCatalogsQuery(), default);
			var markerResult = await Mediator.Send(new RetrieveAllSaleMarkersQuery(), default);

			Model.DocumentTypeDataSource = typeResult.IsSuccess ? typeResult.Data.DocumentTypes : [];
			Model.DepartmentDataSource = departmentResult.IsSuccess ? departmentResult.Data.Departments : [];
			Model.KindDataSource = kindResult.IsSuccess ? kindResult.Data.Kinds : [];
			Model.CatalogDataSource = catalogResult.IsSuccess ? catalogResult.Data.Catalogs : [];
			Model.MarkerDataSource = markerResult.IsSuccess ? markerResult.Data.Markers : [];

			if (Model.DocumentType is not null)
			{
				// Loads series for a type that is already chosen, so an existing model shows its
				// series options.
				var seriesResult = await Mediator.Send(new RetrieveDocumentSeriesByDocumentTypeQuery(Model.DocumentType.Id), default);
				Model.DocumentSerieDataSource = seriesResult.IsSuccess ? seriesResult.Data.DocumentSeries : [];
			}
		}

		/// <summary>
		/// The model fluent validator.
		/// </summary>
		private StandaloneWarehouseDocumentSettingsModelValidator ModelValidator { get; } = new StandaloneWarehouseDocumentSettingsModelValidator();

		private async Task TypeChanged(RetrieveDocumentTypesByCharacterQueryResponse.DocumentType value)
		{
			Model.DocumentType = value;
			// Cleared so the new type is not left paired with a series loaded for the previous
			// type.
			Model.DocumentSerie = null;
			var seriesResult = value is not null
				? await Mediator.Send(new RetrieveDocumentSeriesByDocumentTypeQuery(value.Id), default)
				: null;

			// A null type skips the query and leaves seriesResult null, so the list becomes empty,
			// as it does when the query fails.
			Model.DocumentSerieDataSource = seriesResult?.IsSuccess == true ? seriesResult.Data.DocumentSeries : [];
		}
	}
}
