/*
 * Code-behind for a page that lists units of measure. On start it fetches them through a mediator
 * query, maps each one to a view model and clears a loading flag. A text filter matches rows on
 * shortcut or description, ignoring case. Inline editing runs a backup, commit, reset cycle:
 * BackupItem saves a copy of the row before editing, and a failed save or a cancel copies the five
 * editable fields back from that copy, so BackupItem must run first.
 */
namespace Lorvomex.Detal.Server.WebApi.Pages.UnitsOfMeasure;

using AutoMapper;
using MediatR;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lorvomex.Detal.Server.Application.Features.Products.Commands;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.WebApi.BlazorServices;

[CookieAuthorize(Permission.UnitsOfMeasure_View)]
[Route("/uoms/")]
public partial class UnitsOfMeasuresList
{
	private string filterContent = default!;
	/// <summary>
	/// Holds a copy made by Mapper, so later edits to the row leave it unchanged. It keeps only the
	/// row backed up most recently.
	/// </summary>
	private UnitOfMeasureModel elementBeforeEdit = default!;
	private bool isLoading = true;

	[Inject]
	protected IMediator Mediator { get; private set; } = default!;

	[Inject]
	protected IMapper Mapper { get; private set; } = default!;

	[Inject]
	protected ISnackbar Snackbar { get; private set; } = default!;

	[Inject] private DefaultDialogService DefaultDialogService { get; set; } = default!;

	protected IReadOnlyList<UnitOfMeasureModel> AppUsers { get; private set; } = [];


	protected override async Task OnInitializedAsync()
	{
		isLoading = true;
		IResult<RetrieveUnitsOfMeasurementQueryResponse> usersResult =
			await this.Mediator.Send(new RetrieveUnitsOfMeasurementQuery());

		// A failed query gives an empty list rather than null, so the page simply shows no rows.
		this.AppUsers = usersResult.IsSuccess
			? usersResult.Data.UnitOfMeasures.Select(x => this.Mapper.Map<UnitOfMeasureModel>(x)).ToList()
			: new List<UnitOfMeasureModel>();
		isLoading = false;
	}

	private bool Filter(UnitOfMeasureModel user)
	{
		// An empty or whitespace filter matches every row, and a null Description counts as empty.
		// For example, the filter "kg" matches the shortcut "KG".
		if (string.IsNullOrWhiteSpace(this.filterContent) ||
		    user.Shortcut
			    .Contains(this.filterContent, StringComparison.InvariantCultureIgnoreCase) ||
		    (user.Description ?? string.Empty).Contains(this.filterContent,
			    StringComparison.InvariantCultureIgnoreCase))
		{
			return true;
		}

		return false;
	}

	private void BackupItem(object element)
	{
		if (element is UnitOfMeasureModel usr)
		{
			elementBeforeEdit = this.Mapper.Map<UnitOfMeasureModel>(usr);
		}

		StateHasChanged();
	}

	private async void ItemHasBeenCommitted(object element)
	{
		if (element is UnitOfMeasureModel model)
		{
			// The command carries only ElementId and the five editable fields; Shortcut and
			// Description are not sent.
			IResult result =
				await Mediator.Send(new SaveUnitOfMeasurementCommand(model.ElementId, model.IsWeight,
					model.IsVolumetric, model.Converter, model.VolumetricConverter, model.DecimalsNumber));

			if (result.IsSuccess)
			{
				Snackbar.Add("Zapisano jednostkę miary", Severity.Success);
			}
			else
			{
				Snackbar.Add("Nie udało się zapisać jednostki miary", Severity.Error);
				// Rolls the row back to the saved copy so the grid does not keep showing unsaved
				// values.
				model.IsWeight = elementBeforeEdit.IsWeight;
				model.IsVolumetric = elementBeforeEdit.IsVolumetric;
				model.Converter = elementBeforeEdit.Converter;
				model.VolumetricConverter = elementBeforeEdit.VolumetricConverter;
				model.DecimalsNumber = elementBeforeEdit.DecimalsNumber;
			}
		}

		// Called after the await so the page re-renders with the save outcome and any rollback.
		StateHasChanged();
	}

	private void ResetItemToOriginalValues(object element)
	{
		if (element is UnitOfMeasureModel usr)
		{
			// The cancel path restores the same five fields as the failed-save rollback.
			usr.IsWeight = elementBeforeEdit.IsWeight;
			usr.IsVolumetric = elementBeforeEdit.IsVolumetric;
			usr.Converter = elementBeforeEdit.Converter;
			usr.VolumetricConverter = elementBeforeEdit.VolumetricConverter;
			usr.DecimalsNumber = elementBeforeEdit.DecimalsNumber;
		}


		StateHasChanged();
	}
}
