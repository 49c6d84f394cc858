/*
 * Builds a wizard step where the user sets up each of the current company's additional payment
 * methods: a payment registry, a payment form, and a document type and series for payments and for
 * withdrawals. On initialization it loads payment-side and withdrawal-side document types for six
 * document characters, plus all payment registries, through the mediator. It also seeds every
 * per-method dictionary with each method Id. Picking a registry narrows the document types to the
 * characters mapped from that registry's type, and picking a document type fetches its series. The
 * wizard calls Validate to check that all five choices per method are filled. The markup is
 * written by hand with RenderTreeBuilder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Components;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;
using MediatR;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Common.UI.Components.AddCompanyWizard
{
	/// <summary>
	/// Every per-method state lives in dictionaries keyed by AdditionalPaymentMethod.Id. The
	/// selected values themselves are stored on WizardModel, and are read with direct indexers, so
	/// an entry for each method Id is expected there.
	/// </summary>
	public class AdditionalPaymentSettings : ComponentBase, ICompanyWizardStep
	{
		[Parameter] public CompanyWizardModel WizardModel { get; set; }

		[Inject] private ICurrentCompanyService CurrentCompanyService { get; set; }
		[Inject] private IReceiptQueueService ReceiptQueue { get; set; }
		[Inject] private IOSKService OSKService { get; set; }
		[Inject] private INavigationService NavigationService { get; set; }
		[Inject] private IWaiterService WaiterService { get; set; }
		[Inject] private IDialogMessageService DialogMessageService { get; set; }
		[Inject] private IMediator Mediator { get; set; }
		[Inject] private IBarcodeScannerService BarcodeScanner { get; set; }
		[Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; }

		public int Columns { get => 1; }

		/// <summary>
		/// Error texts per method Id. Null means no error. The text is passed to the matching
		/// select as ErrorText, and any non-empty text turns on its Error flag.
		/// </summary>
		public Dictionary<int, string> SelectedAdditionalPaymentPaymentDocumentTypeError { get; set; }
		public Dictionary<int, string> SelectedAdditionalPaymentPaymentDocumentSerieError { get; set; }
		public Dictionary<int, string> SelectedAdditionalPaymentWithdrawalDocumentTypeError { get; set; }
		public Dictionary<int, string> SelectedAdditionalPaymentWithdrawalDocumentSerieError { get; set; }
		public Dictionary<int, string> SelectedAdditionalPaymentPaymentRegistryError { get; set; }

		/// <summary>
		/// Starts as an empty list and is replaced only when the registry query succeeds. On
		/// failure it stays empty and the select shows no items.
		/// </summary>
		public IReadOnlyList<RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry> PaymentRegistryDataSource { get; set; }

		/// <summary>
		/// Pooled document types from three payment characters (and, for withdrawals, three
		/// withdrawal characters). They are filtered per method once a registry is chosen.
		/// </summary>
		public List<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> PaymentDocumentTypeDataSource { get; set; }
		public List<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> WithdrawalDocumentTypeDataSource { get; set; }

		/// <summary>
		/// Per-method filtered type lists. Each entry is null until a registry is picked, and
		/// SelectItems renders no options for null.
		/// </summary>
		public Dictionary<int, IReadOnlyList<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>> PaymentAdditionalPaymentDocumentTypeDataSource { get; set; }
		public Dictionary<int, IReadOnlyList<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>> WithdrawalAdditionalPaymentDocumentTypeDataSource { get; set; }

		/// <summary>
		/// Series lists per method Id. They are filled only after a document type is chosen and its
		/// series query succeeds.
		/// </summary>
		public Dictionary<int, IReadOnlyList<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>> PaymentAdditionalPaymentDocumentSerieDataSource { get; set; }
		public Dictionary<int, IReadOnlyList<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>> WithdrawalAdditionalPaymentDocumentSerieDataSource { get; set; }

		protected override async Task OnInitializedAsync()
		{
			// The six type queries are combined with &=, so one failed query marks the whole load
			// as failed. The remaining queries still run, and results from the ones that succeeded
			// are kept.
			bool success = true;

			PaymentDocumentTypeDataSource = new List<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();
			WithdrawalDocumentTypeDataSource = new List<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();
			PaymentRegistryDataSource = new List<RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry>();

			// ToDictionary throws if two methods share an Id. Seeding every dictionary with every
			// Id lets the handlers and render code index by id without missing keys.
			SelectedAdditionalPaymentPaymentDocumentTypeError = CurrentCompanyService.AdditionalPaymentMethods.ToDictionary(x => x.Id, y => (string)null);
			SelectedAdditionalPaymentPaymentDocumentSerieError = CurrentCompanyService.AdditionalPaymentMethods.ToDictionary(x => x.Id, y => (string)null);
			SelectedAdditionalPaymentWithdrawalDocumentTypeError = CurrentCompanyService.AdditionalPaymentMethods.ToDictionary(x => x.Id, y => (string)null);
			SelectedAdditionalPaymentWithdrawalDocumentSerieError = CurrentCompanyService.AdditionalPaymentMethods.ToDictionary(x => x.Id, y => (string)null);
			SelectedAdditionalPaymentPaymentRegistryError = CurrentCompanyService.AdditionalPaymentMethods.ToDictionary(x => x.Id, y => (string)null);
			PaymentAdditionalPaymentDocumentTypeDataSource = CurrentCompanyService.AdditionalPaymentMethods.ToDictionary(x => x.Id, y => (IReadOnlyList<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>)null);
			WithdrawalAdditionalPaymentDocumentTypeDataSource = CurrentCompanyService.AdditionalPaymentMethods.ToDictionary(x => x.Id, y => (IReadOnlyList<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>)null);
			PaymentAdditionalPaymentDocumentSerieDataSource = CurrentCompanyService.AdditionalPaymentMethods.ToDictionary(x => x.Id, y => (IReadOnlyList<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>)null);
			WithdrawalAdditionalPaymentDocumentSerieDataSource = CurrentCompanyService.AdditionalPaymentMethods.ToDictionary(x => x.Id, y => (IReadOnlyList<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>)null);

			// The payment-side list gets receipt, declaration and declaration-correction types, in
			// that order. The withdrawal side below mirrors it with the withdrawal characters.
			var paymentDocuments = await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(LorvomexEnums.DocumentCharacter.PaymentReceipt));
			success &= paymentDocuments.IsSuccess;
			if (paymentDocuments.IsSuccess)
			{
				PaymentDocumentTypeDataSource.AddRange(paymentDocuments.Data.DocumentTypes);
			}

			var paymentDeclaration = await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(LorvomexEnums.DocumentCharacter.PaymentDeclaration));
			success &= paymentDeclaration.IsSuccess;
			if (paymentDeclaration.IsSuccess)
			{
				PaymentDocumentTypeDataSource.AddRange(paymentDeclaration.Data.DocumentTypes);
			}

			var paymentDeclarationCorrection = await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(LorvomexEnums.DocumentCharacter.PaymentDeclarationCorrection));
			success &= paymentDeclarationCorrection.IsSuccess;
			if (paymentDeclarationCorrection.IsSuccess)
			{
				PaymentDocumentTypeDataSource.AddRange(paymentDeclarationCorrection.Data.DocumentTypes);
			}

			var withdrawalReceipt = await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(LorvomexEnums.DocumentCharacter.WithdrawalReceipt));
			success &= withdrawalReceipt.IsSuccess;
			if (withdrawalReceipt.IsSuccess)
			{
				WithdrawalDocumentTypeDataSource.AddRange(withdrawalReceipt.Data.DocumentTypes);
			}

			var withdrawalDeclaration = await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(LorvomexEnums.DocumentCharacter.WithdrawalDeclaration));
			success &= withdrawalDeclaration.IsSuccess;
			if (withdrawalDeclaration.IsSuccess)
			{
				WithdrawalDocumentTypeDataSource.AddRange(withdrawalDeclaration.Data.DocumentTypes);
			}

			var withdrawalDeclarationCorrection = await Mediator.Send(new RetrieveDocumentTypesByCharacterQuery(LorvomexEnums.DocumentCharacter.WithdrawalDeclarationCorrection));
			success &= withdrawalDeclarationCorrection.IsSuccess;
			if (withdrawalDeclarationCorrection.IsSuccess)
			{
				WithdrawalDocumentTypeDataSource.AddRange(withdrawalDeclarationCorrection.Data.DocumentTypes);
			}

			// When any type query failed, both the payment and withdrawal type fields of every
			// method get the message, even if only one side's query failed. Validate later
			// overwrites these texts.
			if (!success)
			{
				foreach (var appPaymentMethod in CurrentCompanyService.AdditionalPaymentMethods)
				{
					SelectedAdditionalPaymentPaymentDocumentTypeError[appPaymentMethod.Id] = "Nie udało się pobrać typów dokumentów";
					SelectedAdditionalPaymentWithdrawalDocumentTypeError[appPaymentMethod.Id] = "Nie udało się pobrać typów dokumentów";
				}
			}

			// The registry load is tracked separately from the type loads. Its failure only marks
			// the registry field of each method.
			var paymentRegistries = await Mediator.Send(new RetrieveAllPaymentRegistriesQuery());
			if (paymentRegistries.IsSuccess)
			{
				PaymentRegistryDataSource = paymentRegistries.Data.PaymentRegistries;
			}
			else
			{
				foreach (var appPaymentMethod in CurrentCompanyService.AdditionalPaymentMethods)
				{
					SelectedAdditionalPaymentPaymentRegistryError[appPaymentMethod.Id] = "Nie udało się pobrać rejestrów";
				}
			}

			// Requests a re-render so the loaded lists and any load-error texts appear.
			StateHasChanged();
		}

		/// <summary>
		/// Recomputes all five error texts for every method. An empty selection gets the "must not
		/// be empty" text and a filled one gets null, which also replaces any load-error text set
		/// earlier. The result is false if any method has at least one error. The payment form
		/// value is not part of this check. Methods are checked even when the step renders no
		/// fields because additional payments are disabled.
		/// </summary>
		public async Task<bool> Validate()
		{
			try
			{
				bool isValid = true;
				foreach (var appPaymentMethod in CurrentCompanyService.AdditionalPaymentMethods)
				{
					SelectedAdditionalPaymentPaymentDocumentTypeError[appPaymentMethod.Id] = WizardModel.SelectedAdditionalPaymentPaymentDocumentType[appPaymentMethod.Id] == null ? "Pole nie może być puste" : null;
					SelectedAdditionalPaymentPaymentDocumentSerieError[appPaymentMethod.Id] = WizardModel.SelectedAdditionalPaymentPaymentDocumentSerie[appPaymentMethod.Id] == null ? "Pole nie może być puste" : null;

					SelectedAdditionalPaymentWithdrawalDocumentTypeError[appPaymentMethod.Id] = WizardModel.SelectedAdditionalPaymentWithdrawalDocumentType[appPaymentMethod.Id] == null ? "Pole nie może być puste" : null;
					SelectedAdditionalPaymentWithdrawalDocumentSerieError[appPaymentMethod.Id] = WizardModel.SelectedAdditionalPaymentWithdrawalDocumentSerie[appPaymentMethod.Id] == null ? "Pole nie może być puste" : null;

					SelectedAdditionalPaymentPaymentRegistryError[appPaymentMethod.Id] = WizardModel.SelectedAdditionalPaymentPaymentRegistry[appPaymentMethod.Id] == null ? "Pole nie może być puste" : null;

					if (!string.IsNullOrEmpty(SelectedAdditionalPaymentPaymentDocumentTypeError[appPaymentMethod.Id]) || !string.IsNullOrEmpty(SelectedAdditionalPaymentPaymentDocumentSerieError[appPaymentMethod.Id])
						|| !string.IsNullOrEmpty(SelectedAdditionalPaymentWithdrawalDocumentTypeError[appPaymentMethod.Id]) || !string.IsNullOrEmpty(SelectedAdditionalPaymentWithdrawalDocumentSerieError[appPaymentMethod.Id])
						|| !string.IsNullOrEmpty(SelectedAdditionalPaymentPaymentRegistryError[appPaymentMethod.Id]))
					{
						isValid = false;
					}
				}

				// This is the only await. The result is already computed before it.
				await Task.Delay(1);
				return isValid;
			}
			finally
			{
				// Runs in finally so the recomputed error texts are rendered even if a lookup
				// above throws.
				StateHasChanged();
			}
		}

		/// <summary>
		/// Handles a registry change for one method. Document types are filtered by registry type,
		/// so the four document selections are cleared only when the type changes. Going from none
		/// to a registry counts as a change. Example: switching between two Cash registries keeps
		/// the selections, while Cash to Money clears them and limits payment types to
		/// PaymentDeclarationCorrection.
		/// </summary>
		private void OnAdditionalPaymentPaymentRegistryChanged(RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry newPaymentRegistry, int id)
		{
			if (WizardModel.SelectedAdditionalPaymentPaymentRegistry[id]?.Type != newPaymentRegistry?.Type)
			{
				WizardModel.SelectedAdditionalPaymentPaymentDocumentType[id] = null;
				WizardModel.SelectedAdditionalPaymentPaymentDocumentSerie[id] = null;

				WizardModel.SelectedAdditionalPaymentWithdrawalDocumentType[id] = null;
				WizardModel.SelectedAdditionalPaymentWithdrawalDocumentSerie[id] = null;
			}

			WizardModel.SelectedAdditionalPaymentPaymentRegistry[id] = newPaymentRegistry;

			// With no registry, empty lists replace the filtered types, so both type selects show
			// no options.
			if (newPaymentRegistry == null)
			{
				PaymentAdditionalPaymentDocumentTypeDataSource[id] = new List<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();
				WithdrawalAdditionalPaymentDocumentTypeDataSource[id] = new List<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();
			}
			else
			{
				// These mappings throw NotSupportedException for any registry type other than
				// Cash, CustomerAccount or Money. That exception would leave this handler after
				// the registry was already stored.
				var paymentCharacter = GetRelatedPaymentDocumentCharacterToPaymentRegistryType(newPaymentRegistry.Type);
				var withdrawalCharacter = GetRelatedWithdrawalDocumentCharacterToPaymentRegistryType(newPaymentRegistry.Type);

				PaymentAdditionalPaymentDocumentTypeDataSource[id] = PaymentDocumentTypeDataSource.Where(x => x.Character == paymentCharacter).ToList();
				WithdrawalAdditionalPaymentDocumentTypeDataSource[id] = WithdrawalDocumentTypeDataSource.Where(x => x.Character == withdrawalCharacter).ToList();
			}
		}

		/// <summary>
		/// Handles a payment document type change for one method. The selected series is cleared
		/// only when the type actually differs, because series belong to a single document type.
		/// </summary>
		private async Task OnAdditionalPaymentPaymentDocumentTypeChanged(RetrieveDocumentTypesByCharacterQueryResponse.DocumentType newDocumentType, int id)
		{
			if (WizardModel.SelectedAdditionalPaymentPaymentDocumentType[id] != newDocumentType)
			{
				WizardModel.SelectedAdditionalPaymentPaymentDocumentSerie[id] = null;
			}

			WizardModel.SelectedAdditionalPaymentPaymentDocumentType[id] = newDocumentType;

			if (newDocumentType == null)
			{
				PaymentAdditionalPaymentDocumentSerieDataSource[id] = new List<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>();
			}
			else
			{
				// Series are fetched on every non-null selection, even when the same type is
				// picked again.
				var paymentDocumentSeries = await Mediator.Send(new RetrieveDocumentSeriesByDocumentTypeQuery(newDocumentType.Id));

				if (paymentDocumentSeries.IsSuccess)
				{
					PaymentAdditionalPaymentDocumentSerieDataSource[id] = paymentDocumentSeries.Data.DocumentSeries;
				}
				else
				{
					// On failure the series list keeps its previous contents. This text stays
					// until Validate recomputes the series errors.
					SelectedAdditionalPaymentPaymentDocumentSerieError[id] = "Nie udało się pobrać serii wybranego typu dokumentu";
				}
			}

			// Needed because the handler awaited a query, and the new series list or error must be
			// rendered.
			StateHasChanged();
		}

		/// <summary>
		/// Mirrors the payment handler for the withdrawal document type and series of the same
		/// method.
		/// </summary>
		private async Task OnAdditionalPaymentWithdrawalDocumentTypeChanged(RetrieveDocumentTypesByCharacterQueryResponse.DocumentType newDocumentType, int id)
		{
			if (WizardModel.SelectedAdditionalPaymentWithdrawalDocumentType[id] != newDocumentType)
			{
				WizardModel.SelectedAdditionalPaymentWithdrawalDocumentSerie[id] = null;
			}

			WizardModel.SelectedAdditionalPaymentWithdrawalDocumentType[id] = newDocumentType;

			if (newDocumentType == null)
			{
				WithdrawalAdditionalPaymentDocumentSerieDataSource[id] = new List<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>();
			}
			else
			{
				var paymentDocumentSeries = await Mediator.Send(new RetrieveDocumentSeriesByDocumentTypeQuery(newDocumentType.Id));

				if (paymentDocumentSeries.IsSuccess)
				{
					WithdrawalAdditionalPaymentDocumentSerieDataSource[id] = paymentDocumentSeries.Data.DocumentSeries;
				}
				else
				{
					SelectedAdditionalPaymentWithdrawalDocumentSerieError[id] = "Nie udało się pobrać serii wybranego typu dokumentu";
				}
			}

			StateHasChanged();
		}

		/// <summary>
		/// Maps a registry type to its payment document character: Cash gives PaymentReceipt,
		/// CustomerAccount gives PaymentDeclaration, and Money gives PaymentDeclarationCorrection.
		/// These must match the characters loaded in OnInitializedAsync, or the filtered list comes
		/// out empty.
		/// </summary>
		private LorvomexEnums.DocumentCharacter GetRelatedPaymentDocumentCharacterToPaymentRegistryType(LorvomexEnums.PaymentRegistryType paymentRegistryType)
		{
			switch (paymentRegistryType)
			{
				case LorvomexEnums.PaymentRegistryType.Cash:
					return LorvomexEnums.DocumentCharacter.PaymentReceipt;
				case LorvomexEnums.PaymentRegistryType.CustomerAccount:
					return LorvomexEnums.DocumentCharacter.PaymentDeclaration;
				case LorvomexEnums.PaymentRegistryType.Money:
					return LorvomexEnums.DocumentCharacter.PaymentDeclarationCorrection;
			}
			throw new NotSupportedException();
		}

		/// <summary>
		/// Withdrawal counterpart of the mapping above, keyed on the same three registry types,
		/// with the same throw for any other type.
		/// </summary>
		private LorvomexEnums.DocumentCharacter GetRelatedWithdrawalDocumentCharacterToPaymentRegistryType(LorvomexEnums.PaymentRegistryType paymentRegistryType)
		{
			switch (paymentRegistryType)
			{
				case LorvomexEnums.PaymentRegistryType.Cash:
					return LorvomexEnums.DocumentCharacter.WithdrawalReceipt;
				case LorvomexEnums.PaymentRegistryType.CustomerAccount:
					return LorvomexEnums.DocumentCharacter.WithdrawalDeclaration;
				case LorvomexEnums.PaymentRegistryType.Money:
					return LorvomexEnums.DocumentCharacter.WithdrawalDeclarationCorrection;
			}
			throw new NotSupportedException();
		}

		/// <summary>
		/// Renders a heading and a MudGrid. Only when additional payments are enabled does it add
		/// one full-width item per method. Sequence numbers stay constant inside the loop, because
		/// Blazor ties them to source position and not to iteration.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.AddMarkupContent(0, "<h3>Ustawienia stanowiska - dodatkowe metody płatności</h3>\r\n");
			builder.OpenComponent<MudGrid>(1);
			builder.AddAttribute(2, "ChildContent", (RenderFragment)(gridBuilder =>
			{
				if (CurrentCompanyService.IsAdditionalPaymentEnable)
				{
					foreach (var additionalPayment in CurrentCompanyService.AdditionalPaymentMethods)
					{
						gridBuilder.OpenComponent<MudItem>(3);
						gridBuilder.AddComponentParameter(4, "md", 12);
						// The lambda captures this iteration's additionalPayment, so each item
						// builds the fields of its own method.
						gridBuilder.AddAttribute(5, "ChildContent", (RenderFragment)(itemBuilder => BuildAdditionalPaymentFields(itemBuilder, additionalPayment)));
						gridBuilder.CloseComponent();
					}
				}
			}));
			builder.CloseComponent();
		}

		/// <summary>
		/// Renders, in order, the registry select, the payment form select, and the payment and
		/// withdrawal type and series selects for one method. Each select uses a block of ten or
		/// more sequence numbers, because AddSelectParameters consumes sequence through sequence+9.
		/// For example, 11 to 20 come before Value at 21.
		/// </summary>
		private void BuildAdditionalPaymentFields(RenderTreeBuilder builder, AdditionalPaymentMethod additionalPayment)
		{
			// Copied to a local so every ValueChanged callback below writes to this method's
			// entries.
			int id = additionalPayment.Id;

			builder.AddMarkupContent(0, "<br>\r\n\t\t\t\t");
			builder.OpenElement(1, "h3");
			builder.AddContent(2, additionalPayment.Name);
			builder.CloseElement();
			builder.AddMarkupContent(3, "\r\n\t\t\t\t");

			builder.OpenComponent<MudSelect<RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry>>(10);
			AddSelectParameters(builder, 11, "Inne: Rejestr pieniężny", SelectedAdditionalPaymentPaymentRegistryError[id]);
			builder.AddComponentParameter(21, "Value", WizardModel.SelectedAdditionalPaymentPaymentRegistry[id]);
			builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry>(this, x => OnAdditionalPaymentPaymentRegistryChanged(x, id)));
			builder.AddAttribute(23, "ChildContent", SelectItems(PaymentRegistryDataSource));
			builder.CloseComponent();
			builder.AddMarkupContent(24, "\r\n\t\t\t\t");

			builder.OpenComponent<PaymentFormSelect>(30);
			// Passes the chosen registry's Id, or null when no registry is selected yet.
			builder.AddComponentParameter(31, "RegistryId", WizardModel.SelectedAdditionalPaymentPaymentRegistry[id]?.Id);
			// GetValueOrDefault yields null when no payment form was stored for this method. The
			// callback then creates or overwrites the entry.
			builder.AddComponentParameter(32, "Value", WizardModel.AdditionalPaymentFormIds.GetValueOrDefault(id));
			builder.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => WizardModel.AdditionalPaymentFormIds[id] = value));
			builder.CloseComponent();
			builder.AddMarkupContent(34, "\r\n\r\n\r\n\t\t\t\t");

			builder.OpenComponent<MudSelect<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>>(40);
			AddSelectParameters(builder, 41, "Inne: Typ dokumentu wpłaty", SelectedAdditionalPaymentPaymentDocumentTypeError[id]);
			builder.AddComponentParameter(51, "Value", WizardModel.SelectedAdditionalPaymentPaymentDocumentType[id]);
			builder.AddComponentParameter(52, "ValueChanged", EventCallback.Factory.Create<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>(this, x => OnAdditionalPaymentPaymentDocumentTypeChanged(x, id)));
			// The dictionary exists after initialization, but its entry is null until a registry
			// is chosen, which renders an empty option list.
			builder.AddAttribute(53, "ChildContent", SelectItems(PaymentAdditionalPaymentDocumentTypeDataSource?[id]));
			builder.CloseComponent();
			builder.AddMarkupContent(54, "\r\n\t\t\t\t");

			builder.OpenComponent<MudSelect<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>>(60);
			AddSelectParameters(builder, 61, "Inne: Seria dokumentu wpłaty", SelectedAdditionalPaymentPaymentDocumentSerieError[id]);
			builder.AddComponentParameter(71, "Value", WizardModel.SelectedAdditionalPaymentPaymentDocumentSerie[id]);
			// Series selection has no follow-up work, so it is written straight into the model.
			builder.AddComponentParameter(72, "ValueChanged", EventCallback.Factory.Create<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>(this, value => WizardModel.SelectedAdditionalPaymentPaymentDocumentSerie[id] = value));
			builder.AddAttribute(73, "ChildContent", SelectItems(PaymentAdditionalPaymentDocumentSerieDataSource?[id]));
			builder.CloseComponent();
			builder.AddMarkupContent(74, "\r\n\t\t\t\t");

			builder.OpenComponent<MudSelect<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>>(80);
			AddSelectParameters(builder, 81, "Inne: Typ dokumentu wypłaty", SelectedAdditionalPaymentWithdrawalDocumentTypeError[id]);
			builder.AddComponentParameter(91, "Value", WizardModel.SelectedAdditionalPaymentWithdrawalDocumentType[id]);
			builder.AddComponentParameter(92, "ValueChanged", EventCallback.Factory.Create<RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>(this, x => OnAdditionalPaymentWithdrawalDocumentTypeChanged(x, id)));
			builder.AddAttribute(93, "ChildContent", SelectItems(WithdrawalAdditionalPaymentDocumentTypeDataSource?[id]));
			builder.CloseComponent();
			builder.AddMarkupContent(94, "\r\n\t\t\t\t");

			builder.OpenComponent<MudSelect<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>>(100);
			AddSelectParameters(builder, 101, "Inne: Seria dokumentu wypłaty", SelectedAdditionalPaymentWithdrawalDocumentSerieError[id]);
			builder.AddComponentParameter(111, "Value", WizardModel.SelectedAdditionalPaymentWithdrawalDocumentSerie[id]);
			builder.AddComponentParameter(112, "ValueChanged", EventCallback.Factory.Create<RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>(this, value => WizardModel.SelectedAdditionalPaymentWithdrawalDocumentSerie[id] = value));
			builder.AddAttribute(113, "ChildContent", SelectItems(WithdrawalAdditionalPaymentDocumentSerieDataSource?[id]));
			builder.CloseComponent();
		}

		/// <summary>
		/// Applies the shared select styling and uses exactly ten consecutive sequence numbers
		/// starting at sequence. The Error flag comes from the text, so null or empty shows no
		/// error state.
		/// </summary>
		private static void AddSelectParameters(RenderTreeBuilder builder, int sequence, string label, string error)
		{
			builder.AddComponentParameter(sequence, "FullWidth", false);
			builder.AddComponentParameter(sequence + 1, "Label", label);
			builder.AddComponentParameter(sequence + 2, "TransformOrigin", Origin.TopCenter);
			builder.AddComponentParameter(sequence + 3, "AnchorOrigin", Origin.BottomCenter);
			builder.AddComponentParameter(sequence + 4, "Class", "formField");
			builder.AddComponentParameter(sequence + 5, "AdornmentIcon", CustomIcons.ChevronDown);
			builder.AddComponentParameter(sequence + 6, "Underline", false);
			builder.AddComponentParameter(sequence + 7, "Variant", Variant.Text);
			builder.AddComponentParameter(sequence + 8, "Error", !string.IsNullOrEmpty(error));
			builder.AddComponentParameter(sequence + 9, "ErrorText", error);
		}

		/// <summary>
		/// Returns a fragment that renders one MudSelectItem per item, using the item's string form
		/// as its visible content. For a null sequence it renders nothing.
		/// </summary>
		private static RenderFragment SelectItems<T>(IEnumerable<T> items) => itemsBuilder =>
		{
			if (items == null)
			{
				return;
			}

			foreach (var item in items)
			{
				itemsBuilder.OpenComponent<MudSelectItem<T>>(0);
				itemsBuilder.AddComponentParameter(1, "Value", item);
				itemsBuilder.AddAttribute(2, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(3, (object)item)));
				itemsBuilder.CloseComponent();
			}
		};
	}
}
