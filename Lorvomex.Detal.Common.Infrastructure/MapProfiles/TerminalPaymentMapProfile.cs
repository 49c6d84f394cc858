/*
 * Registers AutoMapper maps that turn each terminal integration's result type
 * (TransactionDataDetails, TransactionData, EServiceTerminalData, PolCardTerminalData and
 * AdyenTerminalData) into one TerminalPaymentDetails, giving a single model for every terminal's
 * outcome. The TransactionData and EServiceTerminalData maps copy fields one to one from a nested
 * Details object. The PolCard and Adyen maps go through parsing helpers of this partial class for
 * amounts, dates and expiry values. Several destination members get fixed values instead of source
 * data, such as TerminalType and PrintingIndicator. A separate YearMonth map converts between the
 * two same-named types from the eService and Fiscalization model namespaces.
 */
using AutoMapper;
using zaltelin.Fiscalization.Abstractions.Enums;
using zaltelin.Fiscalization.Abstractions.Models;
using zaltelin.Payments.Adyen.Models;
using zaltelin.Payments.eService.Enums;
using zaltelin.Payments.eService.Models;
using zaltelin.Payments.PolCard.Models;

namespace Lorvomex.Detal.Common.Infrastructure.MapProfiles
{
    public partial class TerminalPaymentMapProfile : Profile
    {
        /// <summary>
        /// All maps are declared in the constructor, so they exist once the profile is added to a
        /// MapperConfiguration. AutoMapper links nested maps such as the YearMonth one when the
        /// configuration is built, so the order of the CreateMap calls here does not decide which
        /// map is used.
        /// </summary>
        public TerminalPaymentMapProfile()
        {
            // Only TerminalType is configured, and it is forced to TerminalType.Ingenico whatever
            // the source holds. Every other TerminalPaymentDetails member is filled by
            // AutoMapper's name matching against TransactionDataDetails. A property renamed on
            // either side stops being copied by convention unless it gets its own ForMember.
            CreateMap<TransactionDataDetails, TerminalPaymentDetails>()
                .ForMember(dest => dest.TerminalType, opt => opt.MapFrom(src => TerminalType.Ingenico)); // Ustawienie wartości domyślnej
            // Flattens a TransactionData: TransactionResult comes from the top level, and every
            // other member is read from the nested Details object under the same name. For
            // example, src.Details.Value becomes dest.Value and src.Details.CardExpiryDate becomes
            // dest.CardExpiryDate. The explicit list is what makes this flattening work, because
            // the names on TerminalPaymentDetails carry no Details prefix for AutoMapper's naming
            // convention to match.
            CreateMap<TransactionData, TerminalPaymentDetails>()
            .ForMember(dest => dest.TransactionResult, opt => opt.MapFrom(src => src.TransactionResult))
            .ForMember(dest => dest.AuthorizationCode, opt => opt.MapFrom(src => src.Details.AuthorizationCode))
            .ForMember(dest => dest.ErrorMessage, opt => opt.MapFrom(src => src.Details.ErrorMessage))
            .ForMember(dest => dest.Mid, opt => opt.MapFrom(src => src.Details.Mid))
            .ForMember(dest => dest.MaskedCardNumber, opt => opt.MapFrom(src => src.Details.MaskedCardNumber))
            .ForMember(dest => dest.TransactionDate, opt => opt.MapFrom(src => src.Details.TransactionDate))
            .ForMember(dest => dest.TransactionTime, opt => opt.MapFrom(src => src.Details.TransactionTime))
            .ForMember(dest => dest.CardBrandName, opt => opt.MapFrom(src => src.Details.CardBrandName))
            .ForMember(dest => dest.CardReaderType, opt => opt.MapFrom(src => src.Details.CardReaderType))
            .ForMember(dest => dest.TerminalId, opt => opt.MapFrom(src => src.Details.TerminalId))
            .ForMember(dest => dest.AuthorizationMessageNumber, opt => opt.MapFrom(src => src.Details.AuthorizationMessageNumber))
            .ForMember(dest => dest.AuthorizationType, opt => opt.MapFrom(src => src.Details.AuthorizationType))
            .ForMember(dest => dest.ValuePLN, opt => opt.MapFrom(src => src.Details.ValuePLN))
            .ForMember(dest => dest.AuthorizationMethod, opt => opt.MapFrom(src => src.Details.AuthorizationMethod))
            .ForMember(dest => dest.EmvCardTransactionCounter, opt => opt.MapFrom(src => src.Details.EmvCardTransactionCounter))
            .ForMember(dest => dest.EmvTransactionCryptogram, opt => opt.MapFrom(src => src.Details.EmvTransactionCryptogram))
            .ForMember(dest => dest.EmvApplicationId, opt => opt.MapFrom(src => src.Details.EmvApplicationId))
            .ForMember(dest => dest.TVR, opt => opt.MapFrom(src => src.Details.TVR))
            .ForMember(dest => dest.TSI, opt => opt.MapFrom(src => src.Details.TSI))
            .ForMember(dest => dest.TransactionTitle, opt => opt.MapFrom(src => src.Details.TransactionTitle))
            .ForMember(dest => dest.PrintingIndicator, opt => opt.MapFrom(src => src.Details.PrintingIndicator))
            .ForMember(dest => dest.TransactionCurrency, opt => opt.MapFrom(src => src.Details.TransactionCurrency))
            .ForMember(dest => dest.TerminalCurrency, opt => opt.MapFrom(src => src.Details.TerminalCurrency))
            .ForMember(dest => dest.Value, opt => opt.MapFrom(src => src.Details.Value))
            .ForMember(dest => dest.CurrencyRate, opt => opt.MapFrom(src => src.Details.CurrencyRate))
            .ForMember(dest => dest.DccText, opt => opt.MapFrom(src => src.Details.DccText))
            .ForMember(dest => dest.AdditionalDccText, opt => opt.MapFrom(src => src.Details.AdditionalDccText))
            .ForMember(dest => dest.CashbackCashValue, opt => opt.MapFrom(src => src.Details.CashbackCashValue))
            .ForMember(dest => dest.CardOfflineBalance, opt => opt.MapFrom(src => src.Details.CardOfflineBalance))
            .ForMember(dest => dest.DccCurrencyPrecision, opt => opt.MapFrom(src => src.Details.DccCurrencyPrecision))
            .ForMember(dest => dest.BlikEnteredCode, opt => opt.MapFrom(src => src.Details.BlikEnteredCode))
            .ForMember(dest => dest.BlikReferenceCode, opt => opt.MapFrom(src => src.Details.BlikReferenceCode))
            .ForMember(dest => dest.CardExpiryDate, opt => opt.MapFrom(src => src.Details.CardExpiryDate))
            .ForMember(dest => dest.OperatorName, opt => opt.MapFrom(src => src.Details.OperatorName))
            .ForMember(dest => dest.TerminalType, opt => opt.MapFrom(src => TerminalType.Ingenico)); // Ustawienie wartości domyślnej

            // Uses the same member list as the TransactionData map, one level deeper under
            // src.TransactionData. The two lists are written out separately, so a field added to
            // one must also be added to the other to keep both sources producing the same
            // TerminalPaymentDetails. TerminalType is again fixed to TerminalType.Ingenico.
            CreateMap<EServiceTerminalData, TerminalPaymentDetails>()
                .ForMember(dest => dest.TransactionResult, opt => opt.MapFrom(src => src.TransactionData.TransactionResult))
                .ForMember(dest => dest.AuthorizationCode, opt => opt.MapFrom(src => src.TransactionData.Details.AuthorizationCode))
                .ForMember(dest => dest.ErrorMessage, opt => opt.MapFrom(src => src.TransactionData.Details.ErrorMessage))
                .ForMember(dest => dest.Mid, opt => opt.MapFrom(src => src.TransactionData.Details.Mid))
                .ForMember(dest => dest.MaskedCardNumber, opt => opt.MapFrom(src => src.TransactionData.Details.MaskedCardNumber))
                .ForMember(dest => dest.TransactionDate, opt => opt.MapFrom(src => src.TransactionData.Details.TransactionDate))
                .ForMember(dest => dest.TransactionTime, opt => opt.MapFrom(src => src.TransactionData.Details.TransactionTime))
                .ForMember(dest => dest.CardBrandName, opt => opt.MapFrom(src => src.TransactionData.Details.CardBrandName))
                .ForMember(dest => dest.CardReaderType, opt => opt.MapFrom(src => src.TransactionData.Details.CardReaderType))
                .ForMember(dest => dest.TerminalId, opt => opt.MapFrom(src => src.TransactionData.Details.TerminalId))
                .ForMember(dest => dest.AuthorizationMessageNumber, opt => opt.MapFrom(src => src.TransactionData.Details.AuthorizationMessageNumber))
                .ForMember(dest => dest.AuthorizationType, opt => opt.MapFrom(src => src.TransactionData.Details.AuthorizationType))
                .ForMember(dest => dest.ValuePLN, opt => opt.MapFrom(src => src.TransactionData.Details.ValuePLN))
                .ForMember(dest => dest.AuthorizationMethod, opt => opt.MapFrom(src => src.TransactionData.Details.AuthorizationMethod))
                .ForMember(dest => dest.EmvCardTransactionCounter, opt => opt.MapFrom(src => src.TransactionData.Details.EmvCardTransactionCounter))
                .ForMember(dest => dest.EmvTransactionCryptogram, opt => opt.MapFrom(src => src.TransactionData.Details.EmvTransactionCryptogram))
                .ForMember(dest => dest.EmvApplicationId, opt => opt.MapFrom(src => src.TransactionData.Details.EmvApplicationId))
                .ForMember(dest => dest.TVR, opt => opt.MapFrom(src => src.TransactionData.Details.TVR))
                .ForMember(dest => dest.TSI, opt => opt.MapFrom(src => src.TransactionData.Details.TSI))
                .ForMember(dest => dest.TransactionTitle, opt => opt.MapFrom(src => src.TransactionData.Details.TransactionTitle))
                .ForMember(dest => dest.PrintingIndicator, opt => opt.MapFrom(src => src.TransactionData.Details.PrintingIndicator))
                .ForMember(dest => dest.TransactionCurrency, opt => opt.MapFrom(src => src.TransactionData.Details.TransactionCurrency))
                .ForMember(dest => dest.TerminalCurrency, opt => opt.MapFrom(src => src.TransactionData.Details.TerminalCurrency))
                .ForMember(dest => dest.Value, opt => opt.MapFrom(src => src.TransactionData.Details.Value))
                .ForMember(dest => dest.CurrencyRate, opt => opt.MapFrom(src => src.TransactionData.Details.CurrencyRate))
                .ForMember(dest => dest.DccText, opt => opt.MapFrom(src => src.TransactionData.Details.DccText))
                .ForMember(dest => dest.AdditionalDccText, opt => opt.MapFrom(src => src.TransactionData.Details.AdditionalDccText))
                .ForMember(dest => dest.CashbackCashValue, opt => opt.MapFrom(src => src.TransactionData.Details.CashbackCashValue))
                .ForMember(dest => dest.CardOfflineBalance, opt => opt.MapFrom(src => src.TransactionData.Details.CardOfflineBalance))
                .ForMember(dest => dest.DccCurrencyPrecision, opt => opt.MapFrom(src => src.TransactionData.Details.DccCurrencyPrecision))
                .ForMember(dest => dest.BlikEnteredCode, opt => opt.MapFrom(src => src.TransactionData.Details.BlikEnteredCode))
                .ForMember(dest => dest.BlikReferenceCode, opt => opt.MapFrom(src => src.TransactionData.Details.BlikReferenceCode))
                .ForMember(dest => dest.CardExpiryDate, opt => opt.MapFrom(src => src.TransactionData.Details.CardExpiryDate))
                .ForMember(dest => dest.OperatorName, opt => opt.MapFrom(src => src.TransactionData.Details.OperatorName))
                .ForMember(dest => dest.TerminalType, opt => opt.MapFrom(src => TerminalType.Ingenico)); // Ustawienie wartości domyślnej


            // PolCardTerminalData has a boolean IsSuccess instead of a result enum. True gives
            // TransactionResult.Success and a null ErrorMessage; false gives
            // TransactionResult.Error with the ResultCode text as the message. The fully qualified
            // enum names select the Fiscalization TransactionResult, since two Enums namespaces
            // are imported. Amount is parsed by ParsePolCardAmount for both ValuePLN and Value, so
            // the two receive the same parsed value. CardName feeds both CardBrandName and
            // TransactionTitle, PrintingIndicator is fixed at 0, and ExpiryDate goes through
            // ParsePolCardYearMonth to become CardExpiryDate.
            CreateMap<PolCardTerminalData, TerminalPaymentDetails>()
                .ForMember(dest => dest.TransactionResult, opt => opt.MapFrom(src => src.IsSuccess ? zaltelin.Fiscalization.Abstractions.Enums.TransactionResult.Success : zaltelin.Fiscalization.Abstractions.Enums.TransactionResult.Error))
                .ForMember(dest => dest.AuthorizationCode, opt => opt.MapFrom(src => src.AuthCode))
                .ForMember(dest => dest.ErrorMessage, opt => opt.MapFrom(src => src.IsSuccess ? null : src.ResultCode)) // Mapowanie na podstawie kodu błędu
                .ForMember(dest => dest.Mid, opt => opt.MapFrom(src => src.MID))
                .ForMember(dest => dest.MaskedCardNumber, opt => opt.MapFrom(src => src.MaskedPan))
                .ForMember(dest => dest.CardBrandName, opt => opt.MapFrom(src => src.CardName))
                .ForMember(dest => dest.TerminalId, opt => opt.MapFrom(src => src.TID))
                .ForMember(dest => dest.AuthorizationMessageNumber, opt => opt.MapFrom(src => src.TransactionId))
                .ForMember(dest => dest.ValuePLN, opt => opt.MapFrom(src => ParsePolCardAmount(src.Amount)))
                .ForMember(dest => dest.TransactionTitle, opt => opt.MapFrom(src => src.CardName))
                .ForMember(dest => dest.PrintingIndicator, opt => opt.MapFrom(src => 0))
                .ForMember(dest => dest.Value, opt => opt.MapFrom(src => ParsePolCardAmount(src.Amount)))
                .ForMember(dest => dest.CardExpiryDate, opt => opt.MapFrom(src => ParsePolCardYearMonth(src.ExpiryDate)));


            // Both imported Models namespaces declare a YearMonth, hence the full names.
            // ConvertUsing replaces member-by-member mapping with this lambda, which builds a new
            // Fiscalization YearMonth holding only Year and Month. For example, Year 2027 and
            // Month 4 come out as Year 2027 and Month 4. Any map whose source member is an
            // eService YearMonth and whose destination member is a Fiscalization YearMonth goes
            // through this conversion.
            CreateMap<zaltelin.Payments.eService.Models.YearMonth, zaltelin.Fiscalization.Abstractions.Models.YearMonth>()
                .ConvertUsing(src => new zaltelin.Fiscalization.Abstractions.Models.YearMonth
                {
                    Year = src.Year,
                    Month = src.Month
                });
            // Most AdyenTerminalData values are keyed entries read with GetVal, such as "tid" for
            // TerminalId, so each key string decides which entry feeds a member. The "totalAmount"
            // entry feeds ValuePLN and Value through ParseAdyenAmount, and both currency members
            // through ExtractCurrency, so the two currencies receive the same value. ErrorMessage
            // holds the ErrorCondition text only when Response exists, Result is Failure and
            // ErrorCondition has a value; otherwise it is null. CardExpiryDate passes ExpiryMonth,
            // then ExpiryYear, to CreateYearMonth and is null without Response or
            // AdditionalResponse. OperatorName is null without SaleData, and TerminalType is fixed
            // to Android.
            CreateMap<AdyenTerminalData, TerminalPaymentDetails>()
                .ForMember(dest => dest.TransactionResult, opt => opt.MapFrom(src => MapAdyenResult(src.Response.Result)))
                .ForMember(dest => dest.AuthorizationCode, opt => opt.MapFrom(src => MapAuthCode(src)))
                .ForMember(dest => dest.ErrorMessage, opt => opt.MapFrom(src =>
                    src.Response != null &&
                    src.Response.Result == zaltelin.Payments.Adyen.Enums.AdyenResultType.Failure &&
                    src.Response.ErrorCondition.HasValue
                    ? src.Response.ErrorCondition.ToString()
                    : (string)null))
                .ForMember(dest => dest.Mid, opt => opt.MapFrom(src => GetVal(src, "mid")))
                .ForMember(dest => dest.MaskedCardNumber, opt => opt.MapFrom(src => MapMaskedCardNumber(src)))
                .ForMember(dest => dest.TransactionDate, opt => opt.MapFrom(src =>
                    ParseAdyenDate(GetVal(src, "txdate"))))
                .ForMember(dest => dest.TransactionTime, opt => opt.MapFrom(src =>
                    ParseAdyenTime(GetVal(src, "txtime"))))
                .ForMember(dest => dest.CardBrandName, opt => opt.MapFrom(src =>
                    GetVal(src, "cardType")))
                .ForMember(dest => dest.CardReaderType, opt => opt.MapFrom(src => MapReaderType(src)))
                .ForMember(dest => dest.TerminalId, opt => opt.MapFrom(src => GetVal(src, "tid")))
                .ForMember(dest => dest.AuthorizationMessageNumber, opt => opt.MapFrom(src => GetVal(src, "txRef")))
                .ForMember(dest => dest.AuthorizationType, opt => opt.MapFrom(src => zaltelin.Fiscalization.Abstractions.Enums.AuthorizationType.Adyen)) // Ustawienie wartości domyślnej
                .ForMember(dest => dest.ValuePLN, opt => opt.MapFrom(src =>
                    ParseAdyenAmount(GetVal(src, "totalAmount"))))
                                     .ForMember(dest => dest.AuthorizationMethod, opt => opt.MapFrom(src => MapAuthorizationMethod(src)))
                .ForMember(dest => dest.EmvApplicationId, opt => opt.MapFrom(src => GetVal(src, "aid")))
                .ForMember(dest => dest.EmvTransactionCryptogram, opt => opt.MapFrom(src => GetVal(src, "tc")))
                .ForMember(dest => dest.TVR, opt => opt.MapFrom(src => GetVal(src, "tvr")))
                .ForMember(dest => dest.TSI, opt => opt.MapFrom(src => GetVal(src, "tsi")))
                .ForMember(dest => dest.TransactionTitle, opt => opt.MapFrom(src => GetVal(src, "merchantTitle")))
                .ForMember(dest => dest.PrintingIndicator, opt => opt.MapFrom(src => 0)) // Ustawienie wartości domyślnej
                .ForMember(dest => dest.TransactionCurrency, opt => opt.MapFrom(src => ExtractCurrency(GetVal(src, "totalAmount"))))
                .ForMember(dest => dest.TerminalCurrency, opt => opt.MapFrom(src => ExtractCurrency(GetVal(src, "totalAmount"))))
                .ForMember(dest => dest.Value, opt => opt.MapFrom(src => ParseAdyenAmount(GetVal(src, "totalAmount"))))
                .ForMember(dest => dest.CurrencyRateString, opt => opt.MapFrom(src => GetVal(src, "dccrate")))
                .ForMember(dest => dest.DccText, opt => opt.MapFrom(src => GetVal(src, "dccDeclaration")))
                .ForMember(dest => dest.CashbackCashValue, opt => opt.MapFrom(src =>
                    ParseAdyenAmount(GetVal(src, "posAmountCashbackValue"))))
                .ForMember(dest => dest.DccCurrencyPrecision, opt => opt.MapFrom(src => 2))
                .ForMember(dest => dest.BlikReferenceCode, opt => opt.MapFrom(src => GetVal(src, "mref")))
                .ForMember(dest => dest.TransactionReferenceNumber, opt => opt.MapFrom(src => GetVal(src, "walletTransactionReference")))
                .ForMember(dest => dest.BlikEnteredCode, opt => opt.MapFrom(src => " "))
                .ForMember(dest => dest.PTID, opt => opt.MapFrom(src => GetVal(src, "ptid")))
                .ForMember(dest => dest.PanSeq, opt => opt.MapFrom(src => GetVal(src, "panSeq")))
                .ForMember(dest => dest.PreferredName, opt => opt.MapFrom(src => GetVal(src, "preferredName")))
                .ForMember(dest => dest.CardReaderTypeString, opt => opt.MapFrom(src => GetVal(src, "posEntryMode")))
                .ForMember(dest => dest.CardExpiryDate, opt => opt.MapFrom(src =>
                    src.Response != null && src.Response.AdditionalResponse != null
                    ? CreateYearMonth(
                        src.Response.AdditionalResponse.ExpiryMonth,
                        src.Response.AdditionalResponse.ExpiryYear)
                    : null))
                .ForMember(dest => dest.OperatorName, opt => opt.MapFrom(src =>
                    src.SaleData != null ? src.SaleData.OperatorID : null))
                .ForMember(dest => dest.TerminalType, opt => opt.MapFrom(src => TerminalType.Android)); // Ustawienie wartości domyślnej
        }
    }
}
