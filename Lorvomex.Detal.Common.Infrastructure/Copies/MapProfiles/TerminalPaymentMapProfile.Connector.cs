/*
 * Registers AutoMapper conversions that turn a payment terminal's transaction result into the
 * fiscalization layer's TerminalPaymentDetails. One map reads a TransactionData alone, and the
 * other reads the EServiceTerminalData that wraps one. Most destination fields are pulled out of
 * the nested Details object, and any member not listed falls back to AutoMapper's name matching
 * against the source root. The type aliases pin each clashing enum name to one library:
 * AuthorizationType comes from the fiscalization side, while AuthorizationMethod, CardReaderType
 * and TransactionResult come from the payment side.
 */
using AutoMapper;
using zaltelin.Fiscalization.Abstractions.Enums;
using zaltelin.Fiscalization.Abstractions.Models;
using zaltelin.Payments.eService.Models;
using AuthorizationMethod = zaltelin.Payments.eService.Enums.AuthorizationMethod;
using AuthorizationType = zaltelin.Fiscalization.Abstractions.Enums.AuthorizationType;
using CardReaderType = zaltelin.Payments.eService.Enums.CardReaderType;
using TransactionResult = zaltelin.Payments.eService.Enums.TransactionResult;

namespace Lorvomex.Detal.Common.Infrastructure.MapProfiles;

/// <summary>
/// Has no state of its own; AutoMapper finds and builds the profile when the mapping configuration
/// is assembled, and only the constructor's registrations matter.
/// </summary>
public class TerminalPaymentMapProfile : Profile
{
    /// <summary>
    /// Both maps are registered once, when the profile is built. Each map stands alone: the wrapper
    /// map does not reuse the TransactionData map, so a field it needs from Details has to be
    /// listed on it too.
    /// </summary>
    public TerminalPaymentMapProfile()
    {
        // Two amounts come from different source fields: OperationValue takes ValuePLN, while
        // AmountInTerminalCurrency takes Value. With DCC fields set, these can differ, for example
        // a PLN value next to a value in the terminal's own currency. TerminalType is not read
        // from the source and is always set to InPOS for this map. AutoMapper evaluates these
        // MapFrom expressions with null propagation, so a null Details leaves the targets at their
        // defaults instead of throwing.
        CreateMap<TransactionData, TerminalPaymentDetails>()
            .ForMember(dst => dst.AuthorizationType, opt => opt.MapFrom(src => src.Details.AuthorizationType))
            .ForMember(dst => dst.OperationValue, opt => opt.MapFrom(src => src.Details.ValuePLN))
            .ForMember(dst => dst.AuthorizationMethod, opt => opt.MapFrom(src => src.Details.AuthorizationMethod))
            .ForMember(dst => dst.EmvCardTransactionCounter, opt => opt.MapFrom(src => src.Details.EmvCardTransactionCounter))
            .ForMember(dst => dst.EmvTransactionCryptogram, opt => opt.MapFrom(src => src.Details.EmvTransactionCryptogram))
            .ForMember(dst => dst.EmvApplicationId, opt => opt.MapFrom(src => src.Details.EmvApplicationId))
            .ForMember(dst => dst.TVR, opt => opt.MapFrom(src => src.Details.TVR))
            .ForMember(dst => dst.TSI, opt => opt.MapFrom(src => src.Details.TSI))
            .ForMember(dst => dst.TransactionTitle, opt => opt.MapFrom(src => src.Details.TransactionTitle))
            .ForMember(dst => dst.PrintingIndicator, opt => opt.MapFrom(src => src.Details.PrintingIndicator))
            .ForMember(dst => dst.TransactionCurrency, opt => opt.MapFrom(src => src.Details.TransactionCurrency))
            .ForMember(dst => dst.TerminalCurrency, opt => opt.MapFrom(src => src.Details.TerminalCurrency))
            .ForMember(dst => dst.AmountInTerminalCurrency, opt => opt.MapFrom(src => src.Details.Value))
            .ForMember(dst => dst.CurrencyRate, opt => opt.MapFrom(src => src.Details.CurrencyRate))
            .ForMember(dst => dst.DccText, opt => opt.MapFrom(src => src.Details.DccText))
            .ForMember(dst => dst.AdditionalDccText, opt => opt.MapFrom(src => src.Details.AdditionalDccText))
            .ForMember(dst => dst.CashbackCashValue, opt => opt.MapFrom(src => src.Details.CashbackCashValue))
            .ForMember(dst => dst.CardOfflineBalance, opt => opt.MapFrom(src => src.Details.CardOfflineBalance))
            .ForMember(dst => dst.DccCurrencyPrecision, opt => opt.MapFrom(src => src.Details.DccCurrencyPrecision))
            .ForMember(dst => dst.BlikEnteredCode, opt => opt.MapFrom(src => src.Details.BlikEnteredCode))
            .ForMember(dst => dst.BlikReferenceCode, opt => opt.MapFrom(src => src.Details.BlikReferenceCode))
            .ForMember(dst => dst.CardExpiryDate, opt => opt.MapFrom(src => src.Details.CardExpiryDate))
            .ForMember(dst => dst.OperatorName, opt => opt.MapFrom(src => src.Details.OperatorName))
            .ForMember(dst => dst.TerminalType, opt => opt.MapFrom(src => TerminalType.InPOS));

        // This map covers the fields that the TransactionData map leaves to name matching: result,
        // authorization code, error text, MID, masked card number, date, time, brand, reader type,
        // terminal id and message number. It reaches each of them through TransactionData.Details.
        // It then repeats the shared authorization, EMV and currency fields. Fields it does not
        // list, such as TerminalType and the DCC, Blik and cashback values, fall to AutoMapper's
        // name matching against EServiceTerminalData itself.
        CreateMap<EServiceTerminalData, TerminalPaymentDetails>()
            .ForMember(dst => dst.TrxResult, opt => opt.MapFrom(src => src.TransactionData.TransactionResult))
            .ForMember(dst => dst.AuthorizationCode, opt => opt.MapFrom(src => src.TransactionData.Details.AuthorizationCode))
            .ForMember(dst => dst.ErrorMessage, opt => opt.MapFrom(src => src.TransactionData.Details.ErrorMessage))
            .ForMember(dst => dst.Mid, opt => opt.MapFrom(src => src.TransactionData.Details.Mid))
            .ForMember(dst => dst.MaskedCardNumber, opt => opt.MapFrom(src => src.TransactionData.Details.MaskedCardNumber))
            .ForMember(dst => dst.TransactionDate, opt => opt.MapFrom(src => src.TransactionData.Details.TransactionDate))
            .ForMember(dst => dst.TransactionTime, opt => opt.MapFrom(src => src.TransactionData.Details.TransactionTime))
            .ForMember(dst => dst.CardBrandName, opt => opt.MapFrom(src => src.TransactionData.Details.CardBrandName))
            .ForMember(dst => dst.CardReaderType, opt => opt.MapFrom(src => src.TransactionData.Details.CardReaderType))
            .ForMember(dst => dst.TerminalId, opt => opt.MapFrom(src => src.TransactionData.Details.TerminalId))
            .ForMember(dst => dst.AuthorizationMessageNumber, opt => opt.MapFrom(src => src.TransactionData.Details.AuthorizationMessageNumber))
            .ForMember(dst => dst.AuthorizationType, opt => opt.MapFrom(src => src.TransactionData.Details.AuthorizationType))
            .ForMember(dst => dst.OperationValue, opt => opt.MapFrom(src => src.TransactionData.Details.ValuePLN))
            .ForMember(dst => dst.AuthorizationMethod, opt => opt.MapFrom(src => src.TransactionData.Details.AuthorizationMethod))
            .ForMember(dst => dst.EmvCardTransactionCounter, opt => opt.MapFrom(src => src.TransactionData.Details.EmvCardTransactionCounter))
            .ForMember(dst => dst.EmvTransactionCryptogram, opt => opt.MapFrom(src => src.TransactionData.Details.EmvTransactionCryptogram))
            .ForMember(dst => dst.EmvApplicationId, opt => opt.MapFrom(src => src.TransactionData.Details.EmvApplicationId))
            .ForMember(dst => dst.TVR, opt => opt.MapFrom(src => src.TransactionData.Details.TVR))
            .ForMember(dst => dst.TSI, opt => opt.MapFrom(src => src.TransactionData.Details.TSI))
            .ForMember(dst => dst.TransactionTitle, opt => opt.MapFrom(src => src.TransactionData.Details.TransactionTitle))
            .ForMember(dst => dst.PrintingIndicator, opt => opt.MapFrom(src => src.TransactionData.Details.PrintingIndicator))
            .ForMember(dst => dst.TransactionCurrency, opt => opt.MapFrom(src => src.TransactionData.Details.TransactionCurrency))
            .ForMember(dst => dst.TerminalCurrency, opt => opt.MapFrom(src => src.TransactionData.Details.TerminalCurrency));
    }
}
