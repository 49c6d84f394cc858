/*
 * A Blazor component that keeps a payment settings model's cascading selections consistent. The
 * chosen registry decides which payment forms and which payment and withdrawal document types can
 * be picked, and each chosen document type decides its series list. Every parameter update replays
 * the change handlers with the model's current values: unchanged values clear nothing, so existing
 * selections survive while every list is reloaded. Lookups go through the mediator, and a failed
 * result leaves an empty list instead of throwing.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Components;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.WebApi.BlazorServices;
using Lorvomex.Detal.Server.WebApi.Pages.Workstations.Models;
using Lorvomex.Detal.Server.WebApi.Pages.Workstations.Validators;
using static Lorvomex.Detal.Server.Application.Features.Common.Responses.RetrieveAllPaymentFormsByPaymentRegistryQueryReponse;
using static Lorvomex.Detal.Server.Application.Features.Common.Responses.RetrieveAllPaymentRegistriesQueryReponse;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;

namespace Lorvomex.Detal.Server.WebApi.Pages.Workstations;

public partial class PaymentSettings : ComponentBase
{
	[Inject] private DefaultDialogService DefaultDialogService { get; set; }
	[Inject] protected IMediator Mediator { get; private set; }

	[Parameter] public string PaymentName { get; set; }
	[Parameter] public IReadOnlyList<PaymentRegistry> RegistryDataSource { get; set; }
	[Parameter] public PaymentSettingsModel Model { get; set; }

	public PaymentSettingsModelValidator ModelValidator { get; } = new();

	protected override async Task OnParametersSetAsync()
	{
		// The model carries the registry list alongside its selections, so it is refreshed
		// whenever the parent passes new parameters.
		Model.RegistryDataSource = RegistryDataSource;

		// The registry handler runs first because a registry type change nulls both document
		// types, and the two calls below then see null and empty their series lists.
		await OnRegistryChanged(Model.Registry);
		await OnPaymentDocumentTypeChanged(Model.PaymentDocumentType);
		await OnWithdrawalDocumentTypeChanged(Model.WithdrawalDocumentType);
	}

	private Task OnRegistryChanged(PaymentRegistry paymentRegistry)
	{
		// Null and non-null compare as different, so selecting a first registry or clearing it
		// also drops the payment form, while two nulls change nothing.
		if (Model.Registry?.Id != paymentRegistry?.Id)
		{
			Model.PaymentForm = null;
		}

		// Document types depend only on the registry type, so switching between two Bank
		// registries keeps the document selections and series.
		if (Model.Registry?.Type != paymentRegistry?.Type)
		{
			Model.PaymentDocumentType = null;
			Model.PaymentDocumentSerie = null;
			Model.WithdrawalDocumentType = null;
			Model.WithdrawalDocumentSerie = null;
		}

		Model.Registry = paymentRegistry;

		if (Model.Registry is not null)
		{
			// The three lookups run concurrently; each writes a different model property, so their
			// completion order does not matter.
			return Task.WhenAll(
				RefreshPaymentDocumentDataSource(Model.Registry),
				RefreshWithdrawalDocumentDataSource(Model.Registry),
				RefreshPaymentFormDataSource(Model.Registry)
			);
		}

		Model.PaymentFormDataSource = [];
		Model.PaymentDocumentTypeDataSource = [];
		Model.WithdrawalDocumentTypeDataSource = [];

		return Task.CompletedTask;
	}

	private async Task RefreshPaymentFormDataSource(PaymentRegistry registry)
	{
		var query = new RetrieveAllPaymentFormsByPaymentRegistryQuery(registry.Id);

		var result = await Mediator.Send(query);

		// A failed query yields an empty list, so the form choice is empty rather than stale.
		Model.PaymentFormDataSource = result.IsSuccess ? result.Data.PaymentForms : [];
	}

	private async Task OnPaymentDocumentTypeChanged(RetrieveDocumentTypesByCharacterQueryResponse.DocumentType documentType)
	{
		// Passing the already selected type, as the parameter replay does, keeps the chosen series
		// and only reloads its list.
		if (Model.PaymentDocumentType != documentType)
		{
			Model.PaymentDocumentSerie = null;
		}

		Model.PaymentDocumentType = documentType;

		if (documentType is not null)
		{
			var query = new RetrieveDocumentSeriesByDocumentTypeQuery(documentType.Id);

			var result = await Mediator.Send(query);

			Model.PaymentDocumentSerieDataSource = result.IsSuccess ? result.Data.DocumentSeries : [];
		}
		else
		{
			Model.PaymentDocumentSerieDataSource = [];
		}

		// Forces a re-render after the awaited series lookup, whose result can arrive after the
		// render that follows the triggering event.
		StateHasChanged();
	}

	private async Task OnWithdrawalDocumentTypeChanged(RetrieveDocumentTypesByCharacterQueryResponse.DocumentType documentType)
	{
		if (Model.WithdrawalDocumentType != documentType)
		{
			Model.WithdrawalDocumentSerie = null;
		}

		Model.WithdrawalDocumentType = documentType;

		if (documentType is not null)
		{
			var query = new RetrieveDocumentSeriesByDocumentTypeQuery(documentType.Id);

			var result = await Mediator.Send(query);

			Model.WithdrawalDocumentSerieDataSource = result.IsSuccess ? result.Data.DocumentSeries : [];
		}
		else
		{
			Model.WithdrawalDocumentSerieDataSource = [];
		}

		StateHasChanged();
	}

	private async Task RefreshPaymentDocumentDataSource(PaymentRegistry paymentRegistry)
	{
		// Registry types other than Cash, Bank and Loan make the mapping throw, which faults the
		// combined task awaited in OnRegistryChanged.
		var paymentDocumentCharacter = GetRelatedPaymentDocumentCharacterToPaymentRegistryType(paymentRegistry.Type);

		var query = new RetrieveDocumentTypesByCharacterQuery(paymentDocumentCharacter);

		var result = await Mediator.Send(query);

		Model.PaymentDocumentTypeDataSource = result.IsSuccess ? result.Data.DocumentTypes : [];
	}

	private async Task RefreshWithdrawalDocumentDataSource(PaymentRegistry paymentRegistry)
	{
		var withdrawalDocumentCharacter = GetRelatedWithdrawalDocumentCharacterToPaymentRegistryType(paymentRegistry.Type);

		var query = new RetrieveDocumentTypesByCharacterQuery(withdrawalDocumentCharacter);

		var result = await Mediator.Send(query);

		Model.WithdrawalDocumentTypeDataSource = result.IsSuccess ? result.Data.DocumentTypes : [];
	}

	private DocumentCharacter GetRelatedPaymentDocumentCharacterToPaymentRegistryType(PaymentRegistryType paymentRegistryType)
	{
		// Each registry type maps to one payment character, paired with the withdrawal mapping
		// below; for example Bank gives PO here and WB there.
		return paymentRegistryType switch
		{
			PaymentRegistryType.Cash => DocumentCharacter.CPW,
			PaymentRegistryType.Bank => DocumentCharacter.PO,
			PaymentRegistryType.Loan => DocumentCharacter.PPU,
			_ => throw new NotSupportedException()
		};
	}

	private DocumentCharacter GetRelatedWithdrawalDocumentCharacterToPaymentRegistryType(PaymentRegistryType paymentRegistryType)
	{
		return paymentRegistryType switch
		{
			PaymentRegistryType.Cash => DocumentCharacter.CWW,
			PaymentRegistryType.Bank => DocumentCharacter.WB,
			PaymentRegistryType.Loan => DocumentCharacter.WPU,
			_ => throw new NotSupportedException()
		};
	}
}
