/*
 * Payment type and amount, exposed to fiscal code through IFiscalReceiptPayment.
 */
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Common.Business.Receipt;

public record ReceiptFiscalPayment(AppEnums.PaymentType PaymentType, decimal PaymentValue) : IFiscalReceiptPayment;
