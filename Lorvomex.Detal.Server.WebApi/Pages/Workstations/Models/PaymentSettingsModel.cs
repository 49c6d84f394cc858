/*
 * Holds one payment method's workstation settings: a registry, a payment form, and a document type
 * and series for payment and for withdrawal. Each choice is kept both as a nullable id and as an
 * object found by that id in a matching data-source list. Each object property looks itself up
 * from its id on first read and caches the match, while its setter writes the object and the id
 * together. Fill the data sources before the first read, because a cached object is not looked up
 * again when the id or the list changes later.
 */
namespace Lorvomex.Detal.Server.WebApi.Pages.Workstations.Models;

public class PaymentSettingsModel
{
	/// <summary>
	/// Caches for the object properties below; null means nothing is chosen yet or no match was
	/// found, and in both cases the next read searches the data source again.
	/// </summary>
	private Application.Features.Common.Responses.RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry? registry;
	private Application.Features.Common.Responses.RetrieveDocumentTypesByCharacterQueryResponse.DocumentType? paymentDocumentType;
	private Application.Features.Common.Responses.RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie? paymentDocumentSerie;
	private Application.Features.Common.Responses.RetrieveDocumentTypesByCharacterQueryResponse.DocumentType? withdrawalDocumentType;
	private Application.Features.Common.Responses.RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie? withdrawalDocumentSerie;
	private Application.Features.Common.Responses.RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm? paymentForm;

	public string? PaymentName { get; set; }

	public int? AdditionalPaymentMethodId { get; set; }

	/// <summary>
	/// Each data source starts as an empty array rather than null, so the lookups below yield null
	/// until a real list is assigned.
	/// </summary>
	public IReadOnlyList<Application.Features.Common.Responses.RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry> RegistryDataSource { get; set; } = Array.Empty<Application.Features.Common.Responses.RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry>();

	public IReadOnlyList<Application.Features.Common.Responses.RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> PaymentDocumentTypeDataSource { get; set; } = Array.Empty<Application.Features.Common.Responses.RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();

	public IReadOnlyList<Application.Features.Common.Responses.RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie> PaymentDocumentSerieDataSource { get; set; } = Array.Empty<Application.Features.Common.Responses.RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>();

	public IReadOnlyList<Application.Features.Common.Responses.RetrieveDocumentTypesByCharacterQueryResponse.DocumentType> WithdrawalDocumentTypeDataSource { get; set; } = Array.Empty<Application.Features.Common.Responses.RetrieveDocumentTypesByCharacterQueryResponse.DocumentType>();

	public IReadOnlyList<Application.Features.Common.Responses.RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie> WithdrawalDocumentSerieDataSource { get; set; } = Array.Empty<Application.Features.Common.Responses.RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie>();
	public IReadOnlyList<Application.Features.Common.Responses.RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm> PaymentFormDataSource { get; set; } = Array.Empty<Application.Features.Common.Responses.RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm>();

	public Application.Features.Common.Responses.RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm? PaymentForm
	{
		// Example: with PaymentFormId 7 and a list holding a form with Id 7, the first read stores
		// that form. If two forms share Id 7, FirstOrDefault picks the earlier one. With no match,
		// null is returned and not cached.
		get => paymentForm ??= PaymentFormDataSource.FirstOrDefault(x => x.Id == PaymentFormId);
		// Keeps PaymentFormId in step with the chosen form; assigning null clears both the cache
		// and the id.
		set
		{
			paymentForm = value;
			PaymentFormId = value?.Id;
		}
	}

	/// <summary>
	/// Setting one of these ids directly does not replace an object its property has already
	/// cached; assign the object property to change both.
	/// </summary>
	public int? RegistryId { get; set; }
	public int? PaymentFormId { get; set; }
	public int? PaymentDocumentTypeId { get; set; }
	public int? PaymentDocumentSerieId { get; set; }
	public int? WithdrawalDocumentTypeId { get; set; }
	public int? WithdrawalDocumentSerieId { get; set; }
	public bool isAdditionalPaymentMethodEnabled { get; set; }

	public Application.Features.Common.Responses.RetrieveAllPaymentRegistriesQueryReponse.PaymentRegistry? Registry
	{
		get => registry ??= RegistryDataSource?.FirstOrDefault(x => x.Id == RegistryId);
		set
		{
			registry = value;
			RegistryId = value?.Id;
		}
	}

	public Application.Features.Common.Responses.RetrieveDocumentTypesByCharacterQueryResponse.DocumentType? PaymentDocumentType
	{
		get => paymentDocumentType ??= PaymentDocumentTypeDataSource?.FirstOrDefault(x => x.Id == PaymentDocumentTypeId);
		set
		{
			paymentDocumentType = value;
			PaymentDocumentTypeId = value?.Id;
		}
	}

	public Application.Features.Common.Responses.RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie? PaymentDocumentSerie
	{
		get => paymentDocumentSerie ??= PaymentDocumentSerieDataSource?.FirstOrDefault(x => x.Id == PaymentDocumentSerieId);
		set
		{
			paymentDocumentSerie = value;
			PaymentDocumentSerieId = value?.Id;
		}
	}

	public Application.Features.Common.Responses.RetrieveDocumentTypesByCharacterQueryResponse.DocumentType? WithdrawalDocumentType
	{
		get => withdrawalDocumentType ??= WithdrawalDocumentTypeDataSource?.FirstOrDefault(x => x.Id == WithdrawalDocumentTypeId);
		set
		{
			withdrawalDocumentType = value;
			WithdrawalDocumentTypeId = value?.Id;
		}
	}

	public Application.Features.Common.Responses.RetrieveDocumentSeriesByDocumentTypeQueryResponse.DocumentSerie? WithdrawalDocumentSerie
	{
		// Once a series has been read and matched, assigning a new
		// WithdrawalDocumentSerieDataSource leaves WithdrawalDocumentSerie unchanged.
		get => withdrawalDocumentSerie ??= WithdrawalDocumentSerieDataSource?.FirstOrDefault(x => x.Id == WithdrawalDocumentSerieId);
		set
		{
			withdrawalDocumentSerie = value;
			WithdrawalDocumentSerieId = value?.Id;
		}
	}
}
