/*
 * Registers AutoMapper maps that turn card-terminal results from eService, PolCard and Adyen data
 * models into the single TerminalPaymentDetails model. Every map is created in the constructor, so
 * the maps exist once the profile is added to a mapper configuration. The eService and PolCard
 * maps mostly copy fields one to one, with some read from a nested details object. The Adyen map
 * instead reads a nested response behind null checks, parses a text timestamp and converts
 * decimals to integers. It also builds a diagnostics string from receipt output through
 * GetDiagnosticsInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AutoMapper;
using zaltelin.Fiscalization.Abstractions.Enums;
using zaltelin.Fiscalization.Abstractions.Models;
using zaltelin.Payments.Adyen.Enums;
using zaltelin.Payments.Adyen.Models;
using zaltelin.Payments.Adyen.Models.TerminalDataModels;
using zaltelin.Payments.Adyen.Utilities;
using zaltelin.Payments.eService.Models;
using zaltelin.Payments.PolCard.Models;

namespace Lorvomex.Detal.Common.Infrastructure.MapProfiles;

public partial class TerminalPaymentMapProfile : Profile
{
    /// <summary>
    /// Supplies the CardExpirationDate rule for the Adyen map. The caller's option object is passed
    /// in, and a MapFrom is attached to it. It yields null when Response or AdditionalResponse is
    /// missing. Otherwise it hands the expiry month and year to CreateYearMonth.
    /// </summary>
    private void ot(IMemberConfigurationExpression<AdyenTerminalData, TerminalPaymentDetails, YearMonth?> opt)
        => opt.MapFrom(src =>
            src.Response != null && src.Response.AdditionalResponse != null
                ? CreateYearMonth(src.Response.AdditionalResponse.ExpiryMonth,
                    src.Response.AdditionalResponse.ExpiryYear)
                : null);


#pragma warning disable CA1416 // Validate platform compatibility
    public TerminalPaymentMapProfile()
    {
        // Only Type is set explicitly here, fixed to TerminalType.EService. AutoMapper fills the
        // other destination members by matching source member names.
        CreateMap<TransactionDataDetails, TerminalPaymentDetails>()
            .ForMember(dest => dest.Type, opt => opt.MapFrom(src => TerminalType.EService));

        // Flattens the nested Details object onto the flat destination. CardExpirationDate is
        // forced to null so that name matching never fills it for this source. Type is not set
        // here.
        CreateMap<TransactionData, TerminalPaymentDetails>()
            .ForMember(dest => dest.Result, opt => opt.MapFrom(src => src.TransactionResult))
            .ForMember(dest => dest.AuthCode, opt => opt.MapFrom(src => src.Details.AuthorizationCode))
            .ForMember(dest => dest.Error, opt => opt.MapFrom(src => src.Details.ErrorMessage))
            .ForMember(dest => dest.MaskedCardNumber, opt => opt.MapFrom(src => src.Details.MaskedCardNumber))
            .ForMember(dest => dest.Mid, opt => opt.MapFrom(src => src.Details.Mid))
            .ForMember(dest => dest.TransactionDate, opt => opt.MapFrom(src => src.Details.TransactionDate))
            .ForMember(dest => dest.TransactionTime, opt => opt.MapFrom(src => src.Details.TransactionTime))
            .ForMember(dest => dest.PaymentMethodName, opt => opt.MapFrom(src => src.Details.CardBrandName))
            .ForMember(dest => dest.CardReaderType, opt => opt.MapFrom(src => src.Details.CardReaderType))
            .ForMember(dest => dest.TerminalId, opt => opt.MapFrom(src => src.Details.TerminalId))
            .ForMember(dest => dest.AuthorizationMessage, opt => opt.MapFrom(src => src.Details.AuthorizationMessageNumber))
            .ForMember(dest => dest.AuthorizationType, 
                opt => opt.MapFrom(src => src.Details.AuthorizationType))
            .ForMember(dest => dest.TransactionAmount, opt => opt.MapFrom(src => src.Details.TransactionAmount))
            .ForMember(dest => dest.AuthorizationMethod,
                opt => opt.MapFrom(src => src.Details.AuthorizationMethod))
            .ForMember(dest => dest.TransactionNumber, opt => opt.MapFrom(src => src.Details.TransactionNumber))
            .ForMember(dest => dest.UniqueTransactionId, opt => opt.MapFrom(src => src.Details.UniqueTransactionId))
            .ForMember(dest => dest.RRN, opt => opt.MapFrom(src => src.Details.ReceiptNumber))
            .ForMember(dest => dest.TransactionSessionID, opt => opt.MapFrom(src => src.Details.TransactionSessionId))
            .ForMember(dest => dest.CashRegisterAmount, opt => opt.MapFrom(src => src.Details.CashRegisterAmount))
            .ForMember(dest => dest.CashbackAmount, opt => opt.MapFrom(src => src.Details.CashbackAmount))
            .ForMember(dest => dest.CardExpirationDate, opt => opt.MapFrom(src => (YearMonth?)null));

        // Mirrors the TransactionData map field for field but reads from EserviceDetails, so a
        // field added to one map usually needs adding to the other. Type is again left to
        // convention rather than set.
        CreateMap<EServiceTerminalData, TerminalPaymentDetails>()
            .ForMember(dest => dest.Result, opt => opt.MapFrom(src => src.TransactionResult))
            .ForMember(dest => dest.AuthCode, opt => opt.MapFrom(src => src.EserviceDetails.AuthorizationCode))
            .ForMember(dest => dest.Error, opt => opt.MapFrom(src => src.EserviceDetails.ErrorMessage))
            .ForMember(dest => dest.MaskedCardNumber, opt => opt.MapFrom(src => src.EserviceDetails.MaskedCardNumber))
            .ForMember(dest => dest.Mid, opt => opt.MapFrom(src => src.EserviceDetails.Mid))
            .ForMember(dest => dest.TransactionDate, opt => opt.MapFrom(src => src.EserviceDetails.TransactionDate))
            .ForMember(dest => dest.TransactionTime, opt => opt.MapFrom(src => src.EserviceDetails.TransactionTime))
            .ForMember(dest => dest.PaymentMethodName, opt => opt.MapFrom(src => src.EserviceDetails.CardBrandName))
            .ForMember(dest => dest.CardReaderType, opt => opt.MapFrom(src => src.EserviceDetails.CardReaderType))
            .ForMember(dest => dest.TerminalId, opt => opt.MapFrom(src => src.EserviceDetails.TerminalId))
            .ForMember(dest => dest.AuthorizationMessage,
                opt => opt.MapFrom(src => src.EserviceDetails.AuthorizationMessageNumber))
            .ForMember(dest => dest.AuthorizationType,
                opt => opt.MapFrom(src => src.EserviceDetails.AuthorizationType))
            .ForMember(dest => dest.TransactionAmount, opt => opt.MapFrom(src => src.EserviceDetails.TransactionAmount))
            .ForMember(dest => dest.AuthorizationMethod,
                opt => opt.MapFrom(src => src.EserviceDetails.AuthorizationMethod))
            .ForMember(dest => dest.TransactionNumber, opt => opt.MapFrom(src => src.EserviceDetails.TransactionNumber))
            .ForMember(dest => dest.UniqueTransactionId,
                opt => opt.MapFrom(src => src.EserviceDetails.UniqueTransactionId))
            .ForMember(dest => dest.RRN, opt => opt.MapFrom(src => src.EserviceDetails.ReceiptNumber))
            .ForMember(dest => dest.TransactionSessionID,
                opt => opt.MapFrom(src => src.EserviceDetails.TransactionSessionId))
            .ForMember(dest => dest.CashRegisterAmount, opt => opt.MapFrom(src => src.EserviceDetails.CashRegisterAmount))
            .ForMember(dest => dest.CashbackAmount, opt => opt.MapFrom(src => src.EserviceDetails.CashbackAmount))
            .ForMember(dest => dest.CardExpirationDate, opt => opt.MapFrom(src => (YearMonth?)null));

        // PolCardTerminalData is flat, so every field is read straight off the source.
        // CardReaderType and the AuthorizationMessage, AuthorizationType and AuthorizationMethod
        // members are not configured and fall back to AutoMapper's name matching.
        // CardExpirationDate is forced to null as in the other non-Adyen maps.
        CreateMap<PolCardTerminalData, TerminalPaymentDetails>()
            .ForMember(dest => dest.Result, opt => opt.MapFrom(src => src.TransactionResult))
            .ForMember(dest => dest.AuthCode, opt => opt.MapFrom(src => src.AuthorizationCode))
            .ForMember(dest => dest.Error, opt => opt.MapFrom(src => src.ErrorMessage))
            .ForMember(dest => dest.MaskedCardNumber, opt => opt.MapFrom(src => src.MaskedCardNumber))
            .ForMember(dest => dest.Mid, opt => opt.MapFrom(src => src.Mid))
            .ForMember(dest => dest.TransactionDate, opt => opt.MapFrom(src => src.TransactionDate))
            .ForMember(dest => dest.TransactionTime, opt => opt.MapFrom(src => src.TransactionTime))
            .ForMember(dest => dest.PaymentMethodName, opt => opt.MapFrom(src => src.CardBrandName))
            .ForMember(dest => dest.TransactionAmount, opt => opt.MapFrom(src => src.TransactionAmount))
            .ForMember(dest => dest.TransactionNumber, opt => opt.MapFrom(src => src.TransactionNumber))
            .ForMember(dest => dest.UniqueTransactionId, opt => opt.MapFrom(src => src.UniqueTransactionId))
            .ForMember(dest => dest.RRN, opt => opt.MapFrom(src => src.ReceiptNumber))
            .ForMember(dest => dest.TransactionSessionID, opt => opt.MapFrom(src => src.TransactionSessionId))
            .ForMember(dest => dest.CashRegisterAmount, opt => opt.MapFrom(src => src.CashRegisterAmount))
            .ForMember(dest => dest.CashbackAmount, opt => opt.MapFrom(src => src.CashbackAmount))
            .ForMember(dest => dest.CardExpirationDate, opt => opt.MapFrom(src => (YearMonth?)null));

        // Each member repeats the Response and AdditionalResponse null check. When either is
        // missing, strings become null, TransactionNumber becomes 0, and the date and time become
        // default(DateTime) and TimeSpan.Zero. DateTime.Parse uses the current culture and throws
        // on null or unparsable text. TransactionDate keeps only the date part at midnight, while
        // TransactionTime keeps the time since midnight. decimal.ToInt32 truncates toward zero, so
        // a RefNumber of 1234.9 becomes 1234, and a value outside the int range throws
        // OverflowException. DiagnosticsInfo is built only when the receipt and its PaymentOutput
        // exist, and Type is always TerminalType.Adyen.
        CreateMap<AdyenTerminalData, TerminalPaymentDetails>()
            .ForMember(dest => dest.Result, opt => opt.MapFrom(src => src.TransactionResult))
            .ForMember(dest => dest.AuthCode, opt => opt.MapFrom(src =>
                src.Response != null && src.Response.AdditionalResponse != null
                    ? src.Response.AdditionalResponse.AuthorisationCode
                    : null))
            .ForMember(dest => dest.Error, opt => opt.MapFrom(src => src.TransactionErrorReason))
            .ForMember(dest => dest.MaskedCardNumber, opt => opt.MapFrom(src =>
                src.Response != null && src.Response.AdditionalResponse != null
                    ? CreateCardNumber(src.Response.AdditionalResponse.CardBin, decimal.ToInt32(src.Response.AdditionalResponse.CardSummary))
                    : null))
            .ForMember(dest => dest.Mid, opt => opt.MapFrom(src =>
                src.Response != null && src.Response.AdditionalResponse != null
                    ? src.Response.AdditionalResponse.MerchantID
                    : null))
            .ForMember(dest => dest.TransactionDate, opt => opt.MapFrom(src =>
                src.Response != null && src.Response.AdditionalResponse != null
                    ? DateTime.Parse(src.Response.AdditionalResponse.TransactionTime).Date
                    : default))
            .ForMember(dest => dest.TransactionTime, opt => opt.MapFrom(src =>
                src.Response != null && src.Response.AdditionalResponse != null
                    ? DateTime.Parse(src.Response.AdditionalResponse.TransactionTime).TimeOfDay
                    : default))
            .ForMember(dest => dest.PaymentMethodName, opt => opt.MapFrom(src =>
                src.Response != null && src.Response.AdditionalResponse != null
                    ? src.Response.AdditionalResponse.CardBrand
                    : null))
            .ForMember(dest => dest.TransactionNumber, opt => opt.MapFrom(src =>
                src.Response != null && src.Response.AdditionalResponse != null
                    ? decimal.ToInt32(src.Response.AdditionalResponse.RefNumber)
                    : 0))
            .ForMember(dest => dest.RRN, opt => opt.MapFrom(src =>
                src.Response != null && src.Response.AdditionalResponse != null
                    ? src.Response.AdditionalResponse.RRN
                    : null))
            .ForMember(dest => dest.TransactionSessionID, opt => opt.MapFrom(src =>
                src.Response != null && src.Response.AdditionalResponse != null
                    ? src.Response.AdditionalResponse.SessionID
                    : null))
            .ForMember(dest => dest.CardExpirationDate, opt => ot(opt))
            .ForMember(dest => dest.DiagnosticsInfo, opt => opt.MapFrom(src =>
                    src.PaymentReceipt != null && src.PaymentReceipt.PaymentOutput != null
                        ? GetDiagnosticsInfo(src.PaymentReceipt)
                        : null))
            .ForMember(dest => dest.Type, opt => opt.MapFrom(src => TerminalType.Adyen));
    }


    /// <summary>
    /// Joins the readable text lines of an Adyen payment receipt into one newline-separated string.
    /// It returns an empty string when no output entry qualifies. Its caller has already checked
    /// that paymentReceipt and its PaymentOutput are non-null.
    /// </summary>
    private string GetDiagnosticsInfo(PaymentReceipt paymentReceipt)
    {
        // A local query that keeps only entries whose OutputFormat equals "Text" exactly,
        // case-sensitively. Each kept entry must also have at least one OutputText item and a
        // non-null Index. The query is deferred and runs only when enumerated in the return
        // expression.
        IEnumerable<PaymentReceipt.PaymentOutputText> GetContent(PaymentReceipt receipt)
        {
            // An entry with a null OutputContent fails the first comparison, so the &&
            // short-circuits before OutputContent.OutputText is read.
            return from p in receipt?.PaymentOutput
                where p?.OutputContent?.OutputFormat == "Text"
                && p?.OutputContent.OutputText?.Any() == true
                && p.Index != null
                select p;
        }

        // The result is not materialized, so the filtering happens during the OrderBy below.
        var content = GetContent(paymentReceipt);
        // Entries are sorted by Index ascending, OrderBy is stable for equal values, and then all
        // their OutputText items are flattened in order. Each item's elements are cast to bytes,
        // keeping the low 8 bits, and decoded as UTF-8. This rebuilds multi-byte characters stored
        // one byte per element, so elements 0xC3 and 0xA9 decode to "é". The literal tag is then
        // replaced by a space, and any leading or trailing '<' and '>' characters are trimmed.
        // Blank results are dropped before joining with "\n".
        return $"{string.Join("\n", content.OrderBy(p => p.Index).SelectMany(o => o?.OutputContent?.OutputText).Select(t => Encoding.UTF8.GetString(t?.Select(c => (byte)c).ToArray()).Replace("<xpirează la>", " ").Trim("<>".ToCharArray())).Where(s => !string.IsNullOrWhiteSpace(s)))}";
    }
#pragma warning restore CA1416 // Validate platform compatibility

}
