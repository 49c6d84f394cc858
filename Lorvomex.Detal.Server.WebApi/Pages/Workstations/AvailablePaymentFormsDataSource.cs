/*
 * Edits the default gift card settings held in a bound model through a hand-built MudBlazor form
 * with chained selects. On each parameter set it copies the parent's lookup lists into the model,
 * then replays the change handlers so the dependent lists match the values already selected.
 * Choosing a payment registry reloads its payment forms and the payment document types for its
 * registry type, and choosing a document type reloads that type's series, all via MediatR queries.
 * Rendering goes BuildRenderTree → BuildGrid → RenderItem/RenderSelect/RenderSelectItems, and each
 * select writes straight back into Model.
 */
using System.Linq.Expressions;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.WebApi.BlazorServices;
using Lorvomex.Detal.Server.WebApi.Pages.Workstations.Models;
using Lorvomex.Detal.Server.WebApi.Pages.Workstations.Validators;

namespace Lorvomex.Detal.Server.WebApi.Pages.Workstations;
public class GiftCardSettings : ComponentBase
{
	/// <summary>
	/// Sends every lookup query in this component; a failed result always falls back to an empty
	/// list instead of throwing.
	/// </summary>
	[Inject] protected IMediator Mediator { get; private set; } = null!;
	[Inject] DefaultDialogService DefaultDialogService { get; set; } = null!;

	/// <summary>
	/// Mutated in place by the handlers and select callbacks, so the parent owning this instance
	/// sees every selection without a separate callback.
	/// </summary>
	[Parameter] public GiftCardSettingsModel Model { get; set; } = null!;

	[Parameter] public IReadOnlyList<RetrieveAllDepartmentsQueryReponse.Department> DepartmentDataSource { get; set; } = Array.Empty<RetrieveAllDepartmentsQueryReponse.Department>();
	[Parameter] public IReadOnlyList<RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry> RegistryDataSource { get; set; } = Array.Empty<RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry>();
	[Parameter] public IReadOnlyList<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> DocumentTypeDataSource { get; set; } = Array.Empty<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();
	[Parameter] public IReadOnlyList<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie> DocumentSerieDataSource { get; set; } = Array.Empty<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>();

	/// <summary>
	/// Not a parameter, so unless code sets it, the empty list is what gets copied into the model
	/// on each parameter set. When a registry is selected, the registry handler then replaces the
	/// model's list with the query result.
	/// </summary>
	public IReadOnlyList<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> PaymentDocumentTypeDataSource { get; set; } = Array.Empty<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();
	public IReadOnlyList<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie> PaymentDocumentSerieDataSource { get; set; } = Array.Empty<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>();

	/// <summary>
	/// Created once per component instance; its ValidateValue method is passed to MudForm as the
	/// per-field validation delegate.
	/// </summary>
	public GiftCardSettingsModelValidator ModelValidator { get; } = new GiftCardSettingsModelValidator();

	/// <summary>
	/// Lists are copied first because the handlers below read and overwrite them. Registry runs
	/// before the payment document type because it rebuilds the payment document type list.
	/// </summary>
	protected override async Task OnParametersSetAsync()
	{
		Model.DepartmentDataSource = DepartmentDataSource;
		Model.RegistryDataSource = RegistryDataSource;
		Model.PaymentDocumentTypeDataSource = PaymentDocumentTypeDataSource;
		Model.PaymentDocumentSerieDataSource = PaymentDocumentSerieDataSource;

		Model.WarehouseDocumentTypeDataSource = DocumentTypeDataSource;
		Model.WarehouseDocumentSerieDataSource = DocumentSerieDataSource;

		// Each handler gets the value the model already holds, so its comparisons find no change
		// and nothing is cleared; only the dependent lists are fetched again.
		await OnRegistryChanged(Model.Registry);
		await OnPaymentDocumentTypeChanged(Model.PaymentDocumentType);
		await OnDocumentTypeChanged(Model.WarehouseDocumentType);
	}

	/// <summary>
	/// Compares the incoming type with the current one using !=. Only when they differ is the
	/// selected series cleared, so an old series is not kept under a new type. A null type yields
	/// an empty series list without a query. StateHasChanged re-renders after the await, because
	/// this also runs from OnParametersSetAsync and not only from a select callback.
	/// </summary>
	private async Task OnDocumentTypeChanged(RetrieveDocumentTypesByCharacterQueryResponse.DocumentType documentType)
	{
		if (Model.WarehouseDocumentType != documentType)
		{
			Model.WarehouseDocumentSerie = null;
		}

		Model.WarehouseDocumentType = documentType;

		if (Model.WarehouseDocumentType == null)
		{
			Model.WarehouseDocumentSerieDataSource = Array.Empty<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>();
		}
		else
		{
			var response = await Mediator.Send(new RetrieveDocumentSeriesByDocumentTypeQuery(documentType.Id));

			Model.WarehouseDocumentSerieDataSource = response.IsSuccess ? response.Data!.DocumentSeries : Array.Empty<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>();
		}

		StateHasChanged();
	}


	/// <summary>
	/// Clears selections in two tiers. A different registry Id clears the payment form, and a
	/// different registry Type also clears the payment document type and series. Example: switching
	/// between two CashRegister registries clears only the form, because both map to the same
	/// document character. A null registry empties the form and document type lists and starts no
	/// query.
	/// </summary>
	private Task OnRegistryChanged(RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry? paymentRegistry)
	{
		if (Model.Registry?.Id != paymentRegistry?.Id)
		{
			Model.PaymentForm = default;
		}

		if (Model.Registry?.Type != paymentRegistry?.Type)
		{
			Model.PaymentDocumentType = default;
			Model.PaymentDocumentSerie = default;
		}

		Model.Registry = paymentRegistry;

		if (Model.Registry != null)
		{
			// Both queries run concurrently; each writes a different model property, so their
			// completion order does not matter.
			return Task.WhenAll([
				RefreshPaymentDocumentDataSource(Model.Registry),
				RefreshPaymentFormDataSource(Model.Registry)]);
		}

		Model.PaymentFormDataSource = Array.Empty<RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm>();
		Model.PaymentDocumentTypeDataSource = Array.Empty<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();

		return Task.CompletedTask;
	}

	/// <summary>
	/// Loads the payment forms tied to the registry's Id; a failed query leaves an empty list
	/// rather than the previous registry's forms.
	/// </summary>
	private async Task RefreshPaymentFormDataSource(RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry registry)
	{
		var result = await Mediator.Send(new RetrieveAllPaymentFormsByPaymentRegistryQuery(registry.Id));
		Model.PaymentFormDataSource = result.IsSuccess ? result.Data!.PaymentForms : Array.Empty<RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm>();
	}

	/// <summary>
	/// Same pattern as OnDocumentTypeChanged but for the payment document type. It checks the
	/// argument rather than Model for null, which is the same value after the assignment above.
	/// </summary>
	private async Task OnPaymentDocumentTypeChanged(RetrieveDocumentTypesByCharacterQueryResponse.DocumentType documentType)
	{
		if (Model.PaymentDocumentType != documentType)
		{
			Model.PaymentDocumentSerie = null;
		}

		Model.PaymentDocumentType = documentType;

		if (documentType == null)
		{
			Model.PaymentDocumentSerieDataSource = Array.Empty<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>();
		}
		else
		{
			var response = await Mediator.Send(new RetrieveDocumentSeriesByDocumentTypeQuery(documentType.Id));

			Model.PaymentDocumentSerieDataSource = response.IsSuccess ? response.Data!.DocumentSeries : Array.Empty<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>();
		}

		StateHasChanged();
	}

	/// <summary>
	/// Maps the registry type to a document character and loads the document types having that
	/// character. An unmapped type throws before any query is sent, and the exception surfaces
	/// through Task.WhenAll in OnRegistryChanged.
	/// </summary>
	private async Task RefreshPaymentDocumentDataSource(RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry paymentRegistry)
	{
		var paymentDocumentCharacter = GetRelatedPaymentDocumentCharacterToPaymentRegistryType(paymentRegistry.Type);
		var result = await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(paymentDocumentCharacter));

		Model.PaymentDocumentTypeDataSource = result.IsSuccess ? result.Data!.DocumentTypes : Array.Empty<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();
	}

	/// <summary>
	/// Only three registry types have a payment document character; any other value throws
	/// NotSupportedException.
	/// </summary>
	private LorvomexEnums.DocumentCharacter GetRelatedPaymentDocumentCharacterToPaymentRegistryType(LorvomexEnums.PaymentRegistryType paymentRegistryType)
	{
		return paymentRegistryType switch
		{
			LorvomexEnums.PaymentRegistryType.CashRegister => LorvomexEnums.DocumentCharacter.CashRegisterCardReceipt,
			LorvomexEnums.PaymentRegistryType.CashbackPOS => LorvomexEnums.DocumentCharacter.CashBack,
			LorvomexEnums.PaymentRegistryType.BankPOS => LorvomexEnums.DocumentCharacter.CardReceipt,
			_ => throw new NotSupportedException(),
		};
	}

	/// <summary>
	/// Builds the markup by hand: MudForm → MudPaper → MudGrid, with the grid items produced by
	/// BuildGrid.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<MudForm>(0);
		builder.AddComponentParameter(1, "Model", Model);
		builder.AddComponentParameter(2, "Validation", new Func<object, string, Task<IEnumerable<string>>>(ModelValidator.ValidateValue));
		// A delay of 0 runs the validator on every value change without debouncing.
		builder.AddComponentParameter(3, "ValidationDelay", 0);
		builder.AddAttribute(4, "ChildContent", (RenderFragment)(form =>
		{
			form.OpenComponent<MudPaper>(0);
			form.AddComponentParameter(1, "Class", "pa-4");
			form.AddAttribute(2, "ChildContent", (RenderFragment)(paper =>
			{
				paper.OpenComponent<MudGrid>(0);
				paper.AddAttribute(1, "ChildContent", (RenderFragment)BuildGrid);
				paper.CloseComponent();
			}));
			form.CloseComponent();
		}));
		builder.CloseComponent();
	}

	/// <summary>
	/// Each grid item is emitted in its own region with sequences 0–8, so the child fragments can
	/// number their frames from 0 without clashing.
	/// </summary>
	private void BuildGrid(RenderTreeBuilder grid)
	{
		RenderItem(grid, 0, 12, text =>
		{
			text.OpenComponent<MudText>(0);
			text.AddAttribute(1, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Domyślne parametry kart podarunkowych")));
			text.CloseComponent();
		});

		// The Registry select routes changes through OnRegistryChanged so dependent selections are
		// reset and reloaded. Its items show the registry Number.
		RenderItem(grid, 1, 6, select => RenderSelect<RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry>(
			select,
			"Rejestr pieniężny",
			Model.Registry!,
			() => Model.Registry!,
			EventCallback.Factory.Create<RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry>(this, OnRegistryChanged),
			items => RenderSelectItems(items, 0, Model.RegistryDataSource, "display:none", register => register.Number)));

		// Payment form is optional: no For expression is passed, and a leading null item labelled
		// "Domyślna" lets the user pick no specific form. ToStringFunc shows the same label when
		// the value is null.
		RenderItem(grid, 2, 6, select => RenderSelect<RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm>(
			select,
			"Forma płatności",
			Model.PaymentForm!,
			null,
			EventCallback.Factory.Create<RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm>(this, value => { Model.PaymentForm = value; }),
			items =>
			{
				items.OpenComponent<MudSelectItem<RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm>>(0);
				items.AddComponentParameter(1, "Value", (RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm?)null);
				items.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Domyślna")));
				items.CloseComponent();
				// Starts at sequence 3 because the null item above used 0–2 in this builder.
				RenderSelectItems(items, 3, Model.PaymentFormDataSource, null, paymentForm => paymentForm);
			},
			paymentForm => paymentForm == null ? "Domyślna" : paymentForm.ToString()!));

		RenderItem(grid, 3, 6, select => RenderSelect<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>(
			select,
			"Typ dokumentu wpłaty",
			Model.PaymentDocumentType!,
			() => Model.PaymentDocumentType!,
			EventCallback.Factory.Create<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>(this, OnPaymentDocumentTypeChanged),
			items => RenderSelectItems(items, 0, Model.PaymentDocumentTypeDataSource, null, type => type)));

		RenderItem(grid, 4, 6, select => RenderSelect<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>(
			select,
			"Seria dokumentu wpłaty",
			Model.PaymentDocumentSerie!,
			() => Model.PaymentDocumentSerie!,
			EventCallback.Factory.Create<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>(this, value => { Model.PaymentDocumentSerie = value; }),
			items => RenderSelectItems(items, 0, Model.PaymentDocumentSerieDataSource, null, serie => serie)));

		RenderItem(grid, 5, 6, select => RenderSelect<RetrieveAllDepartmentsQueryReponse.Department>(
			select,
			"Dział",
			Model.Department!,
			() => Model.Department!,
			EventCallback.Factory.Create<RetrieveAllDepartmentsQueryReponse.Department>(this, value => { Model.Department = value; }),
			items => RenderSelectItems(items, 0, Model.DepartmentDataSource, "display:none", department => department.Name)));

		// Passes neither width nor content, producing an empty MudItem that only occupies grid
		// space.
		RenderItem(grid, 6, null, null);

		RenderItem(grid, 7, 6, select => RenderSelect<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>(
			select,
			"Typ dokumentu wydania",
			Model.WarehouseDocumentType!,
			() => Model.WarehouseDocumentType!,
			EventCallback.Factory.Create<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>(this, OnDocumentTypeChanged),
			items => RenderSelectItems(items, 0, Model.WarehouseDocumentTypeDataSource, null, type => type)));

		RenderItem(grid, 8, 6, select => RenderSelect<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>(
			select,
			"Seria dokumentu wydania",
			Model.WarehouseDocumentSerie!,
			() => Model.WarehouseDocumentSerie!,
			EventCallback.Factory.Create<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>(this, value => { Model.WarehouseDocumentSerie = value; }),
			items => RenderSelectItems(items, 0, Model.WarehouseDocumentSerieDataSource, null, serie => serie)));
	}

	/// <summary>
	/// The region isolates sequence numbers, so each caller's fragment can start at 0. Width and
	/// content are added only when supplied, leaving MudItem's defaults otherwise.
	/// </summary>
	private static void RenderItem(RenderTreeBuilder builder, int sequence, int? xs, RenderFragment? content)
	{
		builder.OpenRegion(sequence);
		builder.OpenComponent<MudItem>(0);
		if (xs.HasValue)
		{
			builder.AddComponentParameter(1, "xs", xs.Value);
		}
		if (content != null)
		{
			builder.AddAttribute(2, "ChildContent", content);
		}
		builder.CloseComponent();
		builder.CloseRegion();
	}

	/// <summary>
	/// Shared builder for every select in the grid. ToStringFunc and For are set only when
	/// non-null, so MudSelect keeps its own defaults for them. Callers pass a callback created with
	/// this component as receiver, so the component re-renders after each change handler finishes.
	/// </summary>
	private static void RenderSelect<T>(RenderTreeBuilder builder, string label, T value, Expression<Func<T>>? forExpression, EventCallback<T> valueChanged, RenderFragment items, Func<T, string>? toStringFunc = null)
	{
		builder.OpenComponent<MudSelect<T>>(0);
		builder.AddComponentParameter(1, "Label", label);
		builder.AddComponentParameter(2, "AnchorOrigin", Origin.BottomCenter);
		if (toStringFunc != null)
		{
			builder.AddComponentParameter(3, "ToStringFunc", toStringFunc);
		}
		builder.AddComponentParameter(4, "Value", value);
		if (forExpression != null)
		{
			builder.AddComponentParameter(5, "For", forExpression);
		}
		builder.AddComponentParameter(6, "ValueChanged", valueChanged);
		builder.AddAttribute(7, "ChildContent", items);
		builder.CloseComponent();
	}

	/// <summary>
	/// Emits one MudSelectItem per entry inside a region, so every loop iteration can reuse the
	/// same sequence numbers. An empty list renders no items. The text delegate returns an object
	/// that AddContent renders as the item's label, which is why callers can pass the item itself
	/// or one of its properties.
	/// </summary>
	private static void RenderSelectItems<T>(RenderTreeBuilder builder, int sequence, IEnumerable<T> items, string? style, Func<T, object?> text)
	{
		builder.OpenRegion(sequence);
		foreach (var item in items)
		{
			// No key is set, so the renderer matches items by position when the list changes.
			builder.OpenComponent<MudSelectItem<T>>(0);
			if (style != null)
			{
				builder.AddComponentParameter(1, "Style", style);
			}
			builder.AddComponentParameter(2, "Value", item);
			builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, text(item))));
			builder.CloseComponent();
		}
		builder.CloseRegion();
	}
}
