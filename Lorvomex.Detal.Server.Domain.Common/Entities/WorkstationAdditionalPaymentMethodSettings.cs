/*
 * Pairs one additional payment method with one workstation and holds that pairing's optional
 * document type, series, registry and payment form ids. Only the two link ids are required.
 */
using Lorvomex.Detal.DataAccess.Abstractions;

namespace Lorvomex.Detal.Server.Domain.Common.Entities;

public class WorkstationAdditionalPaymentMethodSettings : DefaultEntity
{
    public int AdditionalPaymentMethodId { get; set; }
    public int WorkstationId { get; set; }
    public int? PaymentDocumentTypeId { get; set; }
    public int? PaymentDocumentSerieId { get; set; }
    public int? WithdrawalDocumentTypeId { get; set; }
    public int? WithdrawalDocumentSerieId { get; set; }
    public int? RegistryId { get; set; }
    public int? PaymentFormId { get; set; }
}
